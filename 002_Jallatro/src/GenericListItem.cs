/*
 * Drives one menu row: it loads the icon and sets localized title and description text keyed by
 * the row type. It can also add a shimmer highlight or an alternative background, and it shows up
 * to three coloured notification dots. Populate stores the dot callbacks so OnUnstack can evaluate
 * them again later. LockIfBelowLevel can be called after Populate to show a level lock and disable
 * the row's button.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class GenericListItem : MonoBehaviour
{
    public Image iconImage;
    public Text titleText;
    public Text descriptionText;
    public GameObject lockContainer;
    public Sprite alternativeBackground;
    public Image backgroundImage;
    [HideInInspector] public GameObject redDot;

    private Func<bool> m_checkForRedDotCallback;
    private Func<bool> m_checkForGreenDotCallback;
    private Func<bool> m_checkForYellowDotCallback;

    /// <summary>
    /// Rows start unlocked; only LockIfBelowLevel turns the lock container on.
    /// </summary>
    public void Awake()
    {
        if (lockContainer)
        {
            lockContainer.gameObject.SetActive(false);
        }
    }

    public void Populate(string listItemType, string iconPath, bool highlight = false, Func<bool> checkForRedDotCallback = null, Func<bool> checkForGreenDotCallback = null, Func<bool> checkForYellowDotCallback = null, bool useAlternativeBackground = false)
    {
        if (iconImage)
        {
            iconImage.sprite = Jallatro.Helpers.SpriteHelper.instance.LoadSprite(iconPath);
        }
        if (titleText)
        {
            // A font size of 0 falls back to 20.
            if (titleText.fontSize == 0)
            {
                titleText.fontSize = 20;
            }
            titleText.text = Jallatro.Helpers.LocalizationHelper.Instance.GetPrefixedText(listItemType, "DialogListTitle_");
        }
        if (descriptionText)
        {
            // Only an active description is filled; an inactive one keeps whatever text the prefab
            // holds.
            if (descriptionText.gameObject.activeInHierarchy)
            {
                descriptionText.text = Jallatro.Helpers.LocalizationHelper.Instance.GetPrefixedText(listItemType, "DialogListDesc_");
            }
        }
        if (highlight)
        {
            // Reuses an existing ButtonShimmer or adds one, then sets its timings and scales its
            // container to 3x.
            var shimmer = Jallatro.Utils.GameObjectUtil.GetOrCreateComponent<ButtonShimmer>(gameObject);
            if (shimmer)
            {
                shimmer.shimmerLength = 2f;
                shimmer.shimmerInterval = 4f;
                shimmer.shimmerTweenTime = 0.7f;
                if (shimmer.shimmerContainer)
                {
                    shimmer.shimmerContainer.localScale = new Vector2(3f, 3f);
                }
            }
        }
        // The alternative sprite is applied only when it is asked for and a background image is
        // assigned. Otherwise the prefab background stays.
        if (useAlternativeBackground && backgroundImage != null )
        {
            backgroundImage.sprite = alternativeBackground;
        }

        m_checkForRedDotCallback = checkForRedDotCallback;
        m_checkForGreenDotCallback = checkForGreenDotCallback;
        m_checkForYellowDotCallback = checkForYellowDotCallback;
        CheckForDots();
    }

    /// <summary>
    /// Locks only when the player's level is strictly below the requirement: with 5 required, level
    /// 5 stays open and level 4 is locked. Nothing here undoes the lock, so a locked row stays
    /// locked.
    /// </summary>
    public void LockIfBelowLevel(int requiredPlayerLevel)
    {
        var playerLevel = Jallatro.Helpers.UserHelper.instance.GetLevel();
        if (playerLevel >= requiredPlayerLevel)
        {
            return;
        }
        
        if (lockContainer)
        {
            lockContainer.gameObject.SetActive(true);
            var text = lockContainer.GetComponentInChildren<Text>();
            if (text)
            {
                string message = Jallatro.Helpers.LocalizationHelper.Instance.GetText("GenericListItem_LockedByLevel", new System.Collections.Generic.Dictionary<string, string> { { "level", requiredPlayerLevel+string.Empty } });
                text.text = message;
            }
        }
        // GetComponentInChildren also checks this object itself, so the row's own Button is
        // disabled if it has one.
        Button button = gameObject.GetComponentInChildren<Button>();
        if (button != null)
            button.interactable = false;
    }

    /// <summary>
    /// Callbacks run in red, green, yellow order against the same row object. A null callback
    /// leaves its dot untouched, and red uses SetNotificationDotVisibility without a colour
    /// argument.
    /// </summary>
    private void CheckForDots()
    {
        if (m_checkForRedDotCallback != null)
        {
            var showDot = m_checkForRedDotCallback();
            Jallatro.Utils.UIUtil.SetNotificationDotVisibility(gameObject, showDot);
        }
        if (m_checkForGreenDotCallback != null)
        {
            var showDot = m_checkForGreenDotCallback();
            Jallatro.Utils.UIUtil.SetNotificationDotVisibility(gameObject, showDot, Color.green, true);
        }
        if (m_checkForYellowDotCallback != null)
        {
            var showDot = m_checkForYellowDotCallback();
            Jallatro.Utils.UIUtil.SetNotificationDotVisibility(gameObject, showDot, Color.yellow, true);
        }
    }

    /// <summary>
    /// refreshDialog is ignored; the dots are always re-evaluated.
    /// </summary>
    public void OnUnstack(bool refreshDialog = false)
    {
        CheckForDots();
    }
}
