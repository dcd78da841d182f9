/*
 * Shows a resource icon and amount in an icon-and-label cell and turns on only the background
 * child named after the resource's dust rarity. It can also show the acquired amount against the
 * required amount in red or green. isMaxed mirrors whether the max label is visible.
 */
using UnityEngine;
using UnityEngine.UI;
using Jallatro.Helpers;
using Jallatro.Utils;

public class MaterialGridItem : IconAndLabelBehaviour
{
	public Text maxText;
	public RectTransform backgroundContainer;

	public bool isMaxed
	{
		get
		{
			// Reads as false when no max label is assigned, and setting it then does nothing.
			return maxText ? maxText.gameObject.activeSelf : false;
		}
		set
		{
			if(maxText)
			{
				maxText.gameObject.SetActive(value);
			}
		}
	}

	public void Populate(string resource, int amount, int acquiredAmount)
	{
		Populate(resource, amount);
		
		// Replaces the abbreviated label set by the two-argument call. For example, 3 acquired of
		// 10 shows 3 in red as 3/10, while 10 or more of 10 shows the acquired count in green.
		if(acquiredAmount < amount)
		{
			labelText = "<color='red'>" + acquiredAmount.ToString() + "</color>/" + amount.ToString();
		}
		else
		{
			labelText = "<color='#00FF00FF'>" + acquiredAmount.ToString() + "</color>/" + amount.ToString();
		}
	}

	public void Populate(string resource, int amount)
	{
		string resourceRewardType = resource;

		this.iconSprite = SpriteHelper.instance.GetLargeResourceIconSprite(resourceRewardType);
		this.labelText = StringUtil.AbbreviateNumber(amount, 2, true);

		if(backgroundContainer != null)
		{
			ItemRarity rarity = ItemPromotionManager.GetDustRarity(resource);
			
			for(var i = 0; i < backgroundContainer.transform.childCount; i++)
			{
				var child = backgroundContainer.transform.GetChild(i).gameObject;
				child.SetActive(child.name == rarity.ToString());
			}
		}
	}
}
