/*
 * Looks up interpolated-cost configs from the game config and turns a quantity into a cost by
 * piecewise-linear interpolation over a config's segments, which map volumes to costs. Resource
 * configs are keyed by resource type and time configs by time name. Both are read from
 * GameConfigManager on every call.
 */
using Jallatro.Data.Config;
using Jallatro.Data.Models;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Jallatro.Helpers 
{

    public class InterpolationHelper
    {

        #region --- SINGLETON ---

        private static readonly InterpolationHelper m_instance = new InterpolationHelper();

        public static InterpolationHelper instance
        {

            get 
            {

                return m_instance;

            }

        }

        #endregion

        public InterpolationHelper() {}

    
        #region --- CONFIGS ---

        public InterpolatedCostsConfig GetConfig()
        {

            return MonoBehaviourSingleton<GameConfigManager>.instance.GetGameConfig<InterpolatedCostsConfig>("config", "interpolated_costs");

        }

        public MissingResourceCostInterpolationConfig GetMissingResourceCostConfig(string resourceType) 
        {

            MissingResourceCostInterpolationConfig config = null;

            InterpolatedCostsConfig costsConfig = GetConfig();

            if (costsConfig != null && costsConfig.resources != null) 
            {

                costsConfig.resources.TryGetValue(resourceType, out config);

            }
            
            return config;

        }

        public bool HasMissingResourceCostConfig(string resourceType) 
        {

            return GetMissingResourceCostConfig(resourceType) != null;

        }

        /// <summary>
        /// Logs a warning only when the costs config exists but has no entry for timeName. A
        /// missing costs config returns null silently, and GetMissingResourceCostConfig never
        /// warns.
        /// </summary>
        public TimeCostInterpolationConfig GetTimeCostConfig(string timeName) 
        {

            TimeCostInterpolationConfig config = null;

            InterpolatedCostsConfig costsConfig = GetConfig();

            if (costsConfig != null) 
            {

                if (costsConfig.times != null) 
                {

                    costsConfig.times.TryGetValue(timeName, out config);

                }

                if (config == null) 
                {

                    Debug.LogWarning("Time is missing an interpolation config " + timeName);

                }

            }

            return config;

        }

        #endregion

        
        #region --- COST INTERPOLATION ---

        public int GetInterpolatedCost(int value, CostInterpolationInterface config) 
        {

            int cost = value;

            List<int> targetVolumes = new List<int>();

            foreach (var n in config.segments())
            {

                targetVolumes.Add(n.Key);

            }

            // Sorting lets the loop below leave startInd at the index of the largest volume
            // strictly below the value, or at 0 when there is none.
            targetVolumes.Sort();

            float endCost = 1;

            float endVolume = 1;

            float startCost = 0;

            float startVolume = 0;

            int ind = 0;

            int startInd = 0;

            // The default result is the cost at the smallest volume. It is returned unchanged when
            // the value is at or below that volume, or when there is only one segment, so there is
            // no extrapolation downward.
            float result = config.segments()[targetVolumes[0]];

            foreach (var n in targetVolumes)
            {

                int v = n;

                if (cost > v)
                {

                    startInd = ind;

                }

                ind++;

            }

            if (cost > targetVolumes[0] && targetVolumes.Count > 1)
            {

                // Above the largest volume, the last segment's line is extended. For example, with
                // segments {0:0, 10:5, 20:15} and value 25, the result is (15-5)/(20-10)*(25-10)+5
                // = 20.
                if (startInd >= targetVolumes.Count - 1)
                {

                    endVolume = targetVolumes[targetVolumes.Count - 1];

                    startVolume = targetVolumes[targetVolumes.Count - 2];

                }
                else if (startInd < targetVolumes.Count - 1)
                {

                    // Inside the range, the bracketing pair is used. With the same segments and
                    // value 15, startInd is 1, so the result is 10/10*(15-10)+5 = 10.
                    endVolume = targetVolumes[startInd + 1];

                    startVolume = targetVolumes[startInd];

                }

                endCost = config.segments()[Convert.ToInt32(endVolume)];

                startCost = config.segments()[Convert.ToInt32(startVolume)];

                result = (endCost - startCost) / (endVolume - startVolume) * (cost - startVolume) + startCost;

            }

            // Convert.ToInt32 on a float rounds to the nearest integer, with ties going to the
            // even one, so 12.5 becomes 12 and 13.5 becomes 14.
            return Convert.ToInt32(result);

        }

        #endregion

    }

}
