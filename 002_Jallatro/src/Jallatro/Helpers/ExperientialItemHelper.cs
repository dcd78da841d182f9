/*
 * Decides how experience points, levels and ranks change on items that gain experience, and
 * whether level or rank fusion may be offered for an item. An item's level cap is the user's own
 * level, so GetMaxXPTotal, which GrantXP uses to clamp gains, depends on the current user. GrantXP
 * turns a capped running total back into a level plus leftover XP and reports level-ups to
 * objectives and achievements. The Show…Dialog methods run their checks in a fixed order and open
 * either the fusion dialog or the alert for the first check that fails. Rank-match searches need
 * an initialized UserManager, and they log a warning and return false when it is not.
 */
using System.Collections.Generic;
using UnityEngine;
using Jallatro.Data.Models;
using Jallatro.Utils;

namespace Jallatro.Helpers
{
    public class ExperientialItemHelper
    {
        public ExperientialItemHelper()
        {
        }

        /// <summary>
        /// Eagerly created, shared instance; the public constructor still lets callers build their
        /// own, but these methods hold no per-instance state.
        /// </summary>
        private static readonly ExperientialItemHelper m_instance = new ExperientialItemHelper();
        public static ExperientialItemHelper instance
        {
            get
            {
                return m_instance;
            }
        }

        /// <summary>
        /// The model argument is not read: every item is capped at the user's current level.
        /// </summary>
        public int GetMaxLevel(ExperientialItemModel model)
        {
            return UserHelper.instance.GetLevel();
        }

        /// <summary>
        /// Gives the most XP an item may hold inside its current level. At the level cap this is
        /// one less than the amount needed for the next level, so a capped total can never reach a
        /// level-up; at or above the absolute max level it is 0. Example: level 5, 100 XP required,
        /// user level 5 gives 99.
        /// </summary>
        public int GetMaxXPForCurrentLevel(ExperientialItemModel model)
        {
            int xp = 0;

            if (model.level < ExperientialItemUtil.GetAbsoluteMaxLevel())
            {
                xp = ExperientialItemUtil.GetXPRequiredForCurrentLevel(model.level);

                if (model.level >= GetMaxLevel(model))
                {
                    xp--;
                }
            }

            return xp;
        }

        public int GetMaxXPTotal(ExperientialItemModel model)
        {
            int maxLevel = GetMaxLevel(model);

            // Works on a clone so the caller's model keeps its real level while the cap is
            // computed.
            ExperientialItemModel maxedModel = model.Clone() as ExperientialItemModel;
            maxedModel.level = maxLevel;

            // Total XP at the floor of the cap level plus what that level may hold. Example: cap
            // 5, floor total 400, in-level cap 99 gives 499.
            return ExperientialItemUtil.GetXPTotalForLevel(maxLevel) + GetMaxXPForCurrentLevel(maxedModel);
        }

        /// <summary>
        /// Returns how much XP was actually applied after capping, or 0 when the model is null,
        /// when xp is zero or negative, or when the item already sits at or above its cap.
        /// </summary>
        public int GrantXP(ExperientialItemModel model, int xp, bool trackStats = true)
        {
            int xpGranted = 0;

            //Defensive
            if (model != null)
            {
                int currentTotalXP = ExperientialItemUtil.GetXPTotal(model);
                int newTotalXP = currentTotalXP + xp;
                int maxXP = GetMaxXPTotal(model);

                // Clamps the gain so the item cannot pass GetMaxXPTotal.
                int finalNewTotalXP = Mathf.Min(newTotalXP, maxXP);

                //We experienced positive XP gain
                if (finalNewTotalXP > currentTotalXP)
                {
                    int currentLevel = model.level;
                    // The level is derived from the capped total, not by stepping one level at a
                    // time, so one grant can skip several levels. Example: level 2 with 30 XP over
                    // a floor of 100 is 130; granting 50 gives 180; if level 3 starts at 150, the
                    // model becomes level 3 with 30 XP.
                    int nextLevel = ExperientialItemUtil.GetLevelForTotalXP(finalNewTotalXP);
                    int nextLevelFloorXP = ExperientialItemUtil.GetXPTotalForLevel(nextLevel);
                    int newXP = finalNewTotalXP - nextLevelFloorXP;

                    model.level = nextLevel;
                    model.xp = newXP;

                    xpGranted = finalNewTotalXP - currentTotalXP;


                    //Track level ups
                    if (trackStats)
                    {
                        int oldLevel = currentLevel;
                        // Levels gained by this grant; it is 0 when the XP stayed inside the old
                        // level, and then nothing is reported.
                        int levels = nextLevel - oldLevel;

                        if (levels > 0)
                        {
                            if (model is UnitItemModel)
                            {
                                ObjectiveHelper.instance.IncrementTriggerObjectives("LevelUpUnits", levels);
                                AchievementManager.instance.SetMaxUserAchievement("MaxLevelUnits", nextLevel);
                            }
                            else if (model is EquipmentItemModel)
                            {
                                ObjectiveHelper.instance.IncrementTriggerObjectives("LevelUpEquipment", levels);
                                AchievementManager.instance.SetMaxUserAchievement("MaxLevelEquipment", nextLevel);
                            }

                            // Counts one level-up event per grant, however many levels were
                            // gained.
                            AchievementManager.instance.IncrementUserAchievement("LevelUpAny", 1);
                        }
                    }
                }
            }
            else
            {
                Debug.LogWarning("Cannot grant XP to NULL object reference");
            }

            return xpGranted;
        }

        /// <summary>
        /// Each model in the list receives the full xp amount, with stats tracked; a null list is
        /// ignored, and a null entry only logs a warning from the single-model overload.
        /// </summary>
        public void GrantXP(List<ExperientialItemModel> models, int xp)
        {
            if (models != null)
            {
                foreach (ExperientialItemModel model in models)
                {
                    GrantXP(model, xp, true);
                }
            }
        }

        /// <summary>
        /// True only when the item is below the user-level cap; a null model logs a warning and
        /// gives false.
        /// </summary>
        public bool IsEligibleForLevelFusion(ExperientialItemModel model)
        {
            bool isEligible = false;

            if (model != null)
            {
                if (model.level < GetMaxLevel(model))
                {
                    isEligible = true;
                }
            }
            else
            {
                Debug.LogWarning("Model is not set.");
            }

            return isEligible;
        }

        public void ShowItemFusionLevelDialog(ExperientialItemModel model)
        {
            if (model == null)
            {
                Debug.LogWarning("Model is not set.");
                return;
            }

            if (!UserManager.instance.initialized)
            {
                Debug.LogWarning("User has not been initialized yet.");
                return;
            }

            int requiredUserLevel = ExperientialItemUtil.GetRequiredUserLevelForLevelFusion(model.type);
            int absoluteMaxLevel = ExperientialItemUtil.GetAbsoluteMaxLevel();
            int maxLevel = ExperientialItemHelper.instance.GetMaxLevel(model);

            // The order of checks decides which alert shows: the user-level requirement first,
            // then the absolute max level, then the user-level cap. An item at the absolute max
            // therefore gets LevelFusionMaxLevel even if it also sits at the user's level.
            if (UserHelper.instance.GetLevel() < requiredUserLevel)
            {
                Dictionary<string, string> alertProps = new Dictionary<string, string>(){ { "level", requiredUserLevel.ToString() } };
                DialogHelper.DisplayAlert("LevelFusionRequiredUserLevel", alertProps);
            }
            else if (model.level >= absoluteMaxLevel)
            {
                DialogHelper.DisplayAlert("LevelFusionMaxLevel");
            }
            else if (model.level >= maxLevel)
            {
                DialogHelper.DisplayAlert("LevelFusionPlayerLevelTooLow");
            }
            else
            {
                ItemFusionLevelDialog dialog = DialogManager.instance.StackDialog<ItemFusionLevelDialog>(true);
                dialog.Populate(model);
            }
        }

        public bool HasAnyItemThatCanBeRankedAndHasMatch(System.Type itemType)
        {
            bool result = false;

            if (UserManager.instance.initialized)
            {
                // The filtered list is also passed to the per-item check, so matches are only
                // looked for among items of the same requested type.
                List<ItemModel> models = ItemUtil.FilterItemsOfType(UserManager.instance.items, itemType);

                if (models != null)
                {
                    foreach (ItemModel item in models)
                    {
                        ExperientialItemModel experientialItem = item as ExperientialItemModel;

                        if (item != null && HasItemThatCanBeRankedAndHasMatch(experientialItem, models))
                        {
                            result = true;
                            break;
                        }
                    }
                }
            }
            else
            {
                Debug.LogWarning("UserManager has not been initialized.");
            }

            return result;
        }

        /// <summary>
        /// With no list given, it searches every experiential item the user owns.
        /// </summary>
        public bool HasItemThatCanBeRankedAndHasMatch(ExperientialItemModel model, List<ItemModel> models = null)
        {
            bool result = false;

            if (UserManager.instance.initialized)
            {
                if (models == null)
                {
                    models = ItemUtil.FilterItemsOfType(UserManager.instance.items, typeof(ExperientialItemModel));
                }

                if (IsEligibleForRankFusion(model))
                {
                    foreach (ItemModel item in models)
                    {
                        //Don't look at itself
                        if (model == item)
                        {
                            continue;
                        }

                        ExperientialItemModel itemB = item as ExperientialItemModel;

                        if (CanBeRankedTogether(model, itemB))
                        {
                            result = true;
                            break;
                        }
                    }
                }
            }
            else
            {
                Debug.LogWarning("UserManager has not been initialized.");
            }

            return result;
        }

        public bool CanBeRankedTogether(ExperientialItemModel model1, ExperientialItemModel model2)
        {
            bool canRank = false;

            // A pair may be ranked together only if they are two different objects with the same
            // name and rank, and each one is eligible on its own.
            if (model1 != model2 && model1.name == model2.name && model1.rank == model2.rank && IsEligibleForRankFusion(model1) && IsEligibleForRankFusion(model2))
            {
                canRank = true;
            }

            return canRank;
        }

        public bool IsEligibleForRankFusion(ExperientialItemModel model)
        {
            bool isEligible = false;

            if (model != null)
            {
                // Needs both room to rank up (below the max rank) and enough item level (at least
                // the level required for rank fusion).
                if (model.rank < ExperientialItemUtil.GetMaxRank(model) && model.level >= ExperientialItemUtil.GetRequiredItemLevelForRankFusion(model))
                {
                    isEligible = true;
                }
            }
            else
            {
                Debug.LogWarning("Model is not set.");
            }

            return isEligible;
        }

        /// <summary>
        /// Checks user level, then rank, then item level, opening the rank dialog only if all three
        /// pass; otherwise it shows the alert for the first failure, with the numbers put into the
        /// alert's properties.
        /// </summary>
        public void ShowItemFusionRankDialog(ExperientialItemModel model)
        {
            int requiredUserLevel = ExperientialItemUtil.GetRequiredUserLevelForRankFusion(model.type);
            
            if (UserHelper.instance.GetLevel() >= requiredUserLevel)
            {
                int maxRank = ExperientialItemUtil.GetMaxRank(model);

                if (model.rank < maxRank)
                {
                    int requiredItemLevel = ExperientialItemUtil.GetRequiredItemLevelForRankFusion(model);

                    if (model.level >= requiredItemLevel)
                    {
                        ItemFusionRankDialog dialog = DialogManager.instance.StackDialog<ItemFusionRankDialog>(true);
                        dialog.Populate(model);
                    }
                    else
                    {
                        Dictionary<string, string> requiredItemLevelProps = new Dictionary<string, string>(){ { "level", model.level.ToString() }, { "requiredLevel", requiredItemLevel.ToString() } };
                        DialogHelper.DisplayAlert("RankFusionRequiredItemLevel", requiredItemLevelProps);
                    }
                }
                else
                {
                    Dictionary<string, string> rankFusionMaxRankProps = new Dictionary<string, string>(){ { "maxRank", maxRank.ToString() } };
                    DialogHelper.DisplayAlert("RankFusionMaxRank", rankFusionMaxRankProps);
                }
            }
            else
            {
                Dictionary<string, string> rankFusionRequiredUserLevelProps = new Dictionary<string, string>(){ { "level", requiredUserLevel.ToString() } };
                DialogHelper.DisplayAlert("RankFusionRequiredUserLevel", rankFusionRequiredUserLevelProps);
            }
        }
    }
}
