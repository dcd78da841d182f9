using UnityEngine;

/// <summary>
/// Holds information about a tile in an editable map, such as its prefab
/// path and which rotation it was set to.
/// </summary>
public class TileProperties : MonoBehaviour
{
	public int rotation = 0;

	public string prefabPath = string.Empty;
}
