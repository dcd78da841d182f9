/*
 * Wraps one guild boss level's config and battle model and answers questions about its state,
 * progress, timing and per-member battle counts. It also prepares a boss unit for a fight. State
 * is decided in a fixed order: unmet prerequisites first, then time left until kickoff plus the
 * level duration. Progress is reported only while the level is Active. ApplyBossModifiers scales
 * the boss's stats from its slot multipliers and sets its starting hit points from the shared
 * progress value. Three flags track one battle's progress cycle: RecordBattleProgress, then
 * UpdateBattleProgress, then ResetBattleProgress before the next battle.
 */
namespace Jallatro.Data.Entry {
    public class GuildBossLevelEntry : GuildBossBaseEntry {
        /// <summary>
        /// Holds the progress from the current battle; it is set once by RecordBattleProgress and
        /// cleared by ResetBattleProgress.
        /// </summary>
        public float progressToAdd { get; private set; }
        public bool battleProgressRecorded { get; private set; }
        public bool battleProgressUpdated { get; private set; }

        public GuildBossLevelEntry(string name, Jallatro.Data.Config.GuildBossLevelConfig config, Jallatro.Data.Models.GuildBossBattleModel model) : base(name, config, model) {
            progressToAdd = 0f;
            battleProgressRecorded = false;
            battleProgressUpdated = false;
        }

        /// <summary>
        /// Prerequisites win over time, so a level whose time has run out still reports Locked if
        /// its prerequisites fail; zero time left means Ready, otherwise Active.
        /// </summary>
        public Jallatro.Constants.GuildBossLevelState GetState() {
            if (!Jallatro.Helpers.PrerequisiteHelper.instance.CheckPrerequisites(this.prereqs)) {
                return Jallatro.Constants.GuildBossLevelState.Locked;
            } 
            else if (GetTimeLeftForLevel() <= 0) {
                return Jallatro.Constants.GuildBossLevelState.Ready;
            }
            return Jallatro.Constants.GuildBossLevelState.Active;
        }

        /// <summary>
        /// Locked and Ready levels report 0, so GetLevelProgressLeft then returns the full 100.
        /// </summary>
        public float GetLevelProgress() {
            float progress = 0f;
            if (GetState() == Jallatro.Constants.GuildBossLevelState.Active) {
                progress = base.progress;
            }
            return progress;
        }

        /// <summary>
        /// Progress is on a 0 to 100 scale; for example, progress 35 leaves 65.
        /// </summary>
        public float GetLevelProgressLeft() {
            return 100f - GetLevelProgress();
        }

        /// <summary>
        /// Returns 0 instead of a timestamp when kickoff was never set; otherwise a kickoff at
        /// timestamp 1000 with levelDuration 2 expires at 1000 + 7200 = 8200.
        /// </summary>
        public int GetExpirationTimestamp() {
            // check for unset kickoff
            if (kickoff == System.DateTime.MinValue) {
                return 0;
            }
            int kickoffTimestamp = Jallatro.Utils.TimeUtil.ToUnixTimestamp(base.kickoff);
            int expiration = kickoffTimestamp + (base.levelDuration * 3600); // hours to seconds
            return expiration;
        }

        public int GetTimeLeftForLevel() {
            int expiration = GetExpirationTimestamp();
            int timeRemaining = Jallatro.Helpers.TimeHelper.instance.GetTimeRemainingUntilEvent(expiration);
            // Negative remaining time is clamped, so callers such as GetState see exactly 0 once
            // the level has expired.
            return UnityEngine.Mathf.Max(timeRemaining, 0);
        }

        /// <summary>
        /// Sums the battle entries of every member and skips members whose list is null; a null map
        /// gives 0.
        /// </summary>
        public int GetBattleCount() {
            int battleCount = 0;
            if (memberBattles != null) {
                foreach (System.Collections.Generic.List<int> battles in memberBattles.Values) {
                    if (battles != null) {
                        battleCount += battles.Count;
                    }
                }
            }
            return battleCount;
        }

        /// <summary>
        /// A user with no entry in memberBattles counts as 0 battles.
        /// </summary>
        public int GetBattleCountByUser(string userId) {
            int battles = 0;
            if (memberBattles != null && memberBattles.ContainsKey(userId)) {
                battles = memberBattles[userId].Count;
            }
            return battles;
        }

        /// <summary>
        /// Counts the current user's battle timestamps that fall strictly inside the 24-hour window
        /// ending at the reset time. For example, with a max of 3, reset at 100000 and two
        /// timestamps between 13600 and 100000, 1 battle is left; timestamps exactly on either
        /// bound are not counted.
        /// </summary>
        public int GetDailyBattlesLeft() {
            string userId = Jallatro.Helpers.UserHelper.instance.GetUserId();
            int maxDailyBattles = Jallatro.Helpers.GuildBossHelper.instance.GetMaxDailyBattles();
            if (memberBattles == null) {
                return maxDailyBattles;
            } 
            else if (!memberBattles.ContainsKey(userId)) {
                return maxDailyBattles;
            }

            System.Collections.Generic.List<int> battles = memberBattles[userId];
            int resetTime = Jallatro.Helpers.GuildBossHelper.instance.GetDailyBattlesResetTime();
            int dayStart = resetTime - 86400; // 24 hours
            int usedBattles = 0;
            foreach (int time in battles) {
                if (time > dayStart && time < resetTime) {
                    usedBattles++;
                }
            }

            // Clamped so that more recorded battles than the maximum yields 0, never a negative
            // count.
            int dailyBattlesLeft = UnityEngine.Mathf.Max(maxDailyBattles - usedBattles, 0);
            return dailyBattlesLeft;
        }

        /// <summary>
        /// Follows the chain boss, UnitStats, UnitItemModel, guild boss slot; if any link is
        /// missing it logs a warning and returns the boss unchanged. The multipliers are applied
        /// with *=, so calling this twice on the same object compounds them.
        /// </summary>
        public UnityEngine.GameObject ApplyBossModifiers(
            UnityEngine.GameObject boss,
            bool modifySize
        ) {
            UnitStats unitStats = boss.GetComponent<UnitStats>();
            if (unitStats == null) {
                UnityEngine.Debug.LogWarning("ApplyBossModifiers: " + boss.name + " has no unit stats.");
                return boss;
            }

            Jallatro.Data.Models.UnitItemModel itemModel = unitStats.model as Jallatro.Data.Models.UnitItemModel;
            if (itemModel == null) {
                UnityEngine.Debug.LogWarning("ApplyBossModifiers: " + boss.name + " has no unit item model.");
                return boss;
            }

            Jallatro.Data.Models.GuildBossSlotModel gbSlot = itemModel.guildBossSlot;
            if (gbSlot == null) {
                UnityEngine.Debug.LogWarning("ApplyBossModifiers: " + boss.name + " has no guild boss slot model.");
                return boss;
            }

            // disable dodge
            if (gbSlot.disableDodge) {
                unitStats.BaseDodge = 0f;
            }

            // disable impact
            if (gbSlot.disableImpact) {
                Impact impact = boss.GetComponent<Impact>();
                if (impact != null) {
                    impact.enabled = false;
                }
            }

            // rescale boss
            if (modifySize) {
                // Scale is set to an absolute value, but mass is multiplied, so a sizeMultiplier
                // of 2 doubles the base mass.
                boss.transform.localScale = new UnityEngine.Vector3(
                    gbSlot.sizeMultiplier,
                    gbSlot.sizeMultiplier,
                    gbSlot.sizeMultiplier
                );
                unitStats.BaseMass *= gbSlot.sizeMultiplier;
            }

            // apply move speed
            unitStats.SetMoveSpeedModifier(gbSlot.moveSpeedMultiplier);

            // adjust attack damage
            unitStats.BaseAttackDamage *= gbSlot.attackDamageMultiplier;
            unitStats.PerLevelAttackDamage *= gbSlot.attackDamageMultiplier;

            // adjust hit points
            unitStats.BaseHitPoints *= gbSlot.hitPointsMultiplier;
            unitStats.PerLevelHitPoints *= gbSlot.hitPointsMultiplier;

            // adjust start hp based on progress
            float startHp = 1f - (progress / 100f);
            // With progress 40 the boss starts at 0.6 of its hit points, and progress above 100
            // would go negative, so it is clamped to 0. This uses raw progress, not
            // GetLevelProgress, so the level state is not checked here.
            startHp = UnityEngine.Mathf.Max(0f, startHp);
            unitStats.StartingHitPointsPercent = startHp;

            return boss;
        }

        /// <summary>
        /// Wraps GetLevelItems in an ItemModelList, hands it to Provision.AttachEquipment and
        /// returns the same object.
        /// </summary>
        public UnityEngine.GameObject AttachBossEquipment(UnityEngine.GameObject boss) {
            Jallatro.Data.Models.ItemModelList equipment = new Jallatro.Data.Models.ItemModelList(GetLevelItems());
            Provision.AttachEquipment(boss, equipment);
            return boss;
        }

        /// <summary>
        /// Only the first value recorded per battle is kept; later calls are ignored until
        /// ResetBattleProgress clears the flag.
        /// </summary>
        public void RecordBattleProgress(float progress) {
            if (battleProgressRecorded) {
                return;
            }
            progressToAdd = progress;
            battleProgressRecorded = true;
        }

        /// <summary>
        /// Applies the new battle model through UpdateModel and marks the update done; it does not
        /// require RecordBattleProgress to have run first.
        /// </summary>
        public void UpdateBattleProgress(Jallatro.Data.Models.GuildBossBattleModel model) {
            this.UpdateModel(model);
            battleProgressUpdated = true;
        }

        /// <summary>
        /// Clears all three battle-progress fields so the next battle can record again.
        /// </summary>
        public void ResetBattleProgress() {
            progressToAdd = 0f;
            battleProgressRecorded = false;
            battleProgressUpdated = false;
        }
    }
}
