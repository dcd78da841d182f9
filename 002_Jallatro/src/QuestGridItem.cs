/*
 * Shows one quest. Populate stores the quest entry and the recommended flag, then Refresh redraws
 * the icon, title, description, rewards, notification dot and go button from the entry's claimable
 * state. Flags on child QuestGridItemWidget components decide which widgets appear for claimable
 * and unclaimable quests. Clicking opens a reward dialog for a claimable quest, or otherwise
 * triggers the quest's call to action.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Jallatro.Data.Entry;
using Jallatro.Helpers;
using Jallatro.Utils;

public class QuestGridItem : MonoBehaviour
{
	public Image icon;
	public Text title;
	public Text description;
	public GameObject recommendedBanner;
	public GridLayoutGroup rewardsGrid;
	public GameObject rewardsGridItemPrefab;
	public Text goButtonLabel;
	
	private QuestEntry m_entry;
	private bool m_isRecommended = false;
	private Color m_descriptionColor;
	private bool m_hasDescriptionColor = false;

	public void Populate(QuestEntry entry, bool isRecommended)
	{
		m_entry = entry;
		m_isRecommended = isRecommended;
		Refresh();
	}

	// Shows/Hides elements of the grid item depending on whether the quest is claimable
	public void RefreshClaimableElements(bool isClaimable)
	{
		// Passing true also finds inactive widgets, so a widget hidden by an earlier refresh can
		// be shown again. A widget with both flags false is always hidden.
		QuestGridItemWidget[] childWidgets  = gameObject.GetComponentsInChildren<QuestGridItemWidget>(true);
		
		foreach (QuestGridItemWidget widget in childWidgets)
		{
			bool shouldShow = true;
			
			// The widget's own settings determine if it should be visible
			if (isClaimable)
			{
				shouldShow = widget.showIfClaimable;
			}
			else
			{
				shouldShow = widget.showIfNotClaimable;
			}
			
			// Hide or show
			widget.gameObject.SetActive(shouldShow);
			
			
		}
	}
	
	public void Refresh()
	{
		if(m_entry != null)
		{
			bool claimable = m_entry.IsClaimable();
			
			RefreshClaimableElements(claimable);
			
			recommendedBanner.SetActive(m_isRecommended);
			
			UIUtil.SetNotificationDotVisibility(gameObject, claimable);
			
			// With no call to action, the go button's parent is hidden. An action of type
			// openAlertDialog relabels the button with a question mark.
			if(m_entry.cta == null)
			{
				if (goButtonLabel && goButtonLabel.gameObject.transform.parent)
				{
					goButtonLabel.gameObject.transform.parent.gameObject.SetActive(false);
				}
			}
			else if (goButtonLabel && m_entry.cta.ContainsKey("type") && m_entry.cta["type"].ToString() == "openAlertDialog")
			{
				goButtonLabel.text = "?";
			}

			// The required count is abbreviated and passed as the count argument to both localized
			// texts.
			string requiredString = StringUtil.AbbreviateNumber(m_entry.GetRequired(), 2, true);
			Dictionary<string, string> args = new Dictionary<string, string>() {{"count", requiredString}};
			
			icon.sprite = SpriteHelper.instance.GetQuestIcon(m_entry.name);
			title.text = LocalizationHelper.Instance.GetPrefixedText(m_entry.name, "QuestTitle_", args);

			if (description != null)
			{
				description.text = LocalizationHelper.Instance.GetPrefixedText(m_entry.name, "QuestDesc_", args);

				// The description's starting color is recorded once, so a claimable quest can
				// borrow the title color and later switch back.
				if (!m_hasDescriptionColor)
				{
					m_descriptionColor = description.color;
					m_hasDescriptionColor = true;
				}
				description.color = claimable ? title.color : m_descriptionColor;
				
				// Unclaimed quests with showProgress append comma-grouped progress, so progress
				// 1250 of 5000 adds (1,250/5,000).
				if(!claimable && m_entry.showProgress)
				{
					string progressString = StringUtil.AddCommasAtThousands(m_entry.progress);
					string requiredStringComma = StringUtil.AddCommasAtThousands(m_entry.GetRequired());
					
					description.text += " (" + progressString + "/" + requiredStringComma + ")";
				}
			}

			RewardHelper.instance.PopulateRewardsLayout(rewardsGrid, rewardsGridItemPrefab, m_entry.rewards, claimable, true, false);
		}
	}
	
	public void OnClick()
	{
		if (m_entry != null)
		{
			// Claimability is checked again at click time instead of using the value from the last
			// Refresh.
			if (m_entry.IsClaimable())
			{
				QuestRewardDialog dialog = DialogManager.instance.StackDialog<QuestRewardDialog>(true);
				dialog.Populate(m_entry);
			}
			else if(m_entry.cta != null)
			{
				CTAHelper.instance.TriggerCTA (m_entry.cta);
			}
		}
	}
}
