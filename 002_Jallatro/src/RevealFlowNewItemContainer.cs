/*
 * Reveals a newly looted item. The item is marked seen, its localized name and rarity text are
 * filled in, and either the unit or the equipment preview panel is populated along with its stats.
 * A coroutine then plays a timed sequence of pooled particle effects and animations. At the end it
 * shows the info and stats panels and sets m_revealDone. Update then waits for a mouse release to
 * return the pooled effects and invoke the completion callback once.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using Jallatro;
using Jallatro.Constants;
using Jallatro.Data.Models;
using Jallatro.Helpers;
using Jallatro.Utils;

public class RevealFlowNewItemContainer : MonoBehaviour
{
    private const float SWAP_IN_WAIT_TIME = 0.75f;

    private const float EMOTE_WAIT_TIME = 1.0f;

    private const float EQUIPMENT_TWEEN_TIME = 0.5f;

    private const float EQUIPMENT_WAIT_TIME = 1.0f;

    public Text nameText;

    public Text rarityText;

    public UnitItemPreviewPanel unitPreviewPanel;

    public EquipmentItemPreviewPanel equipmentPreviewPanel;

    public ItemStatsPanel statsPanel;

    public GameObject infoPanel;

    public GameObject tapToContinueContainer;

    public GameObject characterLandEffect;

    public GameObject characterLandPosition;

    public GameObject characterSpinEffect;

    public GameObject characterSpinPosition;

    GameObject m_characterLandPfx;

    GameObject m_characterSpinPfx;

    UnityAction m_onCompleteCallback;

    /// <summary>
    /// Set only at the end of a reveal coroutine. Until then, taps are ignored.
    /// </summary>
    bool m_revealDone;

    void Start()
    {
        MonoBehaviourSingleton<ObjectPoolManager>.instance.PreWarm(characterLandEffect, 1);
        MonoBehaviourSingleton<ObjectPoolManager>.instance.PreWarm(characterSpinEffect, 1);
    }

    void Update()
    {
        // Fires on the release of the primary mouse button. It requires a finished reveal and a
        // callback that has not yet been used.
        if (Input.GetMouseButtonUp(0) && m_revealDone && m_onCompleteCallback != null)
        {
            if (m_characterLandPfx != null)
            {
                MonoBehaviourSingleton<ObjectPoolManager>.instance.Release(m_characterLandPfx);
            }

            if (m_characterSpinPfx != null)
            {
                MonoBehaviourSingleton<ObjectPoolManager>.instance.Release(m_characterSpinPfx);
            }

            tapToContinueContainer.SetActive(false);
            m_onCompleteCallback();
            m_onCompleteCallback = null;

            // Clearing both the callback and the flag stops later taps from repeating the
            // completion.
            m_revealDone = false;
        }
    }

    public void RevealNewItem(ItemLootModel model, UnityAction callback)
    {
        m_onCompleteCallback = callback;
        // Any earlier callback is replaced, and taps are blocked until the new reveal finishes.
        m_revealDone = false;

        infoPanel.SetActive(false);
        statsPanel.gameObject.SetActive(false);

        ItemModel item = model.item;

        ItemHelper.instance.SetItemSeen(item);

        nameText.text = LocalizationHelper.Instance.GetItemName(item.name);

        ItemRarity rarity = ItemUtil.GetItemRarity(item.name);
        Color color = ItemUtil.GetColorForRarity(rarity);

        // The rarity name selects a localization key, and the text is tinted with that rarity's
        // color.
        rarityText.text = LocalizationHelper.Instance.GetText("ItemRarity_" + rarity.ToString()) + "!";
        rarityText.color = color;

        // If the item is neither a unit nor equipment, no reveal coroutine starts. m_revealDone
        // then stays false, so taps never invoke the callback, although the appear sound still
        // plays.
        ExperientialItemModel experientialItem = item as ExperientialItemModel;

        if (experientialItem is UnitItemModel)
        {
            equipmentPreviewPanel.Clear();

            unitPreviewPanel.Populate(experientialItem as UnitItemModel, false, "SwapIn");

            // Stats are built from the preview object that Populate created, so Populate must run
            // first. The panel stays hidden until the reveal ends.
            statsPanel.Populate(ItemUtil.GetItemStats(unitPreviewPanel.previewObject, false), false);

            statsPanel.ShowMaxStats(unitPreviewPanel.previewObject);

            statsPanel.gameObject.SetActive(false);

            StartCoroutine(RevealNewUnit());
        }
        else if (experientialItem is EquipmentItemModel)
        {
            unitPreviewPanel.Clear();

            equipmentPreviewPanel.Populate(experientialItem as EquipmentItemModel, false);

            statsPanel.Populate(ItemUtil.GetItemStats(equipmentPreviewPanel.previewObject, false), false);

            statsPanel.ShowMaxStats(equipmentPreviewPanel.previewObject);

            statsPanel.gameObject.SetActive(false);

            StartCoroutine(RevealNewEquipment());
        }

        MonoBehaviourSingleton<UltraSoundManager>.instance.PlayClip(AudioClipName.GachaRevealAppear);
    }

    /// <summary>
    /// The unit sequence runs about 1.75 seconds after the frame ends: the land effect, a 0.75 s
    /// swap-in, a 1.0 s emote, then the spin effect and panels.
    /// </summary>
    IEnumerator RevealNewUnit()
    {
        yield return new WaitForEndOfFrame();

        PlayLandEffect();

        yield return new WaitForSeconds(SWAP_IN_WAIT_TIME);

        unitPreviewPanel.PlayAnimation("Emote");

        yield return new WaitForSeconds(EMOTE_WAIT_TIME);

        PlaySpinEffect();
        infoPanel.SetActive(true);
        statsPanel.gameObject.SetActive(true);
        m_revealDone = true;
        tapToContinueContainer.SetActive(true);
    }

    IEnumerator RevealNewEquipment()
    {
        // The panel is shrunk to zero before the frame is drawn, then scales up to full size over
        // 0.5 s.
        equipmentPreviewPanel.transform.localScale = Vector3.zero;

        yield return new WaitForEndOfFrame();

        LeanTween.scale(equipmentPreviewPanel.gameObject, Vector3.one, EQUIPMENT_TWEEN_TIME).setEase(LeanTweenType.easeOutExpo);

        yield return new WaitForSeconds(EQUIPMENT_TWEEN_TIME);

        PlaySpinEffect();
        infoPanel.SetActive(true);
        statsPanel.gameObject.SetActive(true);
        m_revealDone = true;
        tapToContinueContainer.SetActive(true);
    }

    void PlayLandEffect()
    {
        m_characterLandPfx = MonoBehaviourSingleton<ObjectPoolManager>.instance.Get(characterLandEffect, Vector3.zero, Quaternion.identity);
        // Assigning the parent keeps the world position, so the local position is reset to place
        // the effect on the anchor.
        m_characterLandPfx.transform.parent = characterLandPosition.transform;
        m_characterLandPfx.transform.localPosition = Vector3.zero;
    }

    void PlaySpinEffect()
    {
        m_characterSpinPfx = MonoBehaviourSingleton<ObjectPoolManager>.instance.Get(characterSpinEffect, Vector3.zero, Quaternion.identity);
        // As with the land effect, the pooled object is parented to its anchor and then moved onto
        // it.
        m_characterSpinPfx.transform.parent = characterSpinPosition.transform;
        m_characterSpinPfx.transform.localPosition = Vector3.zero;
    }
}
