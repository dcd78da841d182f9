/*
 * Shows one ability of a unit item and lets the player buy its next level. Populate stores the
 * model, ability and 1-based ability number, then Refresh works out an upgrade state and redraws
 * the name, icon/level, stat and message/cost panels from that state. Pressing accept starts a
 * gold purchase. On success, PurchaseAbilityUpgrade queues a level-up transaction, raises the
 * model's stored level by one and runs Refresh again. Refresh therefore re-reads the level from
 * the model each time.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

using Jallatro.Utils;

public class UnitAbilityInfoDialog : UnitAbilityDialog
{
	public Text abilityName;
	public Image abilityIcon;
	public Text abilityLevel;
	public Text statName;
	public Text currLevelStat;
	public Text nextLevelStat;
	public Text descriptionText;
	public Text messageText;
	public Text upgradeCostText;

	private Jallatro.Data.Models.UnitItemModel m_model = null;
	/// <summary>
	/// Several panels test this for null. When it is unset, every panel clears its fields and the
	/// accept button is disabled.
	/// </summary>
	private AbilitySet.Ability m_ability;

	/// <summary>
	/// 1-based slot index, as passed by UnitItemInfoDialog (i + 1). It is compared directly with
	/// the unit's rank, so ability 3 needs rank 3 or more.
	/// </summary>
	private int m_abilityNumber;

    /// <summary>
    /// Only Upgradeable enables the accept button. Each other state selects its own bottom-panel
    /// message, and Maxed also hides the next-level stat.
    /// </summary>
    private enum AbilityState
    {
        Upgradeable,
        Locked,
        UnitLevelTooLow,
        Maxed
    }

	private AbilityState m_abilityState = AbilityState.Locked;

	public void Populate(Jallatro.Data.Models.UnitItemModel model, AbilitySet.Ability ability, int abilityNumber)
	{
		m_model = model;
		m_ability = ability;
		m_abilityNumber = abilityNumber;
        
		Refresh();
	}

	/// <summary>
	/// Starts at Upgradeable and stays there when no model is set. The checks run in a fixed order,
	/// so a locked ability reads Locked even if its level is already at the cap. Example: with rank
	/// 2, ability 3 is Locked. With ability 2 at level 5, unit cap 5 and absolute cap 10, it is
	/// UnitLevelTooLow. At level 10 it is Maxed.
	/// </summary>
	private void Refresh()
	{
        m_abilityState = AbilityState.Upgradeable;

        if (m_model != null)
        {
            int abilityLevel = Jallatro.Utils.UnitItemUtil.GetAbilityLevel(m_model, m_abilityNumber);
            int maxAbilityLevel = Jallatro.Utils.UnitItemUtil.GetMaxAbilityLevel(m_model, m_abilityNumber);
            int maxAbsoluteAbilityLevel = Jallatro.Utils.UnitItemUtil.GetAbsoluteMaxAbilityLevel();

            // Check to see if the user's unit rank is high enough to upgrade the ability to begin with.
            if (m_abilityNumber > m_model.rank)
            {
                m_abilityState = AbilityState.Locked;
            }
            // Check to see if the ability is maxed first.
            else if (abilityLevel >= maxAbsoluteAbilityLevel)
            {
                m_abilityState = AbilityState.Maxed;
            }
            // Check to see if the user's unit level is high enough to upgrade this ability anymore.
            else if (abilityLevel >= maxAbilityLevel)
            {
                m_abilityState = AbilityState.UnitLevelTooLow;
            }
        }

		RefreshNamePanel();
		RefreshLeftPanel();
		RefreshRightPanel();
		RefreshBottomPanel();
	}

	private void RefreshNamePanel()
	{
		if (m_ability != null)
		{
            abilityName.text = Jallatro.Helpers.LocalizationHelper.Instance.GetPrefixedText(m_ability.abilityTemplate.name, "AbilityName_");
		}
		else
		{
			abilityName.text = string.Empty;
		}
	}

	private void RefreshLeftPanel()
	{
		if (m_ability != null && m_model != null)
		{
            // The icon is set in every state, including Locked. Only the level text depends on the
            // state.
            abilityIcon.sprite = Jallatro.Helpers.SpriteHelper.instance.GetAbilityIcon(m_ability);

            // Only need to set the level when the ability is not locked.
			if (m_abilityState != AbilityState.Locked)
			{
				int level = Jallatro.Utils.UnitItemUtil.GetAbilityLevel(m_model, m_abilityNumber);
				int maxLevel = Jallatro.Utils.UnitItemUtil.GetMaxAbilityLevel(m_model, m_abilityNumber);

				Dictionary<string, string> levelInfo = new Dictionary<string, string>();
				levelInfo["level"] = level.ToString();
				levelInfo["maxlevel"] = maxLevel.ToString();

                // The "level" and "maxlevel" entries fill the placeholders of the localized
                // string, for example 3 and 5.
                abilityLevel.text = Jallatro.Helpers.LocalizationHelper.Instance.GetText("UnitAbilityInfoDialog_AbilityLevel", levelInfo);
            }
			else
			{
				abilityLevel.text = string.Empty;
			}
		}
		else
		{
			abilityIcon.sprite = null;
			abilityLevel.text = string.Empty;
		}
	}

	private void RefreshRightPanel()
	{
		statName.text = string.Empty;
		currLevelStat.text = string.Empty;
		nextLevelStat.text = string.Empty;

		if (m_ability != null && m_model != null)
		{
			int level = Jallatro.Utils.UnitItemUtil.GetAbilityLevel(m_model, m_abilityNumber);
			// Stats come from the current level. The base-class helper supplies the current and
			// next values, and may return null, which leaves all three fields empty.
			AbilityStatInfo info = GetAbilityStatInfo(m_ability.abilityTemplate, level);

			if (info != null)
			{
				statName.text = info.statName;
				currLevelStat.text = info.currLevelStat;

                if (m_abilityState != AbilityState.Maxed)
                {
				    nextLevelStat.text = info.nextLevelStat;
                }
			}
		}
	}

	private void RefreshBottomPanel()
	{
		if (m_ability != null && m_model != null)
		{
            descriptionText.text = Jallatro.Helpers.LocalizationHelper.Instance.GetPrefixedText(m_ability.abilityTemplate.name, "AbilityDescription_");

            if (m_abilityState == AbilityState.Maxed)
            {
                messageText.text = Jallatro.Helpers.LocalizationHelper.Instance.GetText("UnitAbilityInfoDialog_Message_MaxUnitRankLevel");
            }
            else if (m_abilityState == AbilityState.UnitLevelTooLow)
            {
                messageText.text = Jallatro.Helpers.LocalizationHelper.Instance.GetText("UnitAbilityInfoDialog_Message_MaxAbilityLevel");
            }
            else if (m_abilityState == AbilityState.Locked)
            {
                messageText.text = Jallatro.Helpers.LocalizationHelper.Instance.GetText("UnitAbilityInfoDialog_Message_UnitRank");
            }
            else
            {
                messageText.text = string.Empty;
            }

			// The cost is shown in every state, formatted with thousands separators (1500 becomes
			// "1,500"). Only the interactable flag depends on the state.
			int cost = Jallatro.Utils.UnitItemUtil.GetAbilityLevelUpCost(m_model, m_abilityNumber);
			upgradeCostText.text = string.Format("{0:n0}", cost);

            SetAcceptButtonInteractable(m_abilityState == AbilityState.Upgradeable);
		}
		else
		{
			descriptionText.text = string.Empty;
            messageText.text     = string.Empty;
			upgradeCostText.text = string.Empty;

			SetAcceptButtonInteractable(false);
		}
	}

    /// <summary>
    /// Does nothing beyond a warning without a model. The level-up only happens if PurchaseHelper
    /// later invokes PurchaseAbilityUpgrade.
    /// </summary>
    public override void OnAcceptButtonClick()
	{
		if (m_model != null)
		{
            Dictionary<string, int> prices = new Dictionary<string, int>();
            // The same cost helper drives the displayed price, so the charged and shown gold
            // amounts match for the current level.
            prices["Gold"] = Jallatro.Utils.UnitItemUtil.GetAbilityLevelUpCost(m_model, m_abilityNumber);

            // Log events for Analytics.
            Jallatro.Helpers.AnalyticsHelper.TrackEconomyEventStart("Ability Upgrade", "Ability Info Dialog", "+1 level " + m_ability.abilityTemplate.name + " " + m_model.name);

			Jallatro.Helpers.PurchaseHelper.Purchase(prices, PurchaseAbilityUpgrade);
		}
		else
		{
			Debug.LogWarning("model is not set.");
		}
	}

	/// <summary>
	/// Callback after a successful purchase. The transaction carries the ability number in its
	/// parameters. The local level is bumped right away so the refresh reflects the new level
	/// without waiting on the transaction manager.
	/// </summary>
	private void PurchaseAbilityUpgrade()
	{
		Jallatro.Helpers.ObjectiveHelper.instance.IncrementTriggerObjectives("AbilityUpUnits", 1);  // Increment user objectives
        
        Dictionary<string, object> lparams = new Dictionary<string, object>();
        
        lparams["abilityNumber"] = m_abilityNumber;

		Jallatro.Data.Transactions.Transaction transaction = new Jallatro.Data.Transactions.ItemTransaction("LevelUpAbility", m_model, lparams);
        transaction.metadataValidationType = Jallatro.Data.Transactions.Transaction.MetadataValidationType.BeforeSuccess;
        
        MonoBehaviourSingleton<TransactionManager>.instance.AddTransaction(transaction);
        
        int currentAbilityLevel = Jallatro.Utils.UnitItemUtil.GetAbilityLevel(m_model, m_abilityNumber);
        // The level must be read before the transaction is queued and then written back plus one.
        // Refresh depends on this new value to recompute the state and the cost.
        Jallatro.Utils.UnitItemUtil.SetAbilityLevel(m_model, m_abilityNumber, currentAbilityLevel + 1);

		Refresh();

        // Inherited flag, set only after a completed upgrade.
        m_refreshDialogOnBack = true;
	}
}
