/*
 * Card-reveal presentation for an equipment item. HideElements hides the card face and
 * ShowElements shows a rarity-specific card back, spawning a reveal effect for unique, non-clone
 * items. Reveal and RevealUnique start the card facing away at 180 degrees and turn it twice by 90
 * degrees. The standard path swaps to the face midway, while the unique path first bounces the
 * card and clears the effect. The expected order is HideElements, ShowElements, then one of the
 * Reveal coroutines.
 */
using Jallatro.Constants;
using Jallatro.Helpers;
using Jallatro.Data.Models;
using Jallatro.Utils;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class EquipmentSummaryGridItem : ExperientialItemGridItem {
    // Member variables
	private const float FADE_OUT_TIME = 0.3f;
	private const float FADE_IN_TIME = 0.2f;
	private const float UNIQUE_EFFECT_PLAY_TIME = 0.5f;
	private const float UNIQUE_BOUNCE_IN_TIME = 0.2f;
	private const float UNIQUE_BOUNCE_OUT_TIME = 0.1f;
	private const float FLIP_START_TIME = 0.2f;
	private const float FLIP_FINISH_TIME = 0.2f;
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
   	public GameObject commonReveal;
   	public GameObject uncommonReveal;
   	public GameObject epicReveal;
	public GameObject rareReveal;
	public GameObject legendaryReveal;
	
	// Inspector Accessible
	public ItemRarity rarity;
	/// <summary>
	/// Only items that are unique and not clones get the reveal effect.
	/// </summary>
	public bool isUnique;
	public bool isClone;

    // Unity Lifecycle

	/// <summary>
	/// Called for initialization
	/// </summary>
    void Start()
    {
		// Prepare icons
		((Graphic)hiddenIcon.GetComponent<Image>()).CrossFadeAlpha(0, 0, false);
    }
    
	/// <summary>
	/// Called when the prefab is instantiated
	/// </summary>
    void OnEnable() {
        // Resets scale on each enable, since the unique bounce leaves the card at 1.1.
        transform.localScale = Vector3.one;
		// reset our animations
		if (hiddenIcon.activeInHierarchy) {
			// A hidden icon still showing on re-enable fades out over 0.3 s and is then
			// deactivated.
			StartCoroutine(CrossFadeAndHide());
		}
    }

    // Public Methods
	
    public override void Populate(ExperientialItemModel model)  {
        base.Populate(model);
    }

	private IEnumerator CrossFadeAndHide() {
		// Fade Out Icon
		((Graphic)hiddenIcon.GetComponent<Image>()).CrossFadeAlpha(0, FADE_OUT_TIME, false);
		yield return new WaitForSeconds(FADE_OUT_TIME);
		hiddenIcon.SetActive(false);
	}
    
	public void HideElements() {
		iconLarge.gameObject.SetActive(false);
		rankStars.gameObject.SetActive(false);

		background.SetActive(false);
		hiddenBackground.SetActive(false);
	}
	
	public void ShowElements() {
		hiddenBackground.SetActive(true);
		// Get our card art
		Image hiddenBGImage = hiddenBackground.GetComponent<Image>();
		GameObject effect = null;
		// Each of the five rarities pairs one card sprite with one reveal effect prefab.
		switch (rarity) {
			case ItemRarity.Common:
				hiddenBGImage.sprite = commonCard;
				effect = commonReveal;
				break;
			case ItemRarity.Uncommon:
				hiddenBGImage.sprite = uncommonCard;
				effect = uncommonReveal;
				break;
			case ItemRarity.Epic:
				hiddenBGImage.sprite = epicCard;
				effect = epicReveal;
				break;
			case ItemRarity.Rare:
				hiddenBGImage.sprite = rareCard;
				effect = rareReveal;
				break;
			case ItemRarity.Legendary:
				hiddenBGImage.sprite = legendaryCard;
				effect = legendaryReveal;
				break;
		}
		
		// Set up our elements
		hiddenIcon.SetActive(true);
		
		
		if (isUnique && !isClone) {
			// Each call adds a new effect under hiddenEffect, and UniqueEffect later destroys all
			// of them.
			GameObject iconEffect = (GameObject)Instantiate(effect, Vector3.zero,Quaternion.identity) as GameObject;
			iconEffect.transform.parent = hiddenEffect.transform;
			iconEffect.transform.localPosition = new Vector3(0, 0, -100);
			hiddenEffect.SetActive(true);
		}
		
	}
	
	public IEnumerator Reveal() {
		// Reset our rotation
		transform.localRotation = Quaternion.Euler(new Vector3(0, 180, 0));
		
		yield return StartCoroutine(StandardEffect());
	}

	public IEnumerator RevealUnique() {
		// Reset our rotation
		transform.localRotation = Quaternion.Euler(new Vector3(0, 180, 0));

		yield return StartCoroutine(UniqueEffect());
	}

	private IEnumerator StandardEffect() {
		MonoBehaviourSingleton<UltraSoundManager>.instance.PlayClip(AudioClipName.GachaRevealCardFlipRegular);
		yield return StartCoroutine(FlipStart());
		// The face is swapped in between the two turns, while the card is edge-on at 90 degrees.
		RevealComplete();
		yield return StartCoroutine(FlipFinish());
	}

	private IEnumerator UniqueEffect() {
		// Removes the effect instances spawned by ShowElements.
		GameObjectUtil.DestroyChildren(hiddenEffect);
		
		// Bounces to 1.1, then 0.85, then back to 1.1 before the flip, and OnEnable restores scale
		// 1.
		LeanTween.scale(gameObject, new Vector3(1.1f, 1.1f, 1f), UNIQUE_BOUNCE_OUT_TIME);
		yield return new WaitForSeconds(UNIQUE_BOUNCE_OUT_TIME);
		uniqueEffect.SetActive(true);
		LeanTween.scale(gameObject, new Vector3(0.85f, 0.85f, 1f), 0.2f);
		yield return new WaitForSeconds(0.2f);
		LeanTween.scale(gameObject, new Vector3(1.1f, 1.1f, 1f), 0.2f);
		yield return new WaitForSeconds(0.2f);
		MonoBehaviourSingleton<UltraSoundManager>.instance.PlayClip(AudioClipName.GachaRevealCardFlipUnique);
		// The flips are not awaited, and the 0.2 s wait matches FLIP_START_TIME before the second
		// turn starts. This path never calls RevealComplete, so the face elements stay hidden.
		StartCoroutine(FlipStart());
		yield return new WaitForSeconds(0.2f);
		StartCoroutine(FlipFinish());
		
		// Show our icon again
		hiddenIcon.SetActive(true);
		((Graphic)hiddenIcon.GetComponent<Image>()).CrossFadeAlpha(1, 0.2f, false);
		yield return new WaitForSeconds(0.2f);
	}
	
	private IEnumerator FlipStart() {
		// Rotates 90 degrees about the up axis over FLIP_START_TIME, and the wait lets callers
		// yield until the turn ends.
		LeanTween.rotateAround(gameObject, Vector3.up, 90, FLIP_START_TIME);
		yield return new WaitForSeconds(FLIP_START_TIME);
	}

	private IEnumerator FlipFinish() {
		LeanTween.rotateAround(gameObject, Vector3.up, 90, FLIP_FINISH_TIME);
		yield return new WaitForSeconds(FLIP_FINISH_TIME);
	}

	/// <summary>
	/// Also called midway through the standard flip to show the face and hide the effect holder.
	/// </summary>
	public void RevealComplete() {
		iconLarge.gameObject.SetActive(true);
		rankStars.gameObject.SetActive(true);

		background.SetActive(true);
		hiddenEffect.SetActive(false);
	}
}
