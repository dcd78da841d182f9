using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Jallatro.Constants;
using Jallatro.Data.Entry;
using Jallatro.Data.Models;
using Jallatro.Helpers;
using Jallatro.Utils;

/// <summary>
/// Display a guild member's guild boss loot entry
/// </summary>
public class GuildBossLootItem:MonoBehaviour
{
    /// <summary>
    /// Grid button
    /// </summary>
    public Button gridButton;

    /// <summary>
    /// Display the boss leader and stats
    /// </summary>
    public ExperientialItemSummaryGridItem leaderIcon;

    /// <summary>
    /// The guild boss level and name to display
    /// </summary>
    public Text levelNameText;

    /// <summary>
    /// Time left to open the chests before expiring
    /// </summary>
    public Text timeLeftText;

    /// <summary>
    /// Rewards display
    /// </summary>
    public GuildBossRewardsPanel rewards;

    /// <summary>
    /// Entry this item represents
    /// </summary>
    private GuildBossLootEntry m_entry;

    /// <summary>
    /// Confirm claiming resources if you don't have room for them
    /// </summary>
    private bool m_showResourceConfirmation;

    protected void Awake()
    {
        StartCoroutine(RefreshEverySecond());
    }

    protected void OnDestroy()
    {
        StopCoroutine(RefreshEverySecond());
    }

    /// <summary>
    /// Refresh the time left to claim the loot
    /// </summary>
    private System.Collections.IEnumerator RefreshEverySecond()
    {
        while (true)
        {
            if (m_entry != null)
            {
                RefreshLootStatus();
            }
            yield return new WaitForSeconds(1);
        }
    }

    /// <summary>
    /// Populate the loot info
    /// </summary>
    /// <param name="entry">Entry.</param>
    public void Populate(GuildBossLootEntry entry)
    {
        m_entry = entry;

        PopulateInfoPanel();
        PopulateRewardsPanel();
        RefreshLootStatus();
    }

    /// <summary>
    /// Populate the info fields; icon and level name
    /// </summary>
    private void PopulateInfoPanel()
    {
        UnitItemModel leaderItem = m_entry.GetLeaderUnitItem();
        leaderIcon.Populate(leaderItem.name, leaderItem.rank, leaderItem.level);

        levelNameText.text = m_entry.GetLocalizedLevelName();
    }

    /// <summary>
    /// Populates the rewards.
    /// </summary>
    private void PopulateRewardsPanel()
    {
        //if resources don't have room when claiming, show a confirmation
        m_showResourceConfirmation = !rewards.Populate(m_entry);
    }

    /// <summary>
    /// Refreshes the loot status.
    /// </summary>
    private void RefreshLootStatus()
    {
        int timeLeft = m_entry.GetTimeLeftToClaimLoot();

        if (timeLeft > 0)
        {
            string timeLeftString = TimeUtil.FormatTimeRemaining(timeLeft, 2, true, false);
            timeLeftText.text = LocalizationHelper.Instance.GetText("GuildBossLootItem_ExpiresIn", new Dictionary<string, string>()
            {
                {"timeLeft", timeLeftString}
            });
            gridButton.interactable = true;
        }
        else
        {
            timeLeftText.text = LocalizationHelper.Instance.GetText("GuildBossLootItem_AlreadyExpired");
            gridButton.interactable = false;
        }
    }

    /// <summary>
    /// Claim the loot.
    /// </summary>
    public void OnClick()
    {
        if (m_entry != null && m_entry.GetTimeLeftToClaimLoot() > 0)
        {
            //show a confirmation if needed
            if(m_showResourceConfirmation)
            {
                DialogHelper.DisplayConfirm(LocalizationHelper.Instance.GetPrefixedText("ResourcesNotEnoughSpaceAvailable", "ConfirmTitle_"),
                    LocalizationHelper.Instance.GetPrefixedText("ResourcesNotEnoughSpaceAvailable", "ConfirmMessage_"),
                    ()=>ClaimLoot());
            }
            else
            {
                ClaimLoot();
            }
        }
    }

    /// <summary>
    /// Claims the loot.
    /// </summary>
    private void ClaimLoot()
    {
        GuildBossHelper.instance.ClaimGuildBossLoot(m_entry);
        MonoBehaviourSingleton<UltraSoundManager>.instance.PlayClip(AudioClipName.CollectRewards);
    }
}
