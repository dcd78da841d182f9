/*
 * Lists every user tournament tier with its rewards, marking the player's current tier and
 * scrolling to it. Start fills the list from the data already held, then requests a fresh rank.
 * While the request is pending, the list is cleared and input is disabled. The list is filled
 * again when the reply arrives.
 */
using UnityEngine;
using Jallatro.Data.Config;
using Jallatro.Data.Transactions;
using Jallatro.Helpers;
using Jallatro.Utils;
using UnityEngine.UI;

public class UserTournamentRewardsDialog : UserTournamentDialog
{
    #region Fields

    public ScrollRect rewardsScrollRect;
    public GridLayoutGroup rewardsLayout;
    public GameObject rewardsGridItemPrefab;

    #endregion

    #region Events

    protected override void Start()
    {
        base.Start();

        Populate();
        GetUserTournamentRank();
    }

    #endregion

    #region Networking

    private void GetUserTournamentRank()
    {
        if(rewardsLayout)
        {
            // Old rows are cleared before the request so stale tiers are not shown while it is
            // pending.
            GameObjectUtil.DestroyChildren(rewardsLayout.gameObject);
        }
        DisableAllSelectableComponents(false, true);
        MonoBehaviourSingleton<UserTournamentManager>.instance.GetUserTournamentRank(OnGetUserTournamentRank);
    }

    private void OnGetUserTournamentRank(TransactionResult result)
    {
        ReenableSelectableComponents();
        Populate();
    }

    #endregion

    protected override void Populate()
    {
        base.Populate();

        if (rewardsLayout)
        {
            GameObjectUtil.DestroyChildren(rewardsLayout.gameObject);

            if(rewardsGridItemPrefab)
            {
                UserTournamentTierConfig userTierConfig = UserTournamentHelper.instance.GetCurrentUserTournamentTierConfig();
                PVPConfig pvpConfig = PVPHelper.instance.GetConfig();
                UserTournamentTierConfig lastTier = null;
                if(pvpConfig != null && pvpConfig.userTournamentTiers != null)
                {
                    foreach(UserTournamentTierConfig tierConfig in pvpConfig.userTournamentTiers)
                    {
                        GameObject gridItem = UIUtil.AddChild(rewardsLayout.gameObject, rewardsGridItemPrefab);
                        UserTournamentRewardsGridItem tierGridItem = GameObjectUtil.GetComponent<UserTournamentRewardsGridItem>(gridItem);

                        if(tierGridItem)
                        {
                            // Each row gets its tier, the tier before it (null for the first row)
                            // and whether it is the player's current tier, compared by reference.
                            tierGridItem.Populate(tierConfig, lastTier, userTierConfig == tierConfig);
                        }

                        lastTier = tierConfig;
                    }

                    if(rewardsScrollRect)
                    {
                        int maxTier = pvpConfig.userTournamentTiers.Count;
                        // A single tier is skipped, because maxTier - 1 would then divide by zero.
                        if(maxTier > 1)
                        {
                            float maxTierF = (float)(maxTier - 1);
                            float currentTierF = (float)(UserTournamentHelper.instance.GetCurrentUserTournamentTier() - 1);
                            // 1 is the top of the scroll view and 0 the bottom, and tiers count
                            // from 1. With 5 tiers and tier 2, (4 - 1) / 4 = 0.75; tier 1 gives 1
                            // and tier 5 gives 0.
                            float inverseScrollPosition = (maxTierF - currentTierF) / maxTierF;
                            rewardsScrollRect.verticalNormalizedPosition = inverseScrollPosition;
                        }
                    }
                }

            }
        }
    }
}
