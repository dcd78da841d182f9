/*
 * Activity feed entry that keeps its extra state in the Props dictionary. The helper methods read
 * and set reward and gift flags there, and entries sort newest first.
 */
using System;
using System.Collections.Generic;

namespace Jallatro.Data.Models
{
	[Serializable]
	public class ActivityFeedItemModel : IComparable<ActivityFeedItemModel>
	{
		public string ObjectId;

		public ActivityFeedItemType Type;

		public int Timestamp;

		public Dictionary<string, object> Props = new Dictionary<string, object>();

		public ActivityFeedItemModel()
		{
		}

		/// <summary>
		/// True only when both keys are present, victory is true and rewardCollected is false. A
		/// non-bool value in either key makes the cast throw.
		/// </summary>
		public bool HasCollectibleReward()
		{
			return Props.ContainsKey("victory") && ((bool)Props["victory"] == true) && Props.ContainsKey("rewardCollected") && ((bool)Props["rewardCollected"] == false);
		}

		/// <summary>
		/// Only the key's presence counts, not its value, so any entry that has been marked claimed
		/// reports no unclaimed gift.
		/// </summary>
		public bool HasUnclaimedGift()
		{
			return !Props.ContainsKey("claimed");
		}

		public void MarkRewardCollected()
		{
			Props["rewardCollected"] = true;
		}

		public void MarkGiftClaimed()
		{
			if (Props.ContainsKey("claimed")) {
				Props["claimed"] = true;
			} else {
				Props.Add("claimed", true);
			}
		}

		public int CompareTo(ActivityFeedItemModel compareItem)
		{
			// a null item is greater than a non null
			if (compareItem == null)
				return 1;
			else
				return -Timestamp.CompareTo(compareItem.Timestamp); // sort by timestamp descending
		}
	}
}
