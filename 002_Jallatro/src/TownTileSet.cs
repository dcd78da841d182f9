/*
 * The brushes a GridDecorator paints with. Each brush is a weighted set of prefab paths, at first
 * the one prefab "<TileSetName>/<brush>"; AddBrush adds alternatives (a theme's brush additions).
 * A free cell beside occupied ones takes a border brush: an edge beside one occupied side, a
 * corner between two, an outer corner beside an occupied diagonal only. Other free cells take a
 * catch-all: open ground where the open area is cleared (if useOpenCatchall), else wilderness (if
 * useWildernessCatchall), else nothing.
 */
using System.Collections.Generic;

public class TownTileSet
{
	public const string EDGE = "edge";
	public const string CORNER = "corner";
	public const string OUTER_CORNER = "outer_corner";
	public const string OPEN = "open";
	public const string WILDERNESS = "wilderness";

	public string TileSetName;
	public bool useOpenCatchall;
	public bool useWildernessCatchall;

	private Dictionary<string, WeightedRandomSet<string>> m_brushes = new Dictionary<string, WeightedRandomSet<string>>();

	protected virtual string[] brushNames
	{
		get { return new string[] { EDGE, CORNER, OUTER_CORNER, OPEN, WILDERNESS }; }
	}

	public void Init()
	{
		m_brushes.Clear();

		foreach (string brushName in brushNames)
		{
			AddBrush(brushName, TileSetName + "/" + brushName, 1f);
		}
	}

	public void AddBrush(string brushName, string prefabPath, float weight)
	{
		WeightedRandomSet<string> brush;

		if (!m_brushes.TryGetValue(brushName, out brush))
		{
			brush = new WeightedRandomSet<string>();
			m_brushes[brushName] = brush;
		}

		brush.AddItem(prefabPath, weight);
	}

	/// <summary>
	/// The same seed gives the same pick, so a repaint keeps a cell's tile. Null when the set has
	/// no such brush.
	/// </summary>
	public string PickPrefabPath(string brushName, int seed)
	{
		WeightedRandomSet<string> brush;

		if (brushName == null || !m_brushes.TryGetValue(brushName, out brush))
		{
			return null;
		}

		brush.random = new System.Random(seed);
		return brush.RollItem();
	}

	/// <summary>
	/// The brush of a free cell and its quarter turns. sides are the occupied states of the cells
	/// at -x, +z, +x and -z; corners those at (-x,+z), (+x,+z), (+x,-z) and (-x,-z), so corner i
	/// lies between sides i and i + 1.
	/// </summary>
	public string PickBrush(bool[] sides, bool[] corners, bool isClearedOpen, out int rotation)
	{
		for (rotation = 0; rotation < 4; rotation++)
		{
			if (sides[rotation] && sides[(rotation + 1) % 4])
			{
				return CORNER;
			}
		}

		for (rotation = 0; rotation < 4; rotation++)
		{
			if (sides[rotation])
			{
				return EDGE;
			}
		}

		for (rotation = 0; rotation < 4; rotation++)
		{
			if (corners[rotation])
			{
				return OUTER_CORNER;
			}
		}

		rotation = 0;

		if (isClearedOpen)
		{
			return useOpenCatchall ? OPEN : null;
		}

		return useWildernessCatchall ? WILDERNESS : null;
	}
}
