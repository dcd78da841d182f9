/*
 * Answers tournament questions for the current player and their guild. Config values (refresh
 * period, welcome screen, points per win or loss) come from the PVP config via PVPHelper, while
 * live points and ranks come from UserTournamentManager. A rank maps to the tier whose rank
 * threshold is the smallest one still at or above that rank, and tier icons are loaded by tier
 * name. Guild queries are gated on the user being in a user tournament. Every lookup falls back to
 * 0, null or an empty string when config or manager state is missing.
 */
using System;

namespace Jallatro.Helpers
{
	public class UserTournamentHelper
	{
		private static readonly UserTournamentHelper m_instance = new UserTournamentHelper();

		public static UserTournamentHelper instance
		{
			get
			{
				return m_instance;
			}
		}

		/*
		 * UserTournamentConfig
		 */	
		public int GetUserTournamentRefreshPeriod()
		{
			int refreshPeriod = 0;

			Data.Config.PVPConfig pvpConfig = PVPHelper.instance.GetConfig();

			if (pvpConfig != null)
			{
				refreshPeriod = pvpConfig.userTournamentRefreshPeriod;
			}

			return refreshPeriod;
		}

		public string GetUserTournamentWelcomeScreen()
		{
			string tournamentWelcomeScreen = string.Empty;

			Data.Config.PVPConfig pvpConfig = PVPHelper.instance.GetConfig();

			if (pvpConfig != null)
			{
				tournamentWelcomeScreen = pvpConfig.userTournamentWelcomeScreen;
			}

			return tournamentWelcomeScreen;
		}

		/// <summary>
		/// True once server time reaches timestamp plus the refresh period. Example: timestamp 1000
		/// and period 3600 allow a refresh from server time 4600. With a missing config the period
		/// is 0.
		/// </summary>
		public bool CanRefresh(int timestamp)
		{
            return (TimeHelper.instance.serverTime >= (timestamp + GetUserTournamentRefreshPeriod()));
		}

		public int GetUserTournamentPointsForWin()
		{
			int points = 0;

			Data.Config.PVPConfig pvpConfig = PVPHelper.instance.GetConfig();

			if (pvpConfig != null)
			{
				points = pvpConfig.userTournamentPointsForWin;
			}

			return points;
		}

		public int GetUserTournamentPointsForLoss()
		{
			int points = 0;

			Data.Config.PVPConfig pvpConfig = PVPHelper.instance.GetConfig();

			if (pvpConfig != null)
			{
				points = pvpConfig.userTournamentPointsForLoss;
			}

			return points;
		}

		/*
		 * UserTournamentTierConfig
		 */
		public int GetUserTournamentTier(int rank)
		{
			// The tier is the 1-based list position of the entry with the smallest rank threshold
			// that is still >= rank. Example: thresholds {10,100,1000} and rank 50 select
			// threshold 100, which is tier 2. The list need not be sorted, and among equal
			// thresholds the earlier entry wins because the comparison is strict. A rank of 0 or
			// below, or one worse than every threshold, yields 0.
			int tier = 0;

            if ((rank > 0))
            {
                Data.Config.PVPConfig pvpConfig = PVPHelper.instance.GetConfig();

                if ((pvpConfig != null) && (pvpConfig.userTournamentTiers != null))
                {
                    Data.Config.UserTournamentTierConfig tierConfig = null;

                    for (int i = 0; i < pvpConfig.userTournamentTiers.Count; ++i)
                    {
                        Data.Config.UserTournamentTierConfig iter = pvpConfig.userTournamentTiers[i];

                        if ((rank <= iter.rank) &&
							((tierConfig == null) || (iter.rank < tierConfig.rank)))
						{
                            tierConfig = iter;
                            tier = (i + 1);
						}
                    }
                }
            }

			return tier;
		}
		
		public Data.Config.UserTournamentTierConfig GetUserTournamentTierConfig(int rank)
		{
			// Same selection as GetUserTournamentTier, but returns the chosen entry. It returns
			// null in the same cases where the tier is 0.
			Data.Config.UserTournamentTierConfig tierConfig = null;

            if ((rank > 0))
            {
                Data.Config.PVPConfig pvpConfig = PVPHelper.instance.GetConfig();

                if ((pvpConfig != null) && (pvpConfig.userTournamentTiers != null))
                {
                    foreach(Data.Config.UserTournamentTierConfig iter in pvpConfig.userTournamentTiers)
                    {
                        if ((rank <= iter.rank) &&
							((tierConfig == null) || (iter.rank < tierConfig.rank)))
                        {
                            tierConfig = iter;
                        }
                    }
                }
            }

			return tierConfig;
		}
		
		/*
		 * GuildTournamentTierConfig
		 */
		public int GetGuildTournamentTier(int rank)
		{
			// Guild tiers reuse the user tier config type and the same smallest-threshold rule,
			// read from guildTournamentTiers.
			int tier = 0;

            if ((rank > 0))
            {
                Data.Config.PVPConfig pvpConfig = PVPHelper.instance.GetConfig();

                if ((pvpConfig != null) && (pvpConfig.guildTournamentTiers != null))
				{
					Data.Config.UserTournamentTierConfig tierConfig = null;

					for (int i = 0; i < pvpConfig.guildTournamentTiers.Count; ++i)
					{
						Data.Config.UserTournamentTierConfig iter = pvpConfig.guildTournamentTiers[i];

						if ((rank <= iter.rank) &&
							((tierConfig == null) || (iter.rank < tierConfig.rank)))
						{
							tierConfig = iter;
							tier = (i + 1);
						}
					}
				}
            }

			return tier;
		}
		
		public Data.Config.UserTournamentTierConfig GetGuildTournamentTierConfig(int rank)
        {
            // Returns the entry matching GetGuildTournamentTier, or null.
            Data.Config.UserTournamentTierConfig tierConfig = null;

            if ((rank > 0))
            {
                Data.Config.PVPConfig pvpConfig = PVPHelper.instance.GetConfig();

                if ((pvpConfig != null) && (pvpConfig.guildTournamentTiers != null))
                {
                    foreach(Data.Config.UserTournamentTierConfig iter in pvpConfig.guildTournamentTiers)
					{
						if ((rank <= iter.rank) &&
							((tierConfig == null) || (iter.rank < tierConfig.rank)))
						{
							tierConfig = iter;
						}
                    }
                }
            }

			return tierConfig;
		}

		public UnityEngine.Sprite GetTierIcon(Data.Config.UserTournamentTierConfig tierConfig)
		{
			// The path is built from the tier's name: a tier named gold loads
			// UI/Icons/tournament/tiercrest_gold. tierConfig must be non-null.
			string iconPath = "UI/Icons/tournament/tiercrest_" + tierConfig.name;
			return Helpers.SpriteHelper.instance.LoadSprite(iconPath);
		}

		/*
		 * Current User Tournament
		 */
		public Data.Models.UserTournamentModel GetCurrentUserTournament()
		{
			// Null until the manager initializes, and also null while it is disabled; only the
			// uninitialized case logs a warning.
			Data.Models.UserTournamentModel tournament = null;

            if (MonoBehaviourSingleton<UserTournamentManager>.instance.initialized)
            {
                if (!MonoBehaviourSingleton<UserTournamentManager>.instance.disabled)
                {
                    tournament = MonoBehaviourSingleton<UserTournamentManager>.instance.currentTournament;
				}
            }
            else
            {
                UnityEngine.Debug.LogWarning("UserTournamentManager has not been initialized yet.");
            }

			return tournament;
		}

		public bool IsCurrentUserInUserTournament()
		{
			bool isInUserTournament = (GetCurrentUserTournament() != null) ? true : false;
			return isInUserTournament;
		}

		public int GetCurrentUserTournamentPoints()
		{
			int points = 0;

			Data.Models.UserTournamentModel tournament = GetCurrentUserTournament();

			if (tournament != null)
			{
				points = tournament.points;
			}

			return points;
		}

		public int GetCurrentUserTournamentRank()
		{
			int rank = 0;

			// The rank is read only while in a tournament; otherwise 0 is returned, which maps to
			// no tier.
			if (IsCurrentUserInUserTournament())
			{
				rank = MonoBehaviourSingleton<UserTournamentManager>.instance.userRank;
			}

			return rank;
		}

		public int GetCurrentUserTournamentTier()
		{
			int tier = GetUserTournamentTier(GetCurrentUserTournamentRank());
			return tier;
		}

		public Data.Config.UserTournamentTierConfig GetCurrentUserTournamentTierConfig()
		{
			Data.Config.UserTournamentTierConfig tierConfig = GetUserTournamentTierConfig(GetCurrentUserTournamentRank());
			return tierConfig;
		}

		/*
		 * Current Guild Tournament
		 */
		public int GetCurrentGuildTournamentPoints()
		{
			int points = 0;

			// Guild values are read only while the user is in a user tournament; otherwise 0,
			// which maps to no guild tier.
			if (IsCurrentUserInUserTournament())
			{
                points = MonoBehaviourSingleton<UserTournamentManager>.instance.guildPoints;
			}

			return points;
		}

		public int GetCurrentGuildTournamentRank()
		{
			int rank = 0;

			if (IsCurrentUserInUserTournament())
			{
                rank = MonoBehaviourSingleton<UserTournamentManager>.instance.guildRank;
			}

			return rank;
		}

		public int GetCurrentGuildTournamentTier()
		{
			int tier = GetGuildTournamentTier(GetCurrentGuildTournamentRank());
			return tier;
		}

		public Data.Config.UserTournamentTierConfig GetCurrentGuildTournamentTierConfig()
		{
			Data.Config.UserTournamentTierConfig tierConfig = GetGuildTournamentTierConfig(GetCurrentGuildTournamentRank());
			return tierConfig;
		}

		/*
		 * Misc
		 */
		public int GetUserTournamentPointsDelta(bool isVictory)
		{
			// Points actually gained or lost for a match result, with the total clamped so it
			// never drops below zero. Example: holding 5 points, a loss worth -10 gives a new
			// total of 0 and a delta of -5. Returns 0 outside a tournament or when the configured
			// change is 0.
			int pointsDelta = 0;

			if (IsCurrentUserInUserTournament())
			{
				int pointsRaw = (isVictory) ? GetUserTournamentPointsForWin() : GetUserTournamentPointsForLoss();

				if (pointsRaw != 0)
				{
					int points = GetCurrentUserTournamentPoints();
					int pointsActual = Math.Max((points + pointsRaw), 0);

					pointsDelta = (pointsActual - points);
				}
			}

			return pointsDelta;
		}

		public string GetRankText(int rank)
		{
			// Non-positive ranks show as ?, ranks above 1000 collapse to 1001+, and the rest print
			// as numbers.
			string rankText = "?";

			if (rank > 0)
			{
				if (rank > 1000)
				{
					rankText = "1001+";
				}
				else
				{
					rankText = rank.ToString();
				}
			}

			return rankText;
		}
	}
}
