/*
 * Shows one tournament reward tier: its crest, its localized name, a header marking the current
 * tier, the rank range it covers and its rewards. The range starts just after the previous tier's
 * rank, so Populate needs the preceding tier, or null for the first one.
 */
using Jallatro.Data.Config;
using UnityEngine;
using UnityEngine.UI;

public class UserTournamentRewardsGridItem : MonoBehaviour
{
	public Image tierIcon;
	public Text tierNameText;
	public Image defaultTierHeader;
	public Image currentTierHeader;
	public Text ranksLabel;
	public Text ranksText;
	public LayoutGroup rewardLayout;
	public GameObject rewardGridItemPrefab;

	public UserTournamentTierConfig tierConfig { get; private set; }

	public UserTournamentTierConfig previousTierConfig { get; private set; }

	public bool isCurrentTier { get; private set; }

	public void Populate(UserTournamentTierConfig tierConfig, UserTournamentTierConfig previousTierConfig, bool isCurrentTier = false)
	{
		this.tierConfig = tierConfig;
		this.previousTierConfig = previousTierConfig;
		this.isCurrentTier = isCurrentTier;

		if(tierIcon)
		{
			string iconPath = "UI/Icons/tournament/tiercrest_" + tierConfig.name;
			tierIcon.sprite = Jallatro.Helpers.SpriteHelper.instance.LoadSprite(iconPath, false);
		}

		if(tierNameText)
		{
			tierNameText.text = Jallatro.Helpers.LocalizationHelper.Instance.GetPrefixedText(tierConfig.name, "UserTournamentTierName_");
		}

		if(defaultTierHeader && currentTierHeader)
		{
			defaultTierHeader.gameObject.SetActive(!isCurrentTier);
			currentTierHeader.gameObject.SetActive(isCurrentTier);
		}

		if(ranksText)
		{
			// Format a range of ranks from where the previous tier config left off (eg: 6-20)
			string ranksLabelText = string.Empty;
			string ranksValueText = string.Empty;

			// Example: with the previous rank at 5 and this one at 20, the label is "Ranks" and
			// the value "6-20"; an int.MaxValue end gives "6+". With no previous tier, or a
			// previous rank of 4 and this one 5, it shows "Rank" and the value "5".
			int rankStart = 0;
			if(previousTierConfig != null)
			{
				rankStart = previousTierConfig.rank + 1;
			}
			
			int rankEnd = tierConfig.rank;
			if(rankStart > 0 && rankStart != rankEnd)
			{
				if(rankEnd == int.MaxValue)
				{
					ranksLabelText = Jallatro.Helpers.LocalizationHelper.Instance.GetText("Ranks");
					ranksValueText = rankStart.ToString() + "+";
				}
				else
				{
					ranksLabelText = Jallatro.Helpers.LocalizationHelper.Instance.GetText("Ranks");
					ranksValueText = rankStart.ToString() + "-" + rankEnd.ToString();
				}
			}
			else
			{
				ranksLabelText = Jallatro.Helpers.LocalizationHelper.Instance.GetText("Rank");
				ranksValueText = rankEnd.ToString();
			}
			
			if(ranksLabel)
			{
				ranksLabel.text = ranksLabelText;
			}
			
			ranksText.text = ranksValueText;
		}

		// Runs even when ranksText is not set, filling the reward layout from this tier's rewards.
		Jallatro.Helpers.RewardHelper.instance.PopulateRewardsLayout(rewardLayout, rewardGridItemPrefab, tierConfig.rewards);
	}
}
