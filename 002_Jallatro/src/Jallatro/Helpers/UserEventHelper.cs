using System.Collections.Generic;
using UnityEngine;
using Jallatro.Data.Config;
using Jallatro.Data.Models;
using Jallatro.Utils;

namespace Jallatro.Helpers
{
	public class UserEventHelper
	{
		// +++ singleton +++

		private static readonly UserEventHelper m_instance = new UserEventHelper();
		public static UserEventHelper instance { get { return m_instance; } }

		// --- singleton ---


		// +++ public +++

		public UserEventsConfig GetConfig()
		{
			return MonoBehaviourSingleton<GameConfigManager>.instance.GetGameConfig<UserEventsConfig>("config", "user_event");
		}

		public bool IsEnabled()
		{
			bool result = false;
			UserEventsConfig config = GetConfig();
			if (config != null) {
				result = PrerequisiteHelper.instance.CheckPrerequisites(config.prereqs);
			}
			return result;
		}

		public string GetPanelPath(UserEventType eventType)
		{
			string result = null;
			UserEventsConfig config = GetConfig();
			if (config != null && config.panels != null) {
				config.panels.TryGetValue(eventType, out result);
			}
			return result;
		}

		public List<UserEventTemplateConfig> GetTemplateConfigs()
		{
			List<UserEventTemplateConfig> result = null;
			UserEventsConfig config = GetConfig();
			if (config != null) {
				result = config.templates;
			}
			return result;
		}

		public UserEventTemplateConfig GetTemplateConfig(string templateName)
		{
			UserEventTemplateConfig result = null;
			List<UserEventTemplateConfig> configs = GetTemplateConfigs();
			if (configs != null) {
				foreach (UserEventTemplateConfig config in configs) {
					if (config.name == templateName) {
						result = config;
					}
				}
			}
			return result;
		}

		public List<UserEventScheduleConfig> GetScheduleConfigs()
		{
			List<UserEventScheduleConfig> result = null;
			UserEventsConfig config = GetConfig();
			if (config != null) {
				result = config.schedules;
			}
			return result;
		}

		public UserEventScheduleConfig GetScheduleConfig(string scheduleName)
		{
			UserEventScheduleConfig result = null;
			List<UserEventScheduleConfig> configs = GetScheduleConfigs();
			if (configs != null) {
				foreach (UserEventScheduleConfig config in configs) {
					if (config.name == scheduleName) {
						result = config;
					}
				}
			}
			return result;
		}

		public UserEventModel GetEventByScheduleName(string scheduleName)
		{
			UserEventModel result = null;
			if (MonoBehaviourSingleton<UserEventManager>.instance.initialized) {
				foreach(UserEventModel eventModel in MonoBehaviourSingleton<UserEventManager>.instance.events) {
					if(eventModel.name == scheduleName)	{
						result = eventModel;
						break;
					}
				}
			}
			else {
				Debug.LogWarning("UserEventManager is not initialized yet.");
			}
			return result;
		}

		public QuestItemConfig GetEventRewardQuest(UserEventTemplateConfig templateConfig)
		{
			QuestItemConfig result = null;

			if (templateConfig != null) {
				if (templateConfig.missionQuestNames != null && templateConfig.missionQuestNames.Count > 0) {
					string questName = templateConfig.missionQuestNames[0];
					result = MonoBehaviourSingleton<QuestManager>.instance.GetQuestItemConfigByName(questName);
				}
			}
			else {
				Debug.LogWarning("templateConfig is null.");
			}

			return result;
		}

		public bool IsEventRewardFromQuest(UserEventTemplateConfig templateConfig)
		{
			bool result = false;

			QuestItemConfig questItemConfig = GetEventRewardQuest(templateConfig);
			if(questItemConfig != null)
			{
				result = RewardHelper.instance.HasItemsReward(questItemConfig.rewards);
			}

			return result;
		}

		public ExperientialItemModel GetEventRewardItem(UserEventTemplateConfig templateConfig)
		{
			ExperientialItemModel result = null;

			QuestItemConfig questItemConfig = GetEventRewardQuest(templateConfig);
			if (questItemConfig != null) {
				List<ExperientialItemModel> itemsReward = RewardHelper.instance.GetItemsReward(questItemConfig.rewards);
				if (itemsReward != null && itemsReward.Count > 0) {
					result = itemsReward[0];
				}
			}
			else if(templateConfig != null && !string.IsNullOrEmpty(templateConfig.gachaBoxName)) {
				result = MonoBehaviourSingleton<GachaBoxManager>.instance.GetBoxRewardItem(templateConfig.gachaBoxName);
			}

			return result;
		}

		public bool IsScheduleActive(UserEventScheduleConfig scheduleConfig)
		{
			bool result = false;
			if (scheduleConfig != null) {
				UserEventModel eventModel = GetEventByScheduleName(scheduleConfig.name);
				if (eventModel != null) {
					result = PrerequisiteHelper.instance.CheckPrerequisites(scheduleConfig.prereqs);
				}
			}
			else {
				Debug.LogWarning("Config is null.");
			}
			return result;
		}

		public List<UserEventScheduleConfig> GetActiveScheduleConfigs()
		{
			List<UserEventScheduleConfig> results = new List<UserEventScheduleConfig>();
			
			if (IsEnabled()) {
				List<UserEventScheduleConfig> configs = GetScheduleConfigs();
				if (configs != null) {
					foreach (UserEventScheduleConfig config in configs) {
						if (IsScheduleActive(config)) {
							results.Add(config);
						}
					}
				}
			}
			
			return results;
		}

		public List<string> GetActiveScheduleNames()
		{
			List<string> results = new List<string>();
			
			List<UserEventScheduleConfig> configs = GetActiveScheduleConfigs();
			if (configs != null) {
				foreach (UserEventScheduleConfig config in configs) {
					results.Add(config.name);
				}
			}
			
			return results;
		}

		public List<UserEventTemplateConfig> GetActiveTemplateConfigs()
		{
			List<UserEventTemplateConfig> results = new List<UserEventTemplateConfig>();
			
			List<UserEventScheduleConfig> configs = GetActiveScheduleConfigs();
			if (configs != null) {
				foreach (UserEventScheduleConfig config in configs) {
					UserEventTemplateConfig templateConfig = GetTemplateConfig(config.templateName);
					if (templateConfig != null) {
						results.Add(templateConfig);
					}
				}
			}
			
			return results;
		}

		public List<string> GetActiveTemplateNames()
		{
			List<string> results = new List<string>();
			
			List<UserEventTemplateConfig> configs = GetActiveTemplateConfigs();
			if (configs != null) {
				foreach (UserEventTemplateConfig config in configs) {
					results.Add(config.name);
				}
			}
			
			return results;
		}

		public bool HasFullEnergyForAnyActiveScheduleConfigs()
		{
			bool result = false;
			
			List<UserEventScheduleConfig> configs = GetActiveScheduleConfigs();
			if (configs != null) {
				foreach (UserEventScheduleConfig config in configs) {
					UserEventTemplateConfig templateConfig = GetTemplateConfig(config.templateName);
					if(templateConfig != null && templateConfig.type == UserEventType.Campaign) {
						string energyType = CampaignHelper.instance.GetEnergyType(templateConfig.campaignName);
						if(EnergyHelper.instance.IsFull(energyType)) {
							result = true;
							break;
						}
					}
				}
			}
			
			return result;
		}

		public UserEventScheduleConfig GetActiveScheduleConfigByType(UserEventType type)
		{
			UserEventScheduleConfig result = null;

			List<UserEventScheduleConfig> configs = GetActiveScheduleConfigs();
			if (configs != null) {
				foreach (UserEventScheduleConfig config in configs) {
					UserEventTemplateConfig templateConfig = GetTemplateConfig(config.templateName);
					if(templateConfig != null && templateConfig.type == type) {
						result = config;
						break;
					}
				}
			}

			return result;
		}

		public UserEventScheduleConfig GetActiveScheduleConfigByTemplateName(string templateName)
		{
			UserEventScheduleConfig result = null;

			List<UserEventScheduleConfig> configs = GetActiveScheduleConfigs();
			if (configs != null) {
				foreach (UserEventScheduleConfig config in configs) {
					if (config.templateName == templateName) {
						result = config;
						break;
					}
				}
			}

			return result;
		}

		public string GetActiveScheduleNameByTemplateName(string templateName)
		{
			string result = null;
			
			UserEventScheduleConfig scheduleConfig = GetActiveScheduleConfigByTemplateName(templateName);
			if (scheduleConfig != null) {
				result = scheduleConfig.name;
			}
			
			return result;
		}

		public bool IsTemplateActive(string templateName)
		{
			bool result = false;
			
			UserEventScheduleConfig scheduleConfig = GetActiveScheduleConfigByTemplateName(templateName);
			if (scheduleConfig != null) {
				result = true;
			}
			
			return result;
		}

		public UserEventScheduleConfig GetNextScheduleConfigByEventType(UserEventType type)
		{
			UserEventScheduleConfig result = null;
			
			List<UserEventScheduleConfig> configs = GetScheduleConfigs();
			if (configs != null) {
				int serverTime = TimeHelper.instance.serverTime;
				int soonestStartTime = int.MaxValue;
				
				foreach (UserEventScheduleConfig config in configs) {
					UserEventTemplateConfig templateConfig = GetTemplateConfig(config.templateName);
					if(templateConfig != null && templateConfig.type == type) {
						Dictionary<string, System.Object> prerequisite = PrerequisiteUtil.GetPrerequisite(config.prereqs, "start");
						if (prerequisite != null) {
							int prerequisiteTime = PrerequisiteUtil.GetPrerequisiteDate(prerequisite);
							if (prerequisiteTime > serverTime && prerequisiteTime < soonestStartTime) {
								result = config;
								soonestStartTime = prerequisiteTime;
							}
						}
					}
				}
			}
			
			return result;
		}

		public bool HasProgress(UserEventType eventType)
		{
			switch (eventType) {
			case UserEventType.Campaign:
				return true;
			default:
				break;
			}
			
			return false;
		}

		public int GetEventProgress(string scheduleName)
		{
			int result = 0;
			
			UserEventScheduleConfig scheduleConfig = GetScheduleConfig(scheduleName);
			if (scheduleConfig != null) {
				UserEventTemplateConfig templateConfig = GetTemplateConfig(scheduleConfig.templateName);
				if (templateConfig != null) {
					if (HasProgress(templateConfig.type)) {
						UserEventModel eventModel = GetEventByScheduleName(scheduleName);
						if (eventModel != null) {
							result = eventModel.progress;
						}
						else {
							Debug.LogWarning("Event data is missing.");
						}
					}
					else {
						Debug.LogWarning("Event does not track progress.");
					}
				}
			}
			
			return result;
		}

		public void SetEventProgress(string scheduleName, int progress)
		{
			UserEventScheduleConfig scheduleConfig = GetScheduleConfig(scheduleName);
			if (scheduleConfig != null) {
				UserEventTemplateConfig templateConfig = GetTemplateConfig(scheduleConfig.templateName);
				if (templateConfig != null) {
					if (HasProgress(templateConfig.type)) {
						UserEventModel eventModel = GetEventByScheduleName(scheduleName);
						if (eventModel != null) {
							eventModel.progress = progress;
							ObjectiveHelper.instance.SetMaxLifetimeObjectives("MaxEventProgress_" + templateConfig.name, progress);
							ObjectiveHelper.instance.SetMaxTriggerObjectives("MaxEventProgress_" + templateConfig.name, progress);
						}
						else {
							Debug.LogWarning("Event data is missing.");
						}
					}
					else {
						Debug.LogWarning("Event does not track progress.");
					}
				}
			}
		}

		public UserEventMenuDialog DisplayMenuDialog(UserEventScheduleConfig scheduleConfig, string navActionOrigin = "city", bool stackDialog = false)
		{
			UserEventMenuDialog result = stackDialog ? DialogManager.instance.StackDialog<UserEventMenuDialog>() : DialogManager.instance.DisplayDialog<UserEventMenuDialog>();
			if (result) {
				result.Populate(scheduleConfig, navActionOrigin);
			}
			return result;
		}

		public UserEventInfoDialog DisplayInfoDialog(UserEventScheduleConfig scheduleConfig, string navActionOrigin = "city", bool stackDialog = false)
		{
			UserEventInfoDialog result = null;

			if (scheduleConfig != null) {
				UserEventTemplateConfig templateConfig = UserEventHelper.instance.GetTemplateConfig(scheduleConfig.templateName);
				if (templateConfig != null) {
					switch (templateConfig.type) {
					case UserEventType.School:
						result = stackDialog ? DialogManager.instance.StackDialog<SchoolUserEventInfoDialog>() : DialogManager.instance.DisplayDialog<SchoolUserEventInfoDialog>();
						if (result) {
							result.Populate(scheduleConfig, navActionOrigin);
						}
						break;
					default:
						result = stackDialog ? DialogManager.instance.StackDialog<UserEventInfoDialog>() : DialogManager.instance.DisplayDialog<UserEventInfoDialog>();
						if (result) {
							result.Populate(scheduleConfig, navActionOrigin);
						}
						break;
					}
				}
				else {
#if UNITY_EDITOR || UNITY_STANDALONE
					DialogManager.instance.postDialogError("Dialog Error, Event No Template", "Unable to launch dialog.  Therer is no template config assigned to the schedule config.  It is possible that you are using an older version of the configs.", null);
#endif
				}
			}

			return result;
		}

		public Dictionary<string, Dictionary<string, System.Object>> GetActiveSchoolBonuses()
		{
			Dictionary<string, Dictionary<string, System.Object>> result = null;

			List<UserEventTemplateConfig> templateConfigs = GetActiveTemplateConfigs();
			if (templateConfigs != null) {
				foreach (UserEventTemplateConfig templateConfig in templateConfigs) {
					if (!string.IsNullOrEmpty(templateConfig.school) && templateConfig.schoolBonuses != null) {
						if (result == null) {
							result = new Dictionary<string, Dictionary<string, System.Object>>();
						}

						Dictionary<string, System.Object> bonuses = null;
						if (!result.TryGetValue(templateConfig.school, out bonuses)) {
							bonuses = new Dictionary<string, System.Object>();
							result.Add(templateConfig.school, bonuses);
						}

						foreach (KeyValuePair<string, System.Object> pair in templateConfig.schoolBonuses) {
							bonuses[pair.Key] = pair.Value;
						}
					}
				}
			}

			return result;
		}

		// --- public ---
	}
}
