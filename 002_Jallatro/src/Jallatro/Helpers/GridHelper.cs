/*
 * Reads the "grid" config to supply start and end grid coordinates and to decide whether cells, or
 * a whole square footprint, fall inside the buildable area. A cell counts as buildable only if it
 * passes GridUtil's overall grid-bounds check and also lies within the config's inclusive min/max
 * X and Z bounds. When the config is missing, coordinates fall back to a default-constructed
 * GridCoordinates and bounds checks return false.
 */
using UnityEngine;
using Jallatro.Data.Config;
using Jallatro.Utils;

namespace Jallatro.Helpers
{
    public class GridHelper
    {
        public GridHelper()
        {
        }

        private static readonly GridHelper m_instance = new GridHelper();
        public static GridHelper instance
        {
            get
            {
                return m_instance;
            }
        }

        public GridConfig GetConfig()
        {
            return GameConfigManager.instance.GetGameConfig<GridConfig>("config", "grid");
        }

        public GridCoordinates GetStartGridCoordinates()
        {
            GridCoordinates coords = new GridCoordinates();
            GridConfig config = GetConfig();

            // Without config the default-constructed coordinates are returned, and the warning is
            // logged.
            if (config != null)
            {
                coords = config.startCoords;
            }
            else
            {
                Debug.LogWarning("Road config is not set.");
            }

            return coords;
        }

        public GridCoordinates GetEndGridCoordinates()
        {
            GridCoordinates coords = new GridCoordinates();
            GridConfig config = GetConfig();

            if (config != null)
            {
                coords = config.endCoords;
            }
            else
            {
                Debug.LogWarning("Road config is not set.");
            }

            return coords;
        }

        public bool AreCoordinatesWithinBuildableBounds(GridCoordinates coords)
        {
            bool areWithinBounds = false;

            if (GridUtil.AreCoordinatesWithinGridBounds(coords))
            {
                GridConfig config = GetConfig();

                if (config != null)
                {
                    // The bounds are inclusive at both ends on X and Z.
                    if (coords.x >= config.minBuildableX && coords.x <= config.maxBuildableX && coords.z >= config.minBuildableZ && coords.z <= config.maxBuildableZ)
                    {
                        areWithinBounds = true;
                    }
                }
                else
                {
                    Debug.LogWarning("Road config is not set.");
                }
            }

            return areWithinBounds;
        }

        /// <summary>
        /// Tests a square of FootprintSize by FootprintSize cells, starting at the origin and
        /// growing toward higher x and z. Example: origin (3,4) with size 2 checks (3,4), (3,5),
        /// (4,4) and (4,5). A size of 0 or less checks no cells and returns true.
        /// </summary>
        public bool IsFootprintWithinBuildableBounds(GridFootprint footprint, GridCoordinates footprintOrigin)
        {
            bool within = true;

            for (int x = footprintOrigin.x; x < footprintOrigin.x + footprint.FootprintSize; x++)
            {
                for (int z = footprintOrigin.z; z < footprintOrigin.z + footprint.FootprintSize; z++)
                {
                    GridCoordinates newCoords = new GridCoordinates(x, z);

                    if (!AreCoordinatesWithinBuildableBounds(newCoords))
                    {
                        within = false;
                        // Leaves only the inner loop; the outer loop keeps going, but the result
                        // stays false.
                        break;
                    }
                }
            }

            return within;
        }
    }
}
