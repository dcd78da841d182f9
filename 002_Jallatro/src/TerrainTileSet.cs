/*
 * The terrain of a theme that uses a terrain decorator: wilderness only, from the "Grid/terrain"
 * tiles. It has no border brushes, so it leaves the cells beside items to the town tile set.
 */
public class TerrainTileSet : TownTileSet
{
	public TerrainTileSet()
	{
		TileSetName = "Grid/terrain";
		useWildernessCatchall = true;
		Init();
	}

	protected override string[] brushNames
	{
		get { return new string[] { WILDERNESS }; }
	}
}
