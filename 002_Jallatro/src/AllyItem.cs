/*
 * Holds an ally item's data and builds its prefab name from the resource, adding a rank suffix for
 * unit items.
 */
using System;

public class AllyItem
{
    public string name;
    public string resource;
    public int level;
    public int rank;
    public ItemType type;

    public string PrefabName
    {
        get
        {
            string prefabName = null;
            if (type == ItemType.UnitItem)
            {
                // Resource "knight" at rank 3 gives "knight_rank3", while rank 1 or below gives
                // "knight". Other item types always use the bare resource name.
                prefabName = rank > 1 ? String.Format("{0}_rank{1}", resource, rank) : resource;
            }
            else
            {
                prefabName = resource;
            }
            return prefabName;
        }
    }
}
