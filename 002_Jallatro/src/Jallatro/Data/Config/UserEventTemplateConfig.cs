/*
 * Serializable description of one event template, keyed by name and typed by UserEventType. It
 * covers how the event shows on the HUD and in its info dialog and panel. It also holds optional
 * content the event may point at: featured items, a gacha box, mission quests, a campaign, a
 * school with its bonuses, and two extra PVP tier reward lists.
 */
using Jallatro.Data.Entry;
using System.Collections.Generic;
using UnityEngine;

namespace Jallatro.Data.Config 
{
	[System.Serializable]
	public class UserEventTemplateConfig
	{
		public string name;
		public UserEventType type;
		public string resourceType;
		public string hudIconPath;
		public string hudIconLocation;
		public int hudIconPriority;
		public bool disableAttackDialogShortcut;
		public int infoDialogTimeoutPeriod;
		public bool infoDialogOnly;
		public string panelBackgroundPath;
		public List<Dictionary<string,object>> featuredItems;
		public string gachaBoxName;
		public List<string> missionQuestNames;
		public string campaignName;
		public string school;
		public Dictionary<string,object> schoolBonuses;
		public List<PVPTierConfig> additionalPVPTierRewards;
		public List<PVPTierConfig> additionalPVPTierRewardsV2;
	}
}
