/*
 * Picks the gifts a player qualifies for from the "gifts" config, which lists gifts under each
 * gift-type key. The caller's props dictionary supplies the "giftType" key that selects a list.
 * The same props are passed to the prerequisite check for each gift in that list, and
 * ApplyGiftRewards hands a chosen gift's rewards to RewardHelper.
 */
using System.Collections.Generic;
using UnityEngine;
using Jallatro.Data.Config;

namespace Jallatro.Helpers
{
    public class GiftHelper
    {
        public GiftHelper()
        {
        }

        private static readonly GiftHelper m_instance = new GiftHelper();
        public static GiftHelper instance
        {
            get
            {
                return m_instance;
            }
        }

        public Dictionary<string, List<GiftConfig>> GetConfig()
        {
            return GameConfigManager.instance.GetGameConfig<Dictionary<string, List<GiftConfig>>>("config", "gifts");
        }

        public List<GiftConfig> GetEligibleGifts(Dictionary<string, object> props)
        {
            List<GiftConfig> eligibleGifts = new List<GiftConfig>();
            Dictionary<string, List<GiftConfig>> giftsConfig = GetConfig();
            // Any stored value is turned into a string, so the gift type need not be stored as a
            // string.
            string giftType = props.ContainsKey("giftType") ? props["giftType"].ToString() : null;

            // A missing, empty or unknown gift type is logged, and the result is an empty list
            // rather than null.
            if (!string.IsNullOrEmpty(giftType) && giftsConfig.ContainsKey(giftType))
            {
                List<GiftConfig> gifts = giftsConfig[giftType];

                foreach (GiftConfig gift in gifts)
                {
                    // Gifts are kept in config order, and each one must pass its own prerequisites
                    // against the same props.
                    if (PrerequisiteHelper.instance.CheckPrerequisites(gift.prereqs, props))
                    {
                        eligibleGifts.Add(gift);
                    }
                }
            }
            else
            {
                Debug.Log ("Unknown gift type. Are you sure your props dictionary contains a giftType key?");
            }

            return eligibleGifts;
        }

        public void ApplyGiftRewards(GiftConfig gift)
        {
            // Passes false as ApplyRewards' second argument for every gift.
            RewardHelper.instance.ApplyRewards(gift.rewards, false);
        }
    }
}
