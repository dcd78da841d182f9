/*
 * Works out how many seconds the current player has left to claim loot from a finished guild boss
 * level.
 */
namespace Jallatro.Data.Entry {
    public class GuildBossLootEntry : GuildBossBaseEntry {
        public GuildBossLootEntry(string name, Jallatro.Data.Config.GuildBossLevelConfig config, Jallatro.Data.Models.GuildBossBattleModel model) : base(name, config, model) {
        }

        /// <summary>
        /// Returns 0 unless the level was won, the user has not already claimed, the user has
        /// positive progress and a completion time is set. Otherwise the deadline is completion
        /// plus the loot expiration in days; for example, 3 days gives 259200 seconds after
        /// completion, and the result is clamped at 0.
        /// </summary>
        public int GetTimeLeftToClaimLoot() {
            string userId = Jallatro.Helpers.UserHelper.instance.GetUserId();
            if (!victory) {
                return 0;
            }

            if (memberClaims != null && memberClaims.Contains(userId)) {
                return 0;
            }

            if (memberProgress == null || !memberProgress.ContainsKey(userId) || memberProgress[userId] <= 0f) {
                return 0;
            }

            if (completed == System.DateTime.MinValue) {
                return 0;
            }

            int completedTimestamp = Jallatro.Utils.TimeUtil.ToUnixTimestamp(base.completed);
            int lootExpiration = completedTimestamp + (Jallatro.Helpers.GuildBossHelper.instance.GetLootQueryExpiration() * 86400); // days to seconds
            int timeLeft = Jallatro.Helpers.TimeHelper.instance.GetTimeRemainingUntilEvent(lootExpiration);
            return UnityEngine.Mathf.Max(timeLeft, 0);
        }
    }
}
