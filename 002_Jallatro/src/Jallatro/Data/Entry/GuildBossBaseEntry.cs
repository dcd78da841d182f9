/*
 * Combines one guild boss level's static config with the state of its current battle. The
 * constructor first parses tier and level numbers out of the level name, then copies the
 * GuildBossLevelConfig, then the GuildBossBattleModel. UpdateModel can be called again later to
 * refresh only the battle state. Level items are converted through ItemUtil on every request, and
 * the unit and leader getters filter that list. The localized name and description are looked up
 * with keys built from the level name.
 */
using Jallatro.Data.Config;
using Jallatro.Data.Models;
using Jallatro.Helpers;
using Jallatro.Utils;
using System.Collections.Generic;
using UnityEngine;

namespace Jallatro.Data.Entry
{
	public class GuildBossBaseEntry 
	{
		/// <summary>
		/// These prefixes are stripped from the second and third underscore-separated parts of the
		/// level name before the numbers are parsed.
		/// </summary>
		const string TIER_PREFIX = "tr";
		const string LEVEL_PREFIX = "lv";

		public GuildBossBaseEntry(string name, GuildBossLevelConfig config, GuildBossBattleModel model)
		{
			UpdateBasicInfo(name);
			UpdateConfig(config);
			UpdateModel(model);
		}

		//configs

		public string levelName { get; private set; }
		public int levelTier { get; private set; }
		public int levelNumber { get; private set; }
		public List<Dictionary<string,object>> prereqs { get; private set; }
		public int levelDuration { get; private set; }
		protected List<Dictionary<string,object>> levelItems { get; private set; }
		public GuildBossRewardsConfig firstRewards { get; private set; }
		public GuildBossRewardsConfig repeatRewards { get; private set; }

		//model
		
		public string battleId { get; private set; }
		public System.DateTime kickoff { get; private set; }
		public float progress { get; private set; }
		public bool victory { get; private set; }
		public System.DateTime completed { get; private set; }
		public Dictionary<string, float> memberProgress { get; private set; }
		public Dictionary<string, List<int>> memberBattles { get; private set; }
		public List<string> memberClaims { get; private set; }

		private void UpdateBasicInfo(string name)
		{
			levelName = name;

			// Expects at least three parts separated by underscores; any further parts are
			// ignored. For example, boss_tr2_lv5 splits into boss, tr2 and lv5, giving tier 2 and
			// level 5.
			string[] elements = levelName.Split('_');
			if (elements.Length < 3)
			{
				Debug.LogWarning("GuildBossBaseEntry.UpdateBasicInfo: name for " + levelName + " is not in the correct format.");
				// With fewer than three parts, tier and level stay zero, and the constructor still
				// goes on to copy the config and model.
				return;
			}

			string tierString = elements[1];
			// Replace removes every occurrence of the prefix, not only a leading one. If the part
			// is still not numeric afterwards, the tier stays zero and a warning is logged.
			tierString = tierString.Replace(TIER_PREFIX, null);
			int tier;
			if (int.TryParse(tierString, out tier))
			{
				levelTier = tier;
			}
			else
			{
				Debug.LogWarning("GuildBossBaseEntry.UpdateBasicInfo: unable to parse tier from " + name + ".");
			}

			string levelString = elements[2];
			levelString = levelString.Replace(LEVEL_PREFIX, null);
			int level;
			if (int.TryParse(levelString, out level))
			{
				levelNumber = level;
			}
			else
			{
				Debug.LogWarning("GuildBossBaseEntry.UpdateBasicInfo: unable to parse level from " + name + ".");
			}
		}

		private void UpdateConfig(GuildBossLevelConfig config)
		{
			// A null config leaves prereqs, levelItems and both reward sets null and the duration
			// at zero.
			if (config == null)
			{
				Debug.LogWarning("GuildBossBaseEntry.UpdateConfig: config for " + levelName + " is null or empty.");
				return;
			}

			prereqs = config.prereqs;
			levelDuration = config.levelDuration;
			levelItems = config.levelItems;
			firstRewards = config.firstRewards;
			repeatRewards = config.repeatRewards;
		}

		public void UpdateModel(GuildBossBattleModel model)
		{
			// A null model resets every battle field: ids and member collections become null, both
			// times become DateTime.MinValue, progress becomes 0 and victory becomes false.
			battleId = model != null ? model.objectId : null;
			kickoff = model != null ? model.kickoff : System.DateTime.MinValue;
			progress = model != null ? model.progress : 0;
			victory = model != null ? model.victory : false;
			completed = model != null ? model.completed : System.DateTime.MinValue;
			memberProgress = model != null ? model.memberProgress : null;
			memberBattles = model != null ? model.memberBattles : null;
			memberClaims = model != null ? model.memberClaims : null;
		}

		public List<ItemModel> GetLevelItems()
		{
			// Returns an empty list when there are no level items; otherwise it returns whatever
			// ItemUtil.ConvertItems produces, converted anew on each call.
			List<ItemModel> items = new List<ItemModel>();
			
			if (levelItems != null)
			{
				items = ItemUtil.ConvertItems(levelItems);
			}

			return items;
		}

		public List<UnitItemModel> GetAllUnitItems()
		{
			List<UnitItemModel> units = new List<UnitItemModel>();

			List<ItemModel> items = GetLevelItems();
			if (items != null)
			{
				foreach (ItemModel item in items)
				{
					// Keeps only the UnitItemModel items, in their original list order.
					if (item is UnitItemModel)
					{
						units.Add(item as UnitItemModel);
					}
				}
			}

			return units;
		}

		public UnitItemModel GetLeaderUnitItem()
		{
			UnitItemModel unit = null;

			List<ItemModel> items = GetLevelItems();
			if (items != null)
			{
				foreach (ItemModel item in items)
				{
					if (item is UnitItemModel)
					{
						UnitItemModel mod = item as UnitItemModel;
						// The first unit whose guildBossSlot is set and flagged as leader wins; if
						// no unit qualifies, the method returns null.
						if (mod.guildBossSlot != null && mod.guildBossSlot.leader)
						{
							unit = item as UnitItemModel;
							break;
						}
					}
				}
			}

			return unit;
		}

//--- Localization --//

		public string GetLocalizedLevelName()
		{
			// The key is a fixed prefix plus the full level name, for example
			// GuildBossName_boss_tr2_lv5.
			return LocalizationHelper.Instance.GetText("GuildBossName_" + levelName);
		}

		public string GetLocalizedLevelDescription()
		{
			// Uses the same level name with a description prefix, for example
			// GuildBossDesc_boss_tr2_lv5.
			return LocalizationHelper.Instance.GetText("GuildBossDesc_" + levelName);
		}
	}
}
