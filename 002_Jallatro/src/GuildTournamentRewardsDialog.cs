using UnityEngine;
using UnityEngine.UI;

using Jallatro.Data.Config;
using Jallatro.Data.Transactions;
using Jallatro.Helpers;
using Jallatro.Utils;

public class GuildTournamentRewardsDialog : UserTournamentDialog
{
    public ScrollRect rewardsScrollRect;
    public GridLayoutGroup rewardsLayout;
    public GameObject rewardsGridItemPrefab;

    protected override void Start()
    {
        base.Start();
        Populate();

        // force call getUserTournamentRank
        GetUserTournamentRank();
    }

    private void GetUserTournamentRank()
    {
        if(rewardsLayout)
        {
            GameObjectUtil.DestroyChildren(rewardsLayout.gameObject);
        }

        DisableAllSelectableComponents(false, true);
        UserTournamentManager.instance.GetUserTournamentRank(OnGetUserTournamentRank);
    }

    private void OnGetUserTournamentRank(TransactionResult result)
    {
        ReenableSelectableComponents();

        Populate();
    }

    protected override void Populate()
    {
        base.Populate();

        if(rewardsLayout)
        {
            GameObjectUtil.DestroyChildren(rewardsLayout.gameObject);

            if(rewardsGridItemPrefab)
            {
                // Get current guild tournament tier - since this panel is being viewed as a guild tournament, the guild's tier should be of importance (vs the player's)
                UserTournamentTierConfig currentTier = UserTournamentHelper.instance.GetCurrentGuildTournamentTierConfig();

                PVPConfig pvpConfig = PVPHelper.instance.GetConfig();
                if(pvpConfig != null && pvpConfig.guildTournamentTiers != null)
                {
                    // add all guild tourney tiers to grid
                    UserTournamentTierConfig priorTier = null;
                    foreach(UserTournamentTierConfig tier in pvpConfig.guildTournamentTiers)
                    {
                        GameObject newEntry = UIUtil.AddChild(rewardsLayout.gameObject, rewardsGridItemPrefab);
                        var gridItem = GameObjectUtil.GetComponent<UserTournamentRewardsGridItem>(newEntry);
                        if(gridItem)
                        {
                            // the benefit of knowing the current guild tier (vs user tournament tier) is that we can set
                            // tier collective rewards for any and all tiers less than or equal to the current guild tier
                            gridItem.Populate(tier, priorTier, (tier == currentTier));
                        }

                        priorTier = tier;
                    }

                    // attempt to center/scroll to current tier - be sure to flip it since the layout is reversed
                    if(rewardsScrollRect)
                    {
                        int numTiers = pvpConfig.guildTournamentTiers.Count;
                        if(numTiers > 1)
                        {
                            float adjustedNumTiers = (float)(numTiers - 1);
                            float adjustedCurrentTier = (float)(UserTournamentHelper.instance.GetCurrentGuildTournamentTier() - 1);
                            float scrollNormalizedPos = (adjustedNumTiers - adjustedCurrentTier) / adjustedNumTiers;

                            rewardsScrollRect.verticalNormalizedPosition = scrollNormalizedPos;
                        }
                    }
                }
            }
        }
    }
}
