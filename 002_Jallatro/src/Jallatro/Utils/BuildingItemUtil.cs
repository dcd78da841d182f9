using System;
using System.Text.RegularExpressions;
using Jallatro.Data.Models;

namespace Jallatro.Utils
{
    /// <summary>
    /// When calling static utility methods on this class, you should pass item.name and not just item.type.
    /// This is because we have custom grid item names based on the starting and end grid(s).
    /// </summary>

    public class BuildingItemUtil
    {
        // a regex expression to capture the level of an item name
        public const string LEVEL_PATTERN = @"_lv(\d+)";
        public const string LEVEL_SUFFIX = "_lv"; // string for appending an item level

        public static string StripItemLevel(string itemName)
        {
            return Regex.Replace(itemName, LEVEL_PATTERN, string.Empty);
        }

        public static int GetItemLevelFromName(string itemName)
        {
            int result = 0;
            Match m = Regex.Match(itemName, LEVEL_PATTERN);
            if (m.Success)
            {
                result = Int32.Parse(m.Groups[1].Captures[0].Value);
            }

            return result;
        }

        public static string GetItemNameForLevel(string itemName, int level)
        {
            return StripItemLevel(itemName) + LEVEL_SUFFIX + level;
        }

        public static bool IsTower(ItemModel itemModel)
        {
            bool result = false;
            BuildingItemModel bim = itemModel as BuildingItemModel;
            if (bim != null)
            {
                if (bim.name.ToLower().Contains("tower"))
                {
                    result = true;
                }
            }
            return result;
        }

        public static bool IsKeep(ItemModel itemModel)
        {
            bool result = false;
            BuildingItemModel bim = itemModel as BuildingItemModel;
            if (bim != null)
            {
                if(bim.name.StartsWith("keep_", StringComparison.Ordinal))
                {
                    result = true;
                }
            }
            return result;
        }

        public static bool IsRoadStart(ItemModel itemModel)
        {
            bool result = false;
            GridItemModel bim = itemModel as GridItemModel;
            if (bim != null)
            {
                if (bim.name == "start")
                {
                    result = true;
                }
            }
            return result;
        }

        public static bool IsRoadEnd(ItemModel itemModel)
        {
            bool result = false;
            GridItemModel bim = itemModel as GridItemModel;
            if (bim != null)
            {
                if (bim.name == "road_end")
                {
                    result = true;
                }
            }
            return result;
        }
    }
}
