/*
 * Holds one prize box's costs, prerequisites and items, built from a GachaBoxConfig, together with
 * the player's pull progress. The constructor copies the config once and wraps each box item
 * config in a GachaBoxItemEntry under the same key. UpdateModel then pushes per-item progress from
 * a UserGachaBoxModel into those entries. GetPullsLeft sums what remains across items, and the
 * box-level reward is resolved through RewardHelper.
 */
using Jallatro.Data.Config;
using Jallatro.Data.Models;
using Jallatro.Helpers;
using System.Collections.Generic;
using UnityEngine;

namespace Jallatro.Data.Entry
{
	public class GachaBoxEntry 
	{
		public GachaBoxEntry(GachaBoxConfig config)
		{
			UpdateConfig(config);
		}

		public string name { get; private set; }
		public string resourceType { get; private set; }
		public int singlePullCost { get; private set; }
		public int multiPullCost { get; private set; }
		public int multiPullCount { get; private set; }
		public List<Dictionary<string, object>> prereqs { get; private set; }
		public Dictionary<string, GachaBoxItemEntry> boxItems { get; private set; }
		public Dictionary<string, object> boxRewards { get; private set; }
		public int completeCount { get; private set; }

		/// <summary>
		/// On a null config every property keeps its default and boxItems stays null, which
		/// ResetProgress and GetPullsLeft check for.
		/// </summary>
		private void UpdateConfig(GachaBoxConfig config)
		{
			if (config == null)
			{
				Debug.LogWarning("GachaBoxEntry.UpdateConfig: config is null or empty.");
				return;
			}

			name = config.name;
			resourceType = config.resourceType;
			singlePullCost = config.singlePullCost;
			multiPullCost = config.multiPullCost;
			multiPullCount = config.multiPullCount;
			prereqs = config.prereqs;
			boxRewards = config.boxRewards;
			// A fresh dictionary is built on each call, so every item's progress starts at zero
			// and completeCount is reset too.
			boxItems = new Dictionary<string, GachaBoxItemEntry>();
			foreach (string key in config.boxItems.Keys)
			{
				GachaBoxItemConfig iconfig = config.boxItems[key];
				GachaBoxItemEntry entry = new GachaBoxItemEntry(iconfig);
				boxItems.Add(key, entry);
			}
			completeCount = 0;
		}

		public void UpdateModel(UserGachaBoxModel model)
		{
			if (model == null)
			{
				Debug.LogWarning("GachaBoxEntry.UpdateModel: model is null or empty.");
				return;
			}

			// Model keys with no matching box item are skipped. Items missing from the model keep
			// their current progress.
			foreach (string key in model.pulledItems.Keys)
			{
				if (boxItems.ContainsKey(key))
				{
					int progress = model.pulledItems[key];
					GachaBoxItemEntry item = boxItems[key];
					item.UpdateProgress(progress);
				}
			}

			completeCount = model.completeCount;
		}

		/// <summary>
		/// Clears only the items' progress; completeCount is left unchanged.
		/// </summary>
		public void ResetProgress()
		{
			if (boxItems != null)
			{
				foreach (GachaBoxItemEntry item in boxItems.Values)
				{
					item.UpdateProgress(0);
				}
			}
		}

		public int GetPullsLeft()
		{
			int pullsLeft = 0;

			if (boxItems != null)
			{
				foreach (GachaBoxItemEntry item in boxItems.Values)
				{
					// Each item adds its count minus its progress, floored at zero. For example,
					// count 3 with progress 1 adds 2, and count 3 with progress 5 adds 0.
					int diff = item.count - item.progress;
					diff = diff < 0 ? 0 : diff;
					pullsLeft += diff;
				}
			}
			
			return pullsLeft;
		}

		public ExperientialItemModel GetBoxRewardItem()
		{
			ExperientialItemModel item = null;

			// Only the first converted reward item is returned; the result is null when the
			// conversion gives null or an empty list.
			List<ExperientialItemModel> rewards = RewardHelper.instance.GetItemsReward(boxRewards);
			if (rewards != null && rewards.Count > 0)
			{
				item = rewards[0];
			}

			return item;
		}
	}
}
