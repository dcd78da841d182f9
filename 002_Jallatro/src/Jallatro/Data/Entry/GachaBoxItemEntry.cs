/*
 * Wraps one prize box item's config (its count, a firstPull flag and its rewards) plus a progress
 * value that GachaBoxEntry sets from outside. Progress starts at zero, and UpdateProgress replaces
 * it rather than adding to it. GetRewardItem resolves the rewards dictionary through RewardHelper
 * and returns the first resulting item, or null.
 */
using Jallatro.Data.Config;
using Jallatro.Helpers;
using System.Collections.Generic;
using UnityEngine;

namespace Jallatro.Data.Entry
{
	public class GachaBoxItemEntry 
	{
		/// <summary>
		/// If the config is null, count, firstPull and rewards keep their defaults, and progress is
		/// still set to zero.
		/// </summary>
		public GachaBoxItemEntry(GachaBoxItemConfig config)
		{
			UpdateConfig(config);
			progress = 0;
		}

		public int progress { get; private set; }
		public int count { get; private set; }
		public bool firstPull { get; private set; }
		public Dictionary<string, object> rewards { get; private set; }

		private void UpdateConfig(GachaBoxItemConfig config)
		{
			if (config == null)
			{
				Debug.LogWarning("GachaBoxItemEntry.UpdateConfig: config is null or empty.");
				return;
			}

			count = config.count;
			firstPull = config.firstPull;
			rewards = config.rewards;
		}

		public void UpdateProgress(int inProgress)
		{
			progress = inProgress;
		}

		public Models.ExperientialItemModel GetRewardItem()
		{
			Models.ExperientialItemModel item = null;

			List<Models.ExperientialItemModel> rewardItems = RewardHelper.instance.GetItemsReward(rewards);
			if (rewardItems != null && rewardItems.Count > 0)
			{
				item = rewardItems[0];
			}

			return item;
		}
	}
}
