/*
 * Stores star progress for campaigns tied to a user event as one number, the event progress,
 * instead of a per-level list. Progress counts cleared level slots across star tiers: tier 1 on
 * every level comes first, then tier 2, and so on. CalculateProgress encodes a level and tier into
 * a slot, and GetStarsEarnedOnLevel decodes stars from it. Every read and write goes through the
 * event schedule currently active for the campaign's template.
 */
using UnityEngine;
using Jallatro.Data.Config;
using Jallatro.Data.Models;

namespace Jallatro.Helpers
{
	public class CampaignUserEventHelper
	{
		private static readonly CampaignUserEventHelper m_instance = new CampaignUserEventHelper();

		public static CampaignUserEventHelper instance
		{
			get
			{
				return m_instance;
			}
		}

		public CampaignUserEventHelper()
		{
		}

		public string GetCampaignUserEventTemplateName(string campaignName)
		{
			string result = null;
			CampaignConfig campaignConfig = CampaignHelper.instance.GetCampaignConfig(campaignName);
			if (campaignConfig != null && !string.IsNullOrEmpty(campaignConfig.userEventName))
			{
				result = campaignConfig.userEventName;
			}
			else
			{
				Debug.LogWarning("Campaign is not configured for user event.");
			}
			return result;
		}

		/// <summary>
		/// Example: with 10 levels, level 3 at 2 stars gives (2 - 1) * 10 + 3 = 13.
		/// </summary>
		public int CalculateProgress(string campaignName, int level, int stars)
		{
			int campaignLevelCount = CampaignHelper.instance.GetCampaignLevelCount(campaignName);
			int result = (stars - 1) * campaignLevelCount + level;
			return result;
		}

		public int GetTotalStarsEarned(string campaignName)
		{
			int result = 0;
			string campaignUserEventTemplateName = GetCampaignUserEventTemplateName(campaignName);
			string activeScheduleNameByTemplateName = UserEventHelper.instance.GetActiveScheduleNameByTemplateName(campaignUserEventTemplateName);
			if (!string.IsNullOrEmpty(activeScheduleNameByTemplateName))
			{
				result = UserEventHelper.instance.GetEventProgress(activeScheduleNameByTemplateName);
			}
			return result;
		}

		public int GetStarsEarnedOnLevel(string campaignName, int level)
		{
			int result = 0;
			int campaignLevelCount = CampaignHelper.instance.GetCampaignLevelCount(campaignName);
			string campaignUserEventTemplateName = GetCampaignUserEventTemplateName(campaignName);
			string activeScheduleNameByTemplateName = UserEventHelper.instance.GetActiveScheduleNameByTemplateName(campaignUserEventTemplateName);
			if (!string.IsNullOrEmpty(activeScheduleNameByTemplateName))
			{
				int eventProgress = UserEventHelper.instance.GetEventProgress(activeScheduleNameByTemplateName);
				// Decodes the slot count. With 10 levels and progress 13, level 3 gives floor(10 /
				// 10) + 1 = 2 and level 4 gives floor(9 / 10) + 1 = 1. Progress 0 at level 3 gives
				// floor(-0.3) + 1 = 0.
				result = Mathf.FloorToInt((float)(eventProgress - level) / (float)campaignLevelCount) + 1;
			}
			return result;
		}

		public void SetStarsEarnedOnLevel(string campaignName, int level, int stars)
		{
			int eventProgress = CalculateProgress(campaignName, level, stars);
			string campaignUserEventTemplateName = GetCampaignUserEventTemplateName(campaignName);
			string activeScheduleNameByTemplateName = UserEventHelper.instance.GetActiveScheduleNameByTemplateName(campaignUserEventTemplateName);
			if (!string.IsNullOrEmpty(activeScheduleNameByTemplateName))
			{
				// Overwrites progress with the encoded slot, so setting an earlier slot lowers
				// progress.
				UserEventHelper.instance.SetEventProgress(activeScheduleNameByTemplateName, eventProgress);
			}
		}

		/// <summary>
		/// A tier is open when this level already holds the tier below and the previous level
		/// already has this tier; level 1 needs only the first check.
		/// </summary>
		public bool IsCampaignLevelUnlocked(string campaignName, int level, int stars)
		{
			bool result = false;
			int starsEarned = ((level <= 0) ? 0 : GetStarsEarnedOnLevel(campaignName, level));
			if (starsEarned >= stars - 1)
			{
				if (level > 1)
				{
					int starsEarnedOnLevel = GetStarsEarnedOnLevel(campaignName, level - 1);
					if (starsEarnedOnLevel >= stars)
					{
						result = true;
					}
				}
				else
				{
					result = true;
				}
			}
			return result;
		}
	}
}
