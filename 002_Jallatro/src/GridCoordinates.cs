/*
 * Integer cell position on an x/z grid, with a four-neighbour adjacency test and packing into a
 * dictionary.
 */
using System.Collections.Generic;

public struct GridCoordinates {
    public int x;
    public int z;

    public GridCoordinates(int x, int z) {
        this.x = x;
        this.z = z;
    }

    public override string ToString() {
        return "GridCoordinates(x=" + x + ",z=" + z + ")";  
    }

    /// <summary>
    /// Only orthogonal neighbours count: (2,3) is adjacent to (2,4) and (3,3), but not to (3,4) or
    /// to itself.
    /// </summary>
    public bool IsAdjacent(GridCoordinates coords) {
        bool isAdjacent = false;

        if (coords.x == this.x) {
            if (coords.z == this.z - 1 || coords.z == this.z + 1) {
                isAdjacent = true;
            }
        }

        if (coords.z == this.z) {
            if (coords.x == this.x - 1 || coords.x == this.x + 1) {
                isAdjacent = true;
            }
        }

        return isAdjacent;
    }

    /// <summary>
    /// Values are boxed ints under the keys "x" and "z".
    /// </summary>
    public Dictionary<string, object> Pack() {
        return new Dictionary<string, object> {
            { "x", x },
            { "z", z }
        };
    }
}
