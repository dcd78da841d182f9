/*
 * Grid cell that shows a card sprite for a rarity and a count label.
 */
using UnityEngine;
using UnityEngine.UI;
using Jallatro.Helpers;
using Jallatro.Constants;
using Jallatro.Data.Models;
using Jallatro.Data.Config;
using SimpleJSON;

public class ShopConfirmPullGridItem : MonoBehaviour
{
	public Image cardIcon;
	public Text countLabel;
    public Text starsLabel;
    public Sprite commonCard;
	public Sprite uncommonCard;
	public Sprite epicCard;
	public Sprite rareCard;
	public Sprite legendaryCard;
	public Sprite mythicCard;

    public GameObject starPrefab;

    public void Populate(ItemRarity rarity, int count)
	{
		if (countLabel)
		{
			// A count of 3 shows as "x 3".
			countLabel.text = "x " + count;
		}
		
		if (cardIcon)
		{
			// A rarity with no case here leaves the previous sprite in place.
			switch (rarity)
			{
			case ItemRarity.Common:
				cardIcon.sprite = commonCard;
				break;
			case ItemRarity.Uncommon:
				cardIcon.sprite = uncommonCard;
				break;
			case ItemRarity.Epic:
				cardIcon.sprite = epicCard;
				break;
			case ItemRarity.Rare:
				cardIcon.sprite = rareCard;
				break;
			case ItemRarity.Legendary:
				cardIcon.sprite = legendaryCard;
				break;
			case ItemRarity.Mythic:
				cardIcon.sprite = mythicCard;
				break;
			}
		}
	}
}
