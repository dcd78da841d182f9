/*
 * Turns minutes away into resource rewards using the login bonus config. For each resource the
 * config gives per-hour rates keyed by user level, with a default, plus a cap. Active bonuses
 * scale both the computed amount and the cap.
 */
using System.Collections.Generic;
using UnityEngine;
using Jallatro.Data.Config;
using Jallatro.Constants;

namespace Jallatro.Helpers
{
	public class LoginBonusHelper
	{
		private static readonly LoginBonusHelper m_instance = new LoginBonusHelper();
		public static LoginBonusHelper instance
		{
			get
			{
				return m_instance;
			}
		}

		public LoginBonusConfig GetConfig()
		{
			// Read from the game config on each call, not cached.
			return GameConfigManager.instance.GetGameConfig<LoginBonusConfig>("config", "login_bonus");
		}

		public Dictionary<string, Dictionary<string, int>> GetPerHourValuesByUserLevel()
		{
			Dictionary<string, Dictionary<string, int>> perHourValuesByUserLevel = null;
			LoginBonusConfig config = GetConfig();
			if (config != null)
			{
				perHourValuesByUserLevel = config.PerHourValuesByUserLevel;
			}
			return perHourValuesByUserLevel;
		}

		public Dictionary<string, int> CalculateRewards(int minutes)
		{
			Dictionary<string, int> rewards = new Dictionary<string, int>();
			Dictionary<string, Dictionary<string, int>> perHourValuesByUserLevel = GetPerHourValuesByUserLevel();
			if (perHourValuesByUserLevel != null)
			{
				int userLevel = UserHelper.instance.GetLevel();
				foreach (string resourceType in perHourValuesByUserLevel.Keys)
				{
					Dictionary<string, int> perHourValuesConfig = perHourValuesByUserLevel[resourceType];
					// Each resource config needs default and max entries, since both are read by
					// indexer; an entry keyed by the user level as text, e.g. "7", overrides the
					// default.
					float perHourValue = perHourValuesConfig["default"];
					if (perHourValuesConfig.ContainsKey(userLevel.ToString()))
					{
						perHourValue = perHourValuesConfig[userLevel.ToString()];
					}
					// A rate of 120 per hour over 90 minutes gives floor(120 * 90 / 60) = 180
					// before the bonus and the cap; a zero amount skips both and is left out of
					// the rewards.
					int amount = Mathf.FloorToInt(perHourValue * minutes / 60f);
					if (amount > 0)
					{
						amount = (int)BonusHelper.instance.ApplyActiveBonus("LoginBonusRate", amount);

						int maxAmount = perHourValuesConfig["max"];
						maxAmount = (int)BonusHelper.instance.ApplyActiveBonus("LoginBonusMax", maxAmount);
						amount = Mathf.Min(amount, maxAmount);
					}
					if (amount > 0)
					{
						rewards[resourceType] = amount;
					}
				}
			}
			return rewards;
		}
	}
}
