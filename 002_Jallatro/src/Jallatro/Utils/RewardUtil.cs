/*
 * Looks up one reward by type in a reward dictionary.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

namespace Jallatro.Utils
{
    public class RewardUtil
    {
        /// <summary>
        /// Returns null when rewards is null or has no entry for type; a stored null is also
        /// returned as null.
        /// </summary>
        public static object GetReward(IDictionary<string, object> rewards, string type)
        {
            object reward = null;

            if (rewards != null)
            {
                if (rewards.ContainsKey(type))
                {
                    rewards.TryGetValue(type, out reward);
                }
            }

            return reward;
        }

        static void _warn(string message)
        {
            Debug.LogWarning("RewardUtil WARN: " + message);
        }
    }
}
