/*
 * Shows a dialog for running a campaign level several times at once, called a raid.
 * PopulateCampaignRaid must be called first. It stores the level's details and rewards, looks up
 * the energy type and the per-raid energy cost, and starts the raid count at the highest count
 * RaidHelper allows. Refresh rebuilds the ticket count, the reward grid, the cost grid and the
 * button states from that count. The add and subtract handlers move the count by one within its
 * bounds and refresh again. Accepting buys count times cost energy, and on success hands the
 * stored level data and the count to RaidHelper.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;
using Jallatro.Data.Config;
using Jallatro.Data.Models;
using Jallatro.Helpers;
using Jallatro.Utils;

public class RaidDialog : BaseDialog
{
    public Text levelNameText;
    public EnergyBarBehaviour energyBar;
    public Text raidTicketCountText;
    public LayoutGroup rewardLayout;
    public GameObject rewardGridItemPrefab;
    public LayoutGroup costLayout;
    public GameObject costGridItemPrefab;
    public Button addButton;
    public Button subtractButton;

    private string m_campaignName;
    private int m_campaignLevel;
    private int m_campaignStars;
    private Dictionary<string, int> m_campaignResourceRewards;
    private List<LootModel> m_campaignLoot;
    private string m_energyType;
    private int m_energyCost;
    /// <summary>
    /// Chosen number of raids. The buttons keep it between 1 and the current maximum. If the
    /// maximum is 0, it stays 0, both grids stay empty and accept is disabled.
    /// </summary>
    private int m_raidCount;

    public void PopulateCampaignRaid(string campaignName, int campaignLevel, int campaignStars, Dictionary<string, int> campaignResourceRewards, List<LootModel> campaignLoot)
    {
        m_campaignName = campaignName;
        m_campaignLevel = campaignLevel;
        m_campaignStars = campaignStars;
        m_campaignResourceRewards = campaignResourceRewards;
        m_campaignLoot = campaignLoot;

        // Energy type and cost are looked up by campaign name alone, not by level, and the cost is
        // per raid.
        m_energyType = CampaignHelper.instance.GetEnergyType(campaignName);
        m_energyCost = CampaignHelper.instance.GetEnergyCost(campaignName);

        // The selection starts at the largest allowed number of raids rather than at one.
        m_raidCount = RaidHelper.instance.MaxRaidCount(m_energyType);

        if (levelNameText != null)
        {
            levelNameText.text = CampaignHelper.instance.GetCampaignLevelDisplayName(m_campaignName, m_campaignLevel, m_campaignStars);
        }

        if (energyBar != null)
        {
            energyBar.Populate(m_energyType);
        }

        // Runs after every field is set, because all three panels read them.
        Refresh();
    }

    private void Refresh()
    {
        RefreshInfoPanel();
        RefreshRewardsPanel();
        RefreshRaidPanel();
    }

    private void RefreshInfoPanel()
    {
        // Tickets
        if (raidTicketCountText != null)
        {
            // Shows how many tickets the player owns; the cost panel shows how many this raid
            // count uses.
            raidTicketCountText.text = "x " + ResourceHelper.instance.GetAmount("RaidTickets");
        }
    }

    private void RefreshRewardsPanel()
    {
        // Loot and other resources
        if (rewardLayout != null && rewardGridItemPrefab != null)
        {
            // Clears old tiles first so that repeated refreshes replace the grid instead of
            // stacking items.
            GameObjectUtil.DestroyChildren(rewardLayout.gameObject);

            if (m_raidCount > 0)
            {
                // Campaign Loot
                if (m_campaignLoot != null && m_campaignLoot.Count > 0)
                {
                    var rewardGridItem = UIUtil.AddChild(rewardLayout.gameObject, rewardGridItemPrefab, false);
                    var rewardGridItemBehaviour = rewardGridItem.GetComponent<IconAndLabelBehaviour>() as IconAndLabelBehaviour;
                    rewardGridItemBehaviour.iconSprite = SpriteHelper.instance.LoadSprite("gui/icons/resources/LootIcon");
                    // All loot is shown as one tile whose number is loot entries times raids, for
                    // example 3 entries and 4 raids give 12. Individual items are not listed.
                    rewardGridItemBehaviour.labelText = (m_campaignLoot.Count * m_raidCount).ToString();
                }

                // Campaign Resources
                if (m_campaignResourceRewards != null)
                {
                    foreach (string resourceName in m_campaignResourceRewards.Keys)
                    {
                        int amount = m_campaignResourceRewards[resourceName];
                        // Resources with a zero or negative per-raid amount get no tile.
                        if (amount > 0)
                        {
                            var rewardGridItem = UIUtil.AddChild(rewardLayout.gameObject, rewardGridItemPrefab, false);
                            var rewardGridItemBehaviour = rewardGridItem.GetComponent<IconAndLabelBehaviour>() as IconAndLabelBehaviour;
                            rewardGridItemBehaviour.iconSprite = SpriteHelper.instance.GetResourceIconSprite(resourceName);
                            // Per-raid amount times raid count, for example 500 per raid over 4
                            // raids is 2000, then abbreviated by StringUtil.
                            rewardGridItemBehaviour.labelText = Jallatro.Utils.StringUtil.AbbreviateNumber(amount * m_raidCount, 2);
                        }
                    }
                }
            }
        }
    }

    private void RefreshRaidPanel()
    {
        // Raid Cost
        if (costLayout != null && costGridItemPrefab != null)
        {
            GameObjectUtil.DestroyChildren(costLayout.gameObject);

            if (m_raidCount > 0)
            {
                // Raid Ticket
                var ticketGridItem = UIUtil.AddChild(costLayout.gameObject, costGridItemPrefab, false);
                var ticketGridItemBehaviour = ticketGridItem.GetComponent<IconAndLabelBehaviour>() as IconAndLabelBehaviour;
                ticketGridItemBehaviour.iconSprite = SpriteHelper.instance.GetResourceIconSprite("RaidTickets");
                // The ticket tile label is the raid count itself.
                ticketGridItemBehaviour.labelText = m_raidCount.ToString();

                // Campaign Energy
                if (m_energyCost > 0)
                {
                    var energyGridItem = UIUtil.AddChild(costLayout.gameObject, costGridItemPrefab, false);
                    var energyGridItemBehaviour = energyGridItem.GetComponent<IconAndLabelBehaviour>() as IconAndLabelBehaviour;
                    energyGridItemBehaviour.iconSprite = SpriteHelper.instance.GetResourceIconSprite(m_energyType);
                    energyGridItemBehaviour.labelText = (m_raidCount * m_energyCost).ToString();
                }
            }
        }

        // Raid Count
        var maxRaidCount = RaidHelper.instance.MaxRaidCount(m_energyType);

        if (addButton != null)
        {
            addButton.interactable = m_raidCount < maxRaidCount;
        }

        if (subtractButton != null)
        {
            // The lower bound is 1, so the buttons never bring the count to 0.
            subtractButton.interactable = m_raidCount > 1;
        }

        // Accept Button
        var replaceMap = new Dictionary<string, string>(){{"raidCount", m_raidCount.ToString()}};
        var buttonText = LocalizationHelper.Instance.GetText("RaidDialog_RaidButtonText", replaceMap);
        SetAcceptButtonText(buttonText);
        SetAcceptButtonInteractable(m_raidCount > 0);
    }

    public void OnAddButtonClick()
    {
        // Checks the limit again itself instead of relying on the add button being disabled.
        var maxRaidCount = RaidHelper.instance.MaxRaidCount(m_energyType);
        if (m_raidCount < maxRaidCount)
        {
            m_raidCount++;
            Refresh();
        }
    }

    public void OnSubtractButtonClick()
    {
        // Mirrors the subtract button's rule: the count never drops below 1.
        if (m_raidCount > 1)
        {
            m_raidCount--;
            Refresh();
        }
    }

	public override void OnAcceptButtonClick ()
	{
        if (m_raidCount > 0)
        {
            // Charges the energy for all selected raids in one purchase. The raids run only from
            // the success callback passed here.
            PurchaseHelper.PurchaseWithEnergy(m_energyType, m_raidCount * m_energyCost, OnPurchaseWithEnergySuccess);
        }
	}

    private void OnPurchaseWithEnergySuccess()
    {
        // Passes the values stored by PopulateCampaignRaid and the chosen count, so a later
        // Populate call would change what is raided.
        RaidHelper.instance.RaidCampaignLevel(m_campaignName, m_campaignLevel, m_campaignStars, m_campaignResourceRewards, m_campaignLoot, m_raidCount);
    }
}
