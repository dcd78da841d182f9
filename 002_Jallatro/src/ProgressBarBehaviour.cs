/*
 * Animates a UI bar from its current value toward a target value. The value is shown in a slider
 * and a label, and the icon and fill sprites are exposed. Setting tweenValue starts an animation
 * that Update runs with SmoothDamp until the value reaches the target. Setting currentValue jumps
 * straight to a value and cancels any animation in progress. float.MinValue in m_tweenValue marks
 * the bar as idle. StartAnimation and StopAnimation pulse the fill alpha independently of the
 * value.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProgressBarBehaviour : MonoBehaviour
{
    #region Public Types
    public delegate void OnTweenDelegate(ProgressBarBehaviour progressBar);
    public delegate string TextFormatDelegate(ProgressBarBehaviour progressBar);

    #endregion

    #region Public Fields

    [Header("UI References")]
    public Image icon;

    public Image fill;

    public Slider slider;

    public Text label;

    /// <summary>
    /// Raised on each Update step of a tween, before the slider and label refresh.
    /// </summary>
    public event OnTweenDelegate OnTweenListeners;
    public TextFormatDelegate textFormatter;
    [Header("Animation Values")]
    public float smoothTime = 0.5f;
    /// <summary>
    /// When true, both the current and the target values are held within 0..maxValue.
    /// </summary>
    public bool clampToMaxValue = true;

    #endregion

    #region Properties

    public Sprite iconSprite
    {
        get
        {
            return (icon) ? icon.sprite : null;
        }
        set
        {
            if (icon)
            {
                icon.sprite = value;
            }
        }
    }

    public Sprite fillSprite
    {
        get
        {
            return (fill) ? fill.sprite : null;
        }
        set
        {
            if (fill)
            {
                fill.sprite = value;
            }
        }
    }

    public float currentValue
    {
        get
        {
            return m_currentValue;
        }
        set
        {
            m_currentValue = value;
            // A direct assignment cancels any running tween.
            m_tweenValue = float.MinValue;

            if (clampToMaxValue)
            {
                m_currentValue = Mathf.Clamp(m_currentValue, 0.0f, m_maxValue);
            }

            Refresh();
        }
    }

    public float maxValue
    {
        get
        {
            return m_maxValue;
        }
        set
        {
            // Does not re-clamp the current or target value. Setting a smaller maximum takes
            // effect on the next assignment or tween step.
            m_maxValue = value;
            Refresh();
        }
    }

    public float tweenValue
    {
        get
        {
            return m_tweenValue;
        }
        set
        {
            // Clamping uses the maximum at the time of assignment, so maxValue should be set
            // before tweenValue. A negative target without clamping never animates, because Update
            // requires a target of zero or more.
            if (clampToMaxValue)
            {
                 m_tweenValue = Mathf.Clamp(value, 0.0f, m_maxValue);
            }
            else
            {
                m_tweenValue = value;
            }

            m_dampVelocity = 0;
        }
    }

    /// <summary>
    /// Read once by Awake for the slider. Update and FormatDefaultText read it each time.
    /// </summary>
    public bool wholeNumbers = true;
    #endregion

    #region Private Fields

    private float m_currentValue;

    private float m_maxValue;

    private float m_tweenValue = float.MinValue;

    private float m_dampVelocity;

    private Color m_startColor;

    #endregion

    #region MonoBehaviour Implementation

    protected virtual void Awake()
    {
        if (slider)
        {
            slider.interactable = false;
            slider.minValue = 0;
            slider.maxValue = 1;
            // Copied once here; later changes to wholeNumbers do not reach the slider.
            slider.wholeNumbers = wholeNumbers;
        }
    }

    protected virtual void Update()
    {
        if (m_tweenValue >= 0 && m_tweenValue != m_currentValue)
        {
            // Without an explicit delta time, SmoothDamp uses Time.deltaTime, so this animation
            // pauses when Time.timeScale is zero.
            float newValue = Mathf.SmoothDamp(m_currentValue, m_tweenValue, ref m_dampVelocity, smoothTime);

            if (wholeNumbers)
            {
                if (m_tweenValue > m_currentValue)
                {
                    // Rounding up, then capping at the target, makes each step at least one whole
                    // unit without overshooting. For example, current 3 and target 7 with
                    // SmoothDamp returning 3.2 gives 4.
                    m_currentValue = Mathf.Min(Mathf.CeilToInt(newValue), m_tweenValue);
                }
                else
                {
                    m_currentValue = Mathf.Max(Mathf.FloorToInt(newValue), m_tweenValue);
                }
            }
            else
            {
                if (m_tweenValue > m_currentValue)
                {
                    m_currentValue = Mathf.Min(newValue, m_tweenValue);
                }
                else
                {
                    m_currentValue = Mathf.Max(newValue, m_tweenValue);
                }
            }

            // Reaching the target exactly returns the bar to idle.
            if (m_currentValue == m_tweenValue)
            {
                m_tweenValue = float.MinValue;
            }

            if (clampToMaxValue)
            {
                m_currentValue = Mathf.Clamp(m_currentValue, 0.0f, m_maxValue);
            }

            if (OnTweenListeners != null)
            {
                OnTweenListeners(this);
            }

            Refresh();
        }
    }

    #endregion

    public void StartAnimation()
    {
        // The original color is saved so StopAnimation can restore it. Without an earlier
        // StartAnimation, StopAnimation sets the default Color, with all components zero.
        m_startColor = fill.color;
        RectTransform fillTransform = (RectTransform)fill.transform;
        Color fillEndColor = new Color(fill.color.r, fill.color.g, fill.color.b, 0.3f);

        // Loops the fill's alpha between its current value and 0.3, 0.75 seconds each way, until
        // it is cancelled.
        LeanTween.color(fillTransform, fillEndColor, 0.75f).setEase(LeanTweenType.linear).setLoopType(LeanTweenType.pingPong);
    }

    public void StopAnimation()
    {
        fill.color = m_startColor;

        // Cancels every LeanTween on the fill object, not only the alpha pulse.
        LeanTween.cancel(fill.gameObject);
    }

    #region Protected Implementation

    protected virtual string FormatDefaultText()
    {
        if (wholeNumbers)
        {
            // Truncates toward zero, so 2.9 of 10 shows as "2/10".
            return (int)m_currentValue + "/" + (int)m_maxValue;
        }
        else
        {
            return m_currentValue + "/" + m_maxValue;
        }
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
            slider.maxValue = m_maxValue;

            if (clampToMaxValue)
            {
                slider.value = Mathf.Clamp(m_currentValue, 0, maxValue);
            }
            else
            {
                slider.value = m_currentValue;
            }
        }
    }

    private void RefreshText()
    {
        if (label)
        {
            string text = (textFormatter != null) ? textFormatter(this) : FormatDefaultText();
            label.text = text;
        }
    }

    #endregion
}
