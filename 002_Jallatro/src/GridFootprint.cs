/*
 * The square of grid cells that a grid item covers: FootprintSize cells on each side, from its
 * lowest-x, lowest-z cell (the item model's coords). It is set from the item's config.
 */
using UnityEngine;

public class GridFootprint : MonoBehaviour
{
	public int FootprintSize = 1;
}
