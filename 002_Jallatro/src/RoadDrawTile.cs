/*
 * Picks the sprite and facing for one tile of a drawn road path from its grid position and the
 * positions of the tiles before and after it. Refresh does the work: it runs after Populate and
 * after every change to either neighbour property. It sorts the tile into straight, corner, end or
 * start by which neighbours are adjacent, hands that type to SetTileType to choose the sprite on
 * the Image component, and sets localRotation. The fixed X rotation of 90 lays the sprite flat,
 * and the Y rotation turns it to face the road.
 */
using UnityEngine;
using Jallatro.Utils;

/*
 * Displays the different parts of a 3d tile roads using a 2d sprites
 */
public class RoadDrawTile : MonoBehaviour {
    /// <summary>
    /// Tile shapes that Refresh can choose; SetTileType maps each one to one of the four sprites
    /// below.
    /// </summary>
    public enum RoadDrawTileType
    {
        Start,
        End,
        Corner,
        Straight
    };

    /// <summary>
    /// Inspector-assigned sprites, each drawn in one base orientation that Refresh then turns in 90
    /// degree steps.
    /// </summary>
    public Sprite startTile;
    public Sprite endTile;
    public Sprite straightTile;
    public Sprite cornerTile;


    /// <summary>
    /// Set only through Populate; outside code can read it through coords but not change it.
    /// </summary>
    private GridCoordinates m_coords;
    public GridCoordinates coords { get { return m_coords; } }

    private GridCoordinates m_previousCoords;
    /// <summary>
    /// Assigning this property redraws the tile at once, so one neighbour can be changed without
    /// calling Populate again.
    /// </summary>
    public GridCoordinates previousCoords
    {
        get { return m_previousCoords; }
        set { 
            m_previousCoords = value; 
            Refresh();
        }
    }

    private GridCoordinates m_nextCoords;
    public GridCoordinates nextCoords
    {
        get { return m_nextCoords; }
        set { 
            m_nextCoords = value; 
            Refresh();
        }
    }


    /// <summary>
    /// Assigns all three positions before calling Refresh once, while the two neighbour setters
    /// each call Refresh on their own.
    /// </summary>
    public void Populate(GridCoordinates coords, GridCoordinates previousCoords=default(GridCoordinates), GridCoordinates nextCoords=default(GridCoordinates))
    {
        m_coords = coords;
        m_previousCoords = previousCoords;
        m_nextCoords = nextCoords;

        Refresh();
    }

    /// <summary>
    /// Tints the Image on this object and does nothing when there is no Image.
    /// </summary>
    public void SetTileColor(Color color)
    {
        UnityEngine.UI.Image image = GameObjectUtil.GetComponent<UnityEngine.UI.Image>(gameObject);
        if(image)
        {
            image.color = color;
        }
    }

    /// <summary>
    /// Straight, and any enum value not listed, fall back to straightTile; with no Image component
    /// nothing is drawn.
    /// </summary>
    private void SetTileType(RoadDrawTileType tileType)
    {
        Sprite sprite = null;
        switch(tileType)
        {
            case RoadDrawTileType.Corner:
                sprite = cornerTile;
                break;
            case RoadDrawTileType.End:
                sprite = endTile;
                break;
            case RoadDrawTileType.Start:
                sprite = startTile;
                break;
            case RoadDrawTileType.Straight:
            default:
                sprite = straightTile;
                break;
        }

        UnityEngine.UI.Image image = GameObjectUtil.GetComponent<UnityEngine.UI.Image>(gameObject);
        if(image)
        {
            image.sprite = sprite;
        }
    }

    /// <summary>
    /// Example with positions as (x, z): previous (0,1), tile (1,1), next (1,2). Neither x nor z is
    /// shared by all three, so the tile is a corner; previous.x &lt; tile.x and tile.z &lt; next.z,
    /// so yRotation becomes 90.
    /// </summary>
    private void Refresh()
    {
        // pick the right 2d sprite so it looks the correct way
        RoadDrawTileType tileType = RoadDrawTileType.Start;
        int yRotation = 0;


        // Both results decide the branch: two links make a middle tile, one link makes an end,
        // none makes a start.
        bool connectedPrevious = m_coords.IsAdjacent(m_previousCoords);
        bool connectedNext = m_coords.IsAdjacent(m_nextCoords);
        if(connectedPrevious && connectedNext)
        {
            // middle tile
            if(m_previousCoords.x == m_coords.x && m_coords.x == m_nextCoords.x)
            {
                // vertical road
                tileType = RoadDrawTileType.Straight;
                // All three share x, so the road runs along z; it faces 270 when the next tile has
                // a higher z and 90 otherwise.
                yRotation = (m_nextCoords.z > m_coords.z) ? 270 : 90;
            }
            else if(m_previousCoords.z == m_coords.z && m_coords.z == m_nextCoords.z)
            {
                // horizontal road
                tileType = RoadDrawTileType.Straight;
                yRotation = (m_nextCoords.x > m_coords.x) ? 0 : 180;
            }
            else
            {
                // corner road
                tileType = RoadDrawTileType.Corner;

                // Each corner test is written twice with previous and next swapped, so the same
                // rotation results whichever way the road is walked; if no test matches, yRotation
                // keeps 0.
                if((m_previousCoords.x < m_coords.x && m_coords.z < m_nextCoords.z) ||
                    (m_nextCoords.x < m_coords.x && m_coords.z < m_previousCoords.z))
                {
                    yRotation = 90;
                }
                else if((m_previousCoords.x < m_coords.x && m_coords.z > m_nextCoords.z) ||
                    (m_nextCoords.x < m_coords.x && m_coords.z > m_previousCoords.z))
                {
                    yRotation = 0;
                }
                else if((m_previousCoords.x > m_coords.x && m_coords.z < m_nextCoords.z) ||
                    (m_nextCoords.x > m_coords.x && m_coords.z < m_previousCoords.z))
                {
                    yRotation = 180;
                }
                else if((m_previousCoords.x > m_coords.x && m_coords.z > m_nextCoords.z) ||
                    (m_nextCoords.x > m_coords.x && m_coords.z > m_previousCoords.z))
                {
                    yRotation = 270;
                }
            }
        }
        else if(connectedPrevious || connectedNext)
        {
            // end tile
            tileType = RoadDrawTileType.End;

            // An end tile faces its one linked neighbour. For example, a previous tile with the
            // same x and a lower z gives 90, and one with a lower x gives 180.
            if (connectedPrevious)
            {
                if (m_previousCoords.x == m_coords.x)
                {
                    yRotation = (m_previousCoords.z < m_coords.z) ? 90 : 270;
                }
                else
                {
                    yRotation = (m_previousCoords.x < m_coords.x) ? 180 : 0;
                }
            }
            else
            {
                if(m_nextCoords.x == m_coords.x)
                {
                    yRotation = (m_nextCoords.z < m_coords.z) ? 90 : 270;
                }
                else
                {
                    yRotation = (m_nextCoords.x < m_coords.x) ? 180 : 0;
                }
            }
        }
        else
        {
            // not connected to anything, likely the starting tile
            tileType = RoadDrawTileType.Start;
        }

        SetTileType(tileType);
        // SetTileType runs before the rotation is set, so the sprite and its facing always change
        // in the same call.
        gameObject.transform.localRotation = Quaternion.Euler(new Vector3(90, yRotation, 0));
    }
}
