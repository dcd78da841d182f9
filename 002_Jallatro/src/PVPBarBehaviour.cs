/*
 * Drives a PVP rank bar whose medal count animates toward a target total and rolls across tiers as
 * it goes. Tier numbers run downward toward the top: lower numbers rank higher, maxTier is the top
 * tier and minTier the bottom. TweenMedals sets a target total, and Update then steps the current
 * total toward it each frame. Whenever the medals fill or empty a tier, Update calls
 * SetCurrentTier and SetCurrentMedals to move to the next tier. Both setters refresh the slider
 * and text and notify listeners. Initialize must run first so that minTier, maxTier and the other
 * helper-derived values are set.
 */
using Jallatro;
using Jallatro.Helpers;
using Jallatro.Data.Models;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PVPBarBehaviour : MonoBehaviour
{
    #region Public Types
    public delegate string TextFormatDelegate(PVPBarBehaviour pvpBar);
    public delegate void PVPBarBehaviourDelegate(PVPBarBehaviour pvpBar);
    #endregion

    #region Public Fields

    [Header("UI References")]
    public Slider slider;
    public Text medalsText;
    public Image tierIcon;
    public Text tierText;
    public Text tierUpText;

    /// <summary>
    /// Raised after every tier change, once the tier text, icon, slider and label already show the
    /// new tier.
    /// </summary>
    public event PVPBarBehaviourDelegate OnTierChangeListeners;
    public event PVPBarBehaviourDelegate OnMedalsChangeListeners;
    /// <summary>
    /// When set, supplies the medals label text in place of FormatDefaultText.
    /// </summary>
    public TextFormatDelegate textFormatter;

    [Header("Animation Values")]
    public float smoothMultiplier = 50.0f;

    public float maxSpeed = Mathf.Infinity;

    #endregion

    #region Properties

    public int minTier { get; private set; }

    public int maxTier { get; private set; }

    public int currentTier { get; private set; }

    public int maxMedals { get; private set; }

    public int currentMedals { get; private set; }

    /// <summary>
    /// Absolute medal count: the helper's total for the current tier plus currentMedals. Only
    /// SetCurrentMedals recomputes it.
    /// </summary>
    public int currentTotalMedals { get; private set; }

    /// <summary>
    /// Target total for the running tween; -1 means no tween is running.
    /// </summary>
    public int tweenTotalMedals { get; private set; }

    /// <summary>
    /// Net tiers moved during the running tween: +1 for each step up, -1 for each step down. Used
    /// for the "+N" tier-up label.
    /// </summary>
    public int tweenTiersGained { get; private set; }

    public float smoothTime { get; private set; }

    #endregion

    #region Private Fields

    private float m_dampVelocity;

    #endregion

    #region MonoBehaviour Implementation

    protected void Update()
    {
        // A negative target marks the bar as idle, so nothing animates until TweenMedals is called
        // with a target of zero or more.
        if (tweenTotalMedals >= 0 && currentTotalMedals != tweenTotalMedals)
        {
            // Unscaled time keeps the bar moving while Time.timeScale is zero.
            float newValue = Mathf.SmoothDamp((float)currentTotalMedals, (float)tweenTotalMedals, ref m_dampVelocity, smoothTime, maxSpeed, Time.unscaledDeltaTime);
            // Rounding away from the current value toward the target makes any nonzero movement a
            // whole medal. For example, current 10 and target 20 with SmoothDamp returning 10.3
            // gives 11, a step of 1.
            int newTotalMedals = tweenTotalMedals > currentTotalMedals ? Mathf.CeilToInt(newValue) : Mathf.FloorToInt(newValue);
            int medalsDiff = newTotalMedals - currentTotalMedals;

            if (medalsDiff != 0)
            {
                bool bTierChanged = false;
                int newMedals = currentMedals + medalsDiff;
                int newMedalsClamped = Mathf.Clamp(newMedals, 0, maxMedals);

                // The step would leave the range 0..maxMedals, so the bar either crosses into the
                // next tier or stops at the edge.
                if (newMedals != newMedalsClamped)
                {
                    if (medalsDiff < 0 && newMedalsClamped == 0)
                    {
                        // Emptying a tier that is above the bottom tier (numerically smaller than
                        // minTier) drops to the next lower tier, shown full.
                        if (currentTier < minTier)
                        {
                            SetCurrentTier(currentTier + 1);
                            SetCurrentMedals(maxMedals);
                            tweenTiersGained--;

                            bTierChanged = true;
                        }
                        else
                        {
                            SetCurrentMedals(0);
                            // At the bottom tier the bar rests at zero and the tween ends.
                            tweenTotalMedals = -1;
                        }
                    }
                    else if (medalsDiff > 0 && newMedalsClamped == maxMedals)
                    {
                        // Filling a tier below the top moves up one tier (numerically lower) and
                        // starts it empty.
                        if (currentTier > maxTier)
                        {
                            SetCurrentTier(currentTier - 1);
                            SetCurrentMedals(0);
                            tweenTiersGained++;

                            bTierChanged = true;
                        }
                        else
                        {
                            SetCurrentMedals(0);
                            tweenTotalMedals = -1;
                        }
                    }
                    else
                    {
                        SetCurrentMedals(newMedalsClamped);
                        tweenTotalMedals = -1;
                    }
                }
                else if (currentTier > maxTier)
                {
                    if (newMedals == maxMedals)
                    {
                        SetCurrentTier(currentTier - 1);
                        SetCurrentMedals(0);
                        tweenTiersGained++;

                        bTierChanged = true;
                    }
                    else
                    {
                        SetCurrentMedals(newMedals);
                    }
                }
                else
                {
                    // At the top tier (currentTier <= maxTier) medals show as zero and the tween
                    // ends.
                    SetCurrentMedals(0);
                    tweenTotalMedals = -1;
                }

                if (tierUpText && bTierChanged)
                {
                    if (tweenTiersGained > 0)
                    {
                        // The label is written and animated only while it is inactive. Later tier
                        // gains in the same tween leave the first text in place.
                        if (!tierUpText.gameObject.activeInHierarchy)
                        {
                            tierUpText.gameObject.SetActive(true);

                            string sLocaleTier = tweenTiersGained == 1 ? " " + LocalizationHelper.Instance.GetText("LevelUp_Level") : " " + LocalizationHelper.Instance.GetText("LevelUp_Levels");
                            tierUpText.text = "+" + tweenTiersGained.ToString() + sLocaleTier;

                            if (!LeanTween.isTweening(tierUpText.gameObject))
                            {
                                RectTransform tierUpTransform = (RectTransform)tierUpText.gameObject.transform;
                                // Moves the label 205 units up from where it sits now over 0.35
                                // seconds, unless LeanTween already has it moving.
                                Vector2 tierUpDestination = new Vector2(tierUpTransform.localPosition.x, tierUpTransform.localPosition.y + 205.0f);
                                LeanTween.moveLocal(tierUpText.gameObject, tierUpDestination, 0.35f);
                            }
                        }
                    }
                    else
                    {
                        // A tier drop, or a net gain of zero, hides the label.
                        tierUpText.gameObject.SetActive(false);
                    }
                }
            }
        }
    }

    #endregion

    #region Public Implementation

    /// <summary>
    /// Ends any running tween. With a null model the tier fields keep their earlier values. minTier
    /// and maxTier are read before the setters because Refresh compares against maxTier, and the
    /// tier is set before the medals because SetCurrentMedals uses currentTier.
    /// </summary>
    public void Initialize(UserMetadataModel model)
    {
        tweenTotalMedals = -1;

        if (slider)
        {
            slider.interactable = false;
            // These 0..1 slider bounds hold only until Refresh sets maxValue to maxMedals.
            slider.minValue = 0;
            slider.maxValue = 1;
            slider.wholeNumbers = true;
        }

        if (model != null)
        {
            minTier = PVPHelper.instance.GetMinimumTier();
            maxTier = PVPHelper.instance.GetMaximumTier();

            SetCurrentTier(model.tier);
            SetCurrentMedals(model.medals);
        }

        if (tierUpText)
        {
            tierUpText.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Does not recompute currentTotalMedals. Callers follow it with SetCurrentMedals, as Update
    /// and Initialize do. Until then Refresh shows the old medal count against the new tier's
    /// maxMedals.
    /// </summary>
    public void SetCurrentTier(int tier)
    {
        currentTier = tier;
        maxMedals = PVPHelper.instance.GetMedalsForTier(currentTier);

        if (tierText)
        {
            tierText.text = PVPHelper.instance.GetTierText(currentTier);
        }

        if (tierIcon)
        {
            tierIcon.sprite = PVPHelper.instance.GetTierIcon(currentTier);
        }

        Refresh();

        if (OnTierChangeListeners != null)
        {
            OnTierChangeListeners(this);
        }
    }

    public void SetCurrentMedals(int medals)
    {
        currentMedals = medals;
        // For example, a helper total of 40 for the current tier plus 7 medals gives 47.
        currentTotalMedals = PVPHelper.instance.GetTotalMedalsForTier(currentTier) + currentMedals;

        Refresh();

        if (OnMedalsChangeListeners != null)
        {
            OnMedalsChangeListeners(this);
        }
    }

    /// <summary>
    /// Setting a target equal to the current total gives a smooth time of zero, and Update has
    /// nothing to do. For example, a distance of 10 medals times the multiplier of 50 gives a
    /// smooth time of 500. Resetting the velocity stops speed from a previous tween carrying over.
    /// </summary>
    public void TweenMedals(int totalMedals)
    {
        tweenTotalMedals = totalMedals;
        tweenTiersGained = 0;

        smoothTime = Mathf.Abs(tweenTotalMedals - currentTotalMedals);

        if (smoothMultiplier > 0)
        {
            smoothTime *= smoothMultiplier;
        }

        m_dampVelocity = 0;
    }

    public virtual string FormatDefaultText()
    {
        string text = string.Empty;

        // At or above the top tier the label shows the localized max text instead of a count, for
        // example "7/10" below the top.
        if (currentTier <= maxTier)
        {
            text = LocalizationHelper.Instance.GetPrefixedText("MaxLevel", "DialogLabel_");
        }
        else
        {
            text = currentMedals + "/" + maxMedals;
        }

        return text;
    }
    #endregion

    #region Private Implementaion

    private void Refresh()
    {
        RefreshSlider();
        RefreshText();
    }

    private void RefreshSlider()
    {
        if (slider)
        {
            slider.maxValue = maxMedals;
            // At the top tier the slider shows zero. Otherwise it shows the medal count clamped to
            // the tier's range.
            slider.value = (currentTier > maxTier) ? Mathf.Clamp(currentMedals, 0, maxMedals) : 0;
        }
    }

    private void RefreshText()
    {
        if (medalsText)
        {
            string text = (textFormatter != null) ? textFormatter(this) : FormatDefaultText();
            medalsText.text = text;
        }
    }
    #endregion
}
