/*
 * Renders one PvP tier reward row. The row has a label for the tier range it covers, the tier
 * icon, a header chosen by whether the tier is positive, and a rebuilt list of reward cells. The
 * range starts one above the previous config's tier and ends at this config's tier; with no
 * previous config, only this tier is named. The reward cells are a loot pack cell when a pack
 * label exists, followed by one cell per resource with a positive amount.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Jallatro.Data.Config;
using Jallatro.Helpers;
using Jallatro.Utils;

public class PVPTierRewardsGridItem : MonoBehaviour
{
	public Image defaultTierHeader;
	public Image negativeTierHeader;
	public Text tierText;
	public Image tierIcon;
	public LayoutGroup rewardLayout;
	public GameObject rewardGridItemPrefab;

	public PVPTierConfig tierConfig { get; private set; }
	public PVPTierConfig previousTierConfig { get; private set; }
	public bool isCurrentTier { get; private set; }

	public void Populate(PVPTierConfig tierConfig, PVPTierConfig previousTierConfig, bool isCurrentTier = false)
	{
		this.tierConfig = tierConfig;
		this.previousTierConfig = previousTierConfig;
		this.isCurrentTier = isCurrentTier;

		if(tierConfig != null)
		{
			if(tierText)
			{
				string tierString = string.Empty;

				// int.MinValue marks that there is no previous tier, which leads to the
				// single-tier label.
				int minTier = int.MinValue;
				if(previousTierConfig != null)
				{
					minTier = previousTierConfig.tier + 1;
				}
				int maxTier = tierConfig.tier;

				// Previous 4 and this 7 give tiers 5 and 7 joined by a dash. Previous 9 and this
				// int.MaxValue give tier 10 followed by a plus. Previous -4 and this -1 give tier
				// -1 then -3. Previous 6 and this 7 make min equal max, so only tier 7 is shown.
				if(minTier != int.MinValue && minTier != maxTier)
				{
					if(maxTier == int.MaxValue)
					{
						tierString = PVPHelper.instance.GetTierText(minTier) + "+";
					}
					else if(minTier > 0)
					{
						tierString = PVPHelper.instance.GetTierText(minTier) + "-" + PVPHelper.instance.GetTierText(maxTier);
					}
					else
					{
						tierString = PVPHelper.instance.GetTierText(maxTier) + "-" + PVPHelper.instance.GetTierText(minTier);
					}
				}
				else
				{
					tierString = PVPHelper.instance.GetTierText(maxTier);
				}

				tierText.text = tierString;
			}

			if(tierIcon)
			{
				tierIcon.sprite = PVPHelper.instance.GetTierIcon(tierConfig.tier);
			}

			if(defaultTierHeader)
			{
				// Tiers above 0 use the default header, and tiers of 0 and below use the negative
				// header.
				defaultTierHeader.gameObject.SetActive(tierConfig.tier > 0);
			}

			if(negativeTierHeader)
			{
				negativeTierHeader.gameObject.SetActive(tierConfig.tier <= 0);
			}

			if(rewardLayout)
			{
				// Old reward cells are destroyed first, so calling Populate again does not stack
				// rewards.
				GameObjectUtil.DestroyChildren(rewardLayout.gameObject);

				if(rewardGridItemPrefab)
				{
					// add resource reward grid items
					Dictionary<string, int> resourceRewardList = PVPHelper.instance.GetResourceRewards(tierConfig.tier);
					var tierRewardLabel = PVPHelper.instance.GetLootItemPackLabel(tierConfig.tier);
					if(!string.IsNullOrEmpty(tierRewardLabel))
					{
						GameObject tierRewardGridItemObj = UIUtil.AddChild(rewardLayout.gameObject, rewardGridItemPrefab, false);
						IconAndLabelBehaviour tierRewardGridItem = tierRewardGridItemObj.GetComponent<IconAndLabelBehaviour>();
						tierRewardGridItem.labelText = tierRewardLabel;
						tierRewardGridItem.iconSprite = SpriteHelper.instance.LoadSprite("gui/icons/resources/LootIcon", false);
					}

					if (resourceRewardList != null)
					{
						IconAndLabelBehaviour resourceRewardGridItem = null;

						foreach (string resource in resourceRewardList.Keys)
						{
							int amount = resourceRewardList[resource];

							// Resources with a zero or negative amount get no cell.
							if (amount > 0)
							{
								GameObject resourceRewardGridItemObj = UIUtil.AddChild(rewardLayout.gameObject, rewardGridItemPrefab, false);
								resourceRewardGridItem = resourceRewardGridItemObj.GetComponent<IconAndLabelBehaviour>();
								resourceRewardGridItem.labelText = StringUtil.AbbreviateNumber(amount, 2, true);
								resourceRewardGridItem.iconSprite = SpriteHelper.instance.GetResourceIconSprite(resource);
							}
						}
					}
				}
			}
		}
	}
}
