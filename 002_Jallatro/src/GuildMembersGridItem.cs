/*
 * Fills a guild member row with role icons, name, level, PvP tier, VIP tier and flare, time since
 * the last login bonus, and a four-slot squad preview. Each UI reference is optional and skipped
 * when unassigned. The test defences button first asks for confirmation. Only on accept does
 * MockAttackGuildMember start a mock battle against this member through the assault transition
 * manager and record a navigation action.
 */
using Jallatro.Constants;
using Jallatro.Data.Models;
using Jallatro.Helpers;
using Jallatro.Utils;
using UnityEngine;
using UnityEngine.UI;

public class GuildMembersGridItem : MonoBehaviour
{
    /// <summary>
    /// Elapsed login times above this cap display as the cap, so all very old logins read the same.
    /// </summary>
    public const int MAX_LOGIN_SECONDS = 8553600; // 99 days in seconds

    public Image ownerIcon;
    public Image officerIcon;
    public Text nameText;
    public Text levelText;
    public Text tierText;
    public Image tierIcon;
    public Text vipTierText;
    public Image vipFlare;
    public Text lastLoginText;
    public GridLayoutGroup squadGrid;
    public GameObject squadUnitPrefab;
    public GameObject testDefensesPanel;
    
    #region Public getters
    public GuildMemberInfoModel guildMember { get; private set; }
    #endregion

    public void Populate(GuildMemberInfoModel guildMember)
    {
        this.guildMember = guildMember;

        if (guildMember != null)
        {
            // populate owner icon
            bool isOwner = (guildMember.guildRole == GuildMemberRole.Owner);
            if (ownerIcon) this.ownerIcon.gameObject.SetActive(isOwner);
            if (officerIcon) this.officerIcon.gameObject.SetActive(guildMember.guildRole == GuildMemberRole.Officer);

            // populate username and username color
            if (nameText)
            {
                this.nameText.text = guildMember.username;
                this.nameText.color = GuildHelper.instance.GetGuildMemberNameColor(guildMember);
            }

            // populate user level
            if (levelText) this.levelText.text = guildMember.level.ToString();

            // populate tier text and icon
            if (tierText)
            {
                int tier = guildMember.tier;
                this.tierText.text = PVPHelper.instance.GetTierText(tier);
            }
            if (tierIcon) this.tierIcon.sprite = PVPHelper.instance.GetTierIcon(guildMember.tier);

            // populate vip tier
            if (vipTierText)
            {
                // The VIP tier is derived from the member's points rather than stored.
                int tier = VIPHelper.instance.GetTier(guildMember.vipPoints);
                this.vipTierText.text = tier.ToString();
            }
            // The flare shows only while the time remaining until the VIP timestamp is above zero.
            if (vipFlare) this.vipFlare.gameObject.SetActive(TimeHelper.instance.GetTimeRemainingUntilEvent(guildMember.vipTimestamp) > 0);

            // populate last login bonus
            if (lastLoginText)
            {
                int secondsElapsed = TimeHelper.instance.GetTimeElapsedSinceEvent(guildMember.lastLoginBonusAt);
                // A member last rewarded 120 days ago has 10368000 seconds elapsed, which is
                // clamped to 8553600 before formatting.
                secondsElapsed = Mathf.Min(secondsElapsed, MAX_LOGIN_SECONDS);
                this.lastLoginText.text = TimeUtil.FormatTimeRemaining(secondsElapsed, 1, true);
            }

            // populate test defenses panel
            if (testDefensesPanel && (guildMember.objectId == UserHelper.instance.GetUserId()))
            {
                // don't display self 'test defenses' option
                testDefensesPanel.SetActive(false);
            }

            // populate squad grid
            if (squadGrid)
            {
                // Existing children are destroyed before the rebuild, so repopulating does not
                // stack extra slots.
                GameObjectUtil.DestroyChildren(squadGrid.gameObject);

                if (squadUnitPrefab)
                {
                    // Exactly four slots are always created. A position with no unit still gets a
                    // slot, populated with a null name and zero rank and level.
                    for (int unitSlot = 0; unitSlot < 4; unitSlot++)
                    {
                        UnitItemModel unitModel = guildMember.GetSquadUnitInPosition(unitSlot);

                        GameObject gridObject = UIUtil.AddChild(squadGrid.gameObject, squadUnitPrefab);
                        ExperientialItemSummaryGridItem gridItem = GameObjectUtil.GetComponent<ExperientialItemSummaryGridItem>(gridObject);
                        if (gridItem != null)
                        {
                            if (unitModel != null)
                            {
                                gridItem.Populate(unitModel.name, unitModel.rank, unitModel.level);
                            }
                            else
                            {
                                gridItem.Populate(null, 0, 0);
                            }
                        }
                    }
                }
            }
        }
    }

    public void OnTestDefensesButtonClick()
    {
        // MockAttackGuildMember is passed as the accept callback, so the battle starts only after
        // the player confirms; the remaining null arguments leave the other callbacks unset.
        DialogHelper.DisplayConfirm(
            LocalizationHelper.Instance.GetPrefixedText("GuildMemberMockAttack", "ConfirmTitle_"),
            LocalizationHelper.Instance.GetPrefixedText("GuildMemberMockAttack", "ConfirmMessage_", new System.Collections.Generic.Dictionary<string, string>{
                { "username", guildMember.username }
            }),
            MockAttackGuildMember,
            null,
            null,
            null,
            "Accept",
            "Cancel");
    }
    private void MockAttackGuildMember()
    {
        MonoBehaviourSingleton<AssaultTransitionManager>.instance.StartGuildMemberMockBattle(guildMember);

        GuildHelper.instance.TrackNavAction("guild_members", "test_defenses");
    }
}
