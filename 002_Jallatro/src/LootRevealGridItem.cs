/*
 * Drives one card in a loot reveal. Populate reads the loot into a rarity, an icon and texts, and
 * HideElements and ShowElements put up the face-down card back for that rarity. The reveal
 * coroutines then flip the card, calling RevealComplete to show its contents. Item loot uses the
 * experiential item panel and a count, while resource and XP loot use the icon and the amount
 * text. Unique, non-clone cards also get a rarity reveal effect and a bounce before they flip, and
 * their contents appear only when RevealUniqueFinish is called.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Jallatro;
using Jallatro.Constants;
using Jallatro.Data.Models;
using Jallatro.Helpers;
using Jallatro.Utils;

public class LootRevealGridItem : MonoBehaviour
{
	/// <summary>
	/// Durations in seconds. FADE_OUT_TIME is also how long CrossFadeAndHide waits before it
	/// deactivates the hidden icon.
	/// </summary>
	const float FADE_OUT_TIME = 0.3f;
	const float FADE_IN_TIME = 0.2f;
	const float UNIQUE_EFFECT_PLAY_TIME = 0.5f;
	const float UNIQUE_BOUNCE_IN_TIME = 0.2f;
	const float UNIQUE_BOUNCE_OUT_TIME = 0.1f;
	const float FLIP_START_TIME = 0.2f;
	const float FLIP_FINISH_TIME = 0.2f;

	public ExperientialItemGridItem experientialItemPanel;
	public Image icon;
	public Text amountText;
	public Text countText;
	public GameObject background;
	public GameObject hiddenBackground;
	public GameObject hiddenIcon;
	public GameObject hiddenEffect;
	public GameObject uniqueEffect;
	public Sprite commonCard;
	public Sprite uncommonCard;
	public Sprite epicCard;
	public Sprite rareCard;
	public Sprite legendaryCard;
	public Sprite mythicCard;
	public GameObject commonReveal;
	public GameObject uncommonReveal;
	public GameObject epicReveal;
	public GameObject rareReveal;
	public GameObject legendaryReveal;
	public GameObject mythicReveal;
    /// <summary>
    /// Chooses the card back and the reveal effect in ShowElements, and the background child in
    /// RevealComplete.
    /// </summary>
    public ItemRarity rarity;
	/// <summary>
	/// Set by Populate when the item loot's wasNew flag is set. Together with isClone, it decides
	/// whether ShowElements spawns the reveal effect.
	/// </summary>
	public bool isUnique;
	public bool isClone;
    public GameObject school;

	private LootModel m_loot;

	private void Start()
	{
		// A zero-duration cross fade makes the hidden icon transparent at once, so UniqueEffect
		// can fade it in later.
		hiddenIcon.GetComponent<Image>().CrossFadeAlpha(0, 0, false);
		if(school) { school.gameObject.SetActive(false); }
	}

	private void OnEnable()
	{
		// The scale is reset because UniqueEffect leaves the card scaled to 1.1.
		this.transform.localScale = Vector3.one;
		// If the hidden icon is still showing when the card is enabled again, it is faded out and
		// then deactivated.
		if(hiddenIcon && hiddenIcon.activeInHierarchy)
		{
			StartCoroutine(CrossFadeAndHide());
		}
	}

	public void Populate(LootModel loot)
	{
		m_loot = loot;

		if(m_loot != null)
		{
			ItemLootModel itemLoot = m_loot as ItemLootModel;
			if(itemLoot != null)
			{
				if(itemLoot.item != null)
				{
					if(experientialItemPanel)
					{
						experientialItemPanel.Populate(itemLoot.item as ExperientialItemModel);
					}

					// Rarity comes from the item's name through ItemUtil. When item is null, the
					// previous rarity stays.
					rarity = ItemUtil.GetItemRarity(itemLoot.item.name);
				}

				if(itemLoot.wasNew)
				{
					isUnique = true;
				}

				if(countText)
				{
					countText.text = "x" + itemLoot.count;
				}

				if(amountText)
				{
					amountText.gameObject.SetActive(false);
				}
			}
			else
			{
				//JALLATRO-6506: dust card images require stars as well, so default to Common
				rarity = ItemRarity.Default;

				// Resource loot switches from Default to the dust rarity only for dust resources,
				// so other resources show the common card back.
				ResourceLootModel resourceLoot = m_loot as ResourceLootModel;
				if(resourceLoot != null)
				{
					if(ItemPromotionManager.IsDustResource(resourceLoot.resourceType))
					{
						rarity = ItemPromotionManager.GetDustRarity(resourceLoot.resourceType);
					}

					if(icon)
					{
						icon.sprite = SpriteHelper.instance.GetResourceIconSprite(resourceLoot.resourceType);
					}

					if(amountText)
					{
						amountText.text = StringUtil.AbbreviateNumber(resourceLoot.amount, 2, true);
						amountText.gameObject.SetActive(true);
					}
				}
				else
				{
					UserXPLootModel xpLoot = m_loot as UserXPLootModel;
					if(xpLoot != null)
					{
						if(icon)
						{
							icon.sprite = SpriteHelper.instance.GetXPIcon();
						}

						if(amountText)
						{
							// XP shows the amount after the active UserXP bonus is applied, cast
							// to int so any fraction is dropped, and grouped with commas.
							amountText.text = StringUtil.AddCommasAtThousands(
								(int) BonusHelper.instance.ApplyActiveBonus("UserXP", xpLoot.amount)
							);
							amountText.gameObject.SetActive(true);
						}
					}
				}

				// Counts apply only to item loot, so resource and XP cards hide the count text.
				if(countText)
				{
					countText.gameObject.SetActive(false);
				}
			}
		}
	}

	private IEnumerator CrossFadeAndHide()
	{
		if(hiddenIcon)
		{
			hiddenIcon.GetComponent<Image>().CrossFadeAlpha(0, FADE_OUT_TIME, false);
			// The icon is deactivated only after the fade has had its full time.
			yield return new WaitForSeconds(FADE_OUT_TIME);
			hiddenIcon.SetActive(false);
		}
	}

	/// <summary>
	/// Hides every content element and both backgrounds so the card starts blank. ShowElements then
	/// brings up the card back, and RevealComplete brings up the contents.
	/// </summary>
	public void HideElements()
	{
		if(experientialItemPanel)
		{
			experientialItemPanel.iconLarge.gameObject.SetActive(false);
			experientialItemPanel.rankStars.gameObject.SetActive(false);
            experientialItemPanel.school.gameObject.SetActive(false);
		}

		if(icon)
		{
			icon.gameObject.SetActive(false);
		}

		if(amountText)
		{
			amountText.gameObject.SetActive(false);
		}

		if(countText)
		{
			countText.gameObject.SetActive(false);
		}

		if(background)
		{
			background.SetActive(false);
		}

		if(hiddenBackground)
		{
			hiddenBackground.SetActive(false);
		}
	}

	public void ShowElements()
	{
		GameObject hiddenEffectPrefab = null;

		if(hiddenBackground)
		{
			hiddenBackground.SetActive(true);

			Image hiddenImage = hiddenBackground.GetComponent<Image>();
			if(hiddenImage)
			{
				// Default and Common share the common back and effect. A rarity without a case
				// leaves the back sprite unchanged and no effect prefab, so no reveal effect is
				// spawned.
				switch(rarity)
				{
					case ItemRarity.Default:
						hiddenImage.sprite = commonCard;
						hiddenEffectPrefab = commonReveal;
						break;
					case ItemRarity.Common:
						hiddenImage.sprite = commonCard;
						hiddenEffectPrefab = commonReveal;
						break;
					case ItemRarity.Uncommon:
						hiddenImage.sprite = uncommonCard;
						hiddenEffectPrefab = uncommonReveal;
						break;
					case ItemRarity.Epic:
						hiddenImage.sprite = epicCard;
						hiddenEffectPrefab = epicReveal;
						break;
					case ItemRarity.Rare:
						hiddenImage.sprite = rareCard;
						hiddenEffectPrefab = rareReveal;
						break;
					case ItemRarity.Legendary:
						hiddenImage.sprite = legendaryCard;
						hiddenEffectPrefab = legendaryReveal;
						break;
					case ItemRarity.Mythic:
						hiddenImage.sprite = mythicCard;
						hiddenEffectPrefab = mythicReveal;
						break;
				}
			}
		}

		if(hiddenIcon)
		{
			hiddenIcon.SetActive(true);
		}

		if(isUnique && !isClone && hiddenEffectPrefab != null)
		{
			// The effect is parented under hiddenEffect and placed at local z -100.
			GameObject effect = Instantiate(hiddenEffectPrefab, Vector3.zero, Quaternion.identity) as GameObject;
			effect.transform.parent = hiddenEffect.transform;
			effect.transform.localPosition = new Vector3(0, 0, -100.0f);

			if(hiddenEffect)
			{
				hiddenEffect.SetActive(true);
			}
		}
	}

	public IEnumerator Reveal()
	{
		// The card starts turned 180 degrees around Y. FlipStart adds 90 to reach edge-on at 270,
		// RevealComplete swaps in the contents there, and FlipFinish adds 90 more to face front at
		// 360.
		transform.localRotation = Quaternion.Euler(new Vector3(0, 180, 0));
		yield return StartCoroutine(StandardEffect());
	}

	public IEnumerator RevealUniqueStart()
	{
		// Unlike Reveal, this path flips all the way without revealing anything. The caller must
		// call RevealUniqueFinish afterwards to show the contents.
		transform.localRotation = Quaternion.Euler(new Vector3(0, 180, 0));
		yield return StartCoroutine(UniqueEffect());
	}

	public void RevealUniqueFinish()
	{
		RevealComplete();
	}

	private IEnumerator StandardEffect()
	{
		MonoBehaviourSingleton<UltraSoundManager>.instance.PlayClip(AudioClipName.GachaRevealCardFlipRegular, false);
		yield return StartCoroutine(FlipStart());
		RevealComplete();
		yield return StartCoroutine(FlipFinish());
	}

	private IEnumerator UniqueEffect()
	{
		// Removes the reveal effect spawned by ShowElements before the bounce starts.
		GameObjectUtil.DestroyChildren(hiddenEffect);

		// The bounce grows the card to 1.1 in 0.1 s, enables uniqueEffect, shrinks it to 0.85 in
		// 0.2 s and grows it back to 1.1 in 0.2 s. So 0.5 s pass before the flip sound.
		LeanTween.scale(gameObject, new Vector3(1.1f, 1.1f, 1), UNIQUE_BOUNCE_OUT_TIME);
		yield return new WaitForSeconds(UNIQUE_BOUNCE_OUT_TIME);
		
		uniqueEffect.SetActive(true);
		
		LeanTween.scale(gameObject, new Vector3(0.85f, 0.85f, 1), 0.2f);
		yield return new WaitForSeconds(0.2f);
		
		LeanTween.scale(gameObject, new Vector3(1.1f, 1.1f, 1), 0.2f);
		yield return new WaitForSeconds(0.2f);

		MonoBehaviourSingleton<UltraSoundManager>.instance.PlayClip(AudioClipName.GachaRevealCardFlipUnique, false);

		// The hidden icon, made transparent in Start, fades in over 0.2 s just before the flip.
		if (hiddenIcon)
		{
			hiddenIcon.SetActive(true);
			hiddenIcon.GetComponent<Image>().CrossFadeAlpha(1, FADE_IN_TIME, false);
		}

		yield return StartCoroutine(FlipStart());
		yield return StartCoroutine(FlipFinish());
	}

	private IEnumerator FlipStart()
	{
		// rotateAround is relative, so each half of the flip adds 90 degrees to the current Y
		// rotation. The wait matches the tween, so the next step starts only after it ends.
		LeanTween.rotateAround(gameObject, Vector3.up, 90, FLIP_START_TIME);
		yield return new WaitForSeconds(FLIP_START_TIME);
	}

	private IEnumerator FlipFinish()
	{
		LeanTween.rotateAround(gameObject, Vector3.up, 90, FLIP_FINISH_TIME);
		yield return new WaitForSeconds(FLIP_FINISH_TIME);
	}

	/// <summary>
	/// Shows the revealed contents. Item loot shows the panel's large icon, rank stars and school,
	/// and the count only when it is above 1. Other loot shows the icon, the amount and only the
	/// panel background child named after the rarity, so Rare enables the child named Rare. The
	/// front background is then shown and the reveal effect hidden.
	/// </summary>
	public void RevealComplete()
	{
		ItemLootModel itemLoot = m_loot as ItemLootModel;
		if(itemLoot != null)
		{
			if(experientialItemPanel)
			{
				experientialItemPanel.iconLarge.gameObject.SetActive(true);
				experientialItemPanel.rankStars.gameObject.SetActive(true);
                experientialItemPanel.school.gameObject.SetActive(true);
			}

			if(countText && itemLoot.count > 1)
			{
				countText.gameObject.SetActive(true);
			}
		}
		else
		{
			if(experientialItemPanel)
			{
				for(int i = 0; i < experientialItemPanel.backgroundContainer.transform.childCount; i++)
				{
					var child = experientialItemPanel.backgroundContainer.transform.GetChild(i).gameObject;
					child.SetActive(child.name == rarity.ToString());
				}
			}

			if(icon)
			{
				icon.gameObject.SetActive(true);
			}

			if(amountText)
			{
				amountText.gameObject.SetActive(true);
			}
		}

		if(background)
		{
			background.SetActive(true);
		}

		if(hiddenEffect)
		{
			hiddenEffect.SetActive(false);
		}
	}
}
