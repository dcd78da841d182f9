/*
 * Displays level and XP for either the user or an experiential item, chosen by which Initialize
 * overload runs. It can animate toward a target total XP across level boundaries. Setting
 * currentLevel looks up that level's XP cap, and setting currentXP recomputes the running total;
 * both redraw the slider and label and notify their listeners. Writing tweenTotalXPValue starts an
 * animation that Update advances with SmoothDamp. Each frame it steps the XP and rolls the level
 * up or down when the cap or zero is reached.
 */
using UnityEngine;
using UnityEngine.UI;
using Jallatro;
using Jallatro.Data.Models;
using Jallatro.Helpers;
using Jallatro.Utils;

public class XPBarBehaviour : MonoBehaviour
{
  public event LevelChange LevelChangeListeners;

  public event XPChange XPChangeListeners;

  public Slider slider;
  public Text xpLabel;
  public Text levelLabel;
  public Text levelUpLabel;

  /// <summary>
  /// Approximate time in seconds that SmoothDamp takes to reach the tween target.
  /// </summary>
  public float smoothTime = 0.25f;

  public delegate string TextFormatDelegate(XPBarBehaviour progressBar);
  /// <summary>
  /// Optional override for the XP label; when it is null, FormatDefaultText is used.
  /// </summary>
  public TextFormatDelegate textFormatter;

  public int maxLevel
  {
    get
    {
      return m_maxLevel;
    }
  }

  public int currentLevel
  {
    get
    {
      return m_currentLevel;
    }
    set
    {
      m_currentLevel = value;
      // The XP cap depends on context. In item mode the new level is also written into the bar's
      // own model, so the item helper in Update reads the updated level.
      if (m_context == Context.User)
      {
        m_maxXP = UserHelper.instance.GetXPRequiredForLevel(m_currentLevel);
      }
      else
      {
        m_itemModel.level = m_currentLevel;
        m_maxXP = ExperientialItemUtil.GetXPRequiredForCurrentLevel(m_currentLevel);
      }

      if (levelLabel)
      {
        levelLabel.text = m_currentLevel.ToString();
      }
      Refresh();

      if (this.LevelChangeListeners != null)
      {
        this.LevelChangeListeners(this);
      }
    }
  }

  public int maxXP
  {
    get
    {
      return m_maxXP;
    }
  }

  public int currentXP
  {
    get
    {
      return m_currentXP;
    }
    set
    {
      m_currentXP = value;
      // Total XP is the accumulated XP for the current level plus progress within it, so
      // currentLevel must be set before currentXP.
      m_currentTotalXP = m_context == Context.User ? UserHelper.instance.GetXPTotalForLevel(m_currentLevel) + m_currentXP : ExperientialItemUtil.GetXPTotalForLevel(m_currentLevel) + m_currentXP;
      Refresh();

      if (this.XPChangeListeners != null)
      {
        this.XPChangeListeners(this);
      }
    }
  }

  public int currentTotalXP
  {
    get
    {
      return m_currentTotalXP;
    }
  }

  public int tweenTotalXPValue
  {
    get
    {
      return m_tweenTotalXPValue;
    }
    set
    {
      // Any non-negative value starts a new animation. The gained-level count and damp velocity
      // are reset so a new tween does not inherit the previous one's speed.
      m_tweenTotalXPValue = value;
      m_tweenLevelsGained = 0;
      m_dampVelocity = 0;
    }
  }

  private enum Context
  {
    Item,
    User
  }

  public delegate void LevelChange(XPBarBehaviour xpBar);

  public delegate void XPChange(XPBarBehaviour xpBar);

  protected void Awake()
  {
    if (slider)
    {
      // The slider is read-only; RefreshSlider replaces this maximum with the level's XP cap.
      slider.interactable = false;
      slider.minValue = 0;
      slider.maxValue = 1;
      slider.wholeNumbers = true;
    }

    if (levelUpLabel != null)
    {
      levelUpLabel.gameObject.SetActive(false);
    }
  }

  protected void Update()
  {
    // A target of -1, or one equal to the current total, leaves the bar still.
    if (m_tweenTotalXPValue >= 0 && m_currentTotalXP != m_tweenTotalXPValue)
    {
      float tweenValue = Mathf.SmoothDamp(m_currentTotalXP, m_tweenTotalXPValue, ref m_dampVelocity, smoothTime);
      // Rounding away from the current total makes each step at least one XP whenever SmoothDamp
      // moves at all. For example, total 100, target 150 and a smoothed value of 100.3 give 101,
      // an increment of 1.
      int roundedTweenValue = m_tweenTotalXPValue > m_currentTotalXP ? Mathf.CeilToInt(tweenValue) : Mathf.FloorToInt(tweenValue);
      int increment = roundedTweenValue - m_currentTotalXP;
      if (increment != 0)
      {
        bool changedLevel = false;

        // Only display xp for items between 0 and max xp for level
        int tweenXP = m_currentXP + increment;
        // Items are additionally capped by the helper's max XP for the item's current level.
        int clampedTweenXP = Mathf.Clamp(tweenXP, 0, m_maxXP);
        if (m_context == Context.Item)
        {
          clampedTweenXP = Mathf.Clamp(clampedTweenXP, 0, ExperientialItemHelper.instance.GetMaxXPForCurrentLevel(m_itemModel));
        }

        // A clamped step means a boundary was reached and any overshoot is dropped. Because the
        // setters recompute the total, later frames keep moving toward the target.
        if (tweenXP != clampedTweenXP)
        {
          // Dropping below zero goes down a level with a full bar, except at level 1, where the
          // tween stops at zero.
          if (increment < 0 && clampedTweenXP == 0)
          {
            if (m_currentLevel > 1)
            {
              currentLevel = currentLevel - 1;
              currentXP = m_maxXP;

              m_tweenLevelsGained -= 1;
              changedLevel = true;
            }
            else
            {
              currentXP = 0;
              m_tweenTotalXPValue = -1;
            }
          }
          else if (increment > 0 && clampedTweenXP == m_maxXP)
          {
            // Filling the cap goes up a level with an empty bar; at max level the bar empties and
            // the tween stops.
            if (m_currentLevel < m_maxLevel)
            {
              currentLevel = currentLevel + 1;
              currentXP = 0;

              m_tweenLevelsGained += 1;
              changedLevel = true;
            }
            else
            {
              currentXP = 0;
              m_tweenTotalXPValue = -1;
            }
          }
          else
          {
            // The step was clamped by the item cap below the level cap, so XP settles there and
            // the tween stops.
            currentXP = clampedTweenXP;
            m_tweenTotalXPValue = -1;
          }
        }
        else if (m_currentLevel < m_maxLevel)
        {
          // Landing exactly on the cap without clamping also counts as a level-up.
          if (tweenXP == m_maxXP)
          {
            currentLevel = currentLevel + 1;
            currentXP = 0;

            m_tweenLevelsGained += 1;
            changedLevel = true;
          }
          else
          {
            currentXP = tweenXP;
          }
        }
        else
        {
          // At max level an unclamped step still resets XP to zero and ends the tween, matching
          // the maxed slider shown at 0.
          currentXP = 0;
          m_tweenTotalXPValue = -1;
        }

        if (changedLevel && levelUpLabel != null)
        {
          // Shows the net levels gained in this tween, e.g. "+2" followed by the localized plural
          // word; a net loss or zero hides the label. The 205-unit rise runs only when the label
          // first appears and is not already tweening.
          if (m_tweenLevelsGained > 0)
          {
            string tweenGainedText = m_tweenLevelsGained == 1 ? " " + LocalizationHelper.Instance.GetText("LevelUp_Level") : " " + LocalizationHelper.Instance.GetText("LevelUp_Levels");
            levelUpLabel.text = "+" + m_tweenLevelsGained.ToString() + tweenGainedText;
            if (!levelUpLabel.gameObject.activeInHierarchy)
            {
              levelUpLabel.gameObject.SetActive(true);

              if (!LeanTween.isTweening(levelUpLabel.gameObject))
              {
                RectTransform rectTransform = (RectTransform)(levelUpLabel.gameObject.transform);
                Vector2 moveDestination = new Vector2(rectTransform.localPosition.x, rectTransform.localPosition.y + 205);
                LeanTween.moveLocal(levelUpLabel.gameObject, moveDestination, 0.35f);
              }
            }
          }
          else
          {
            levelUpLabel.gameObject.SetActive(false);
          }
        }
      }
    }
  }

  private void Refresh()
  {
    RefreshSlider();
    RefreshText();
  }

  private void RefreshSlider()
  {
    if (slider)
    {
      slider.maxValue = m_maxXP;
      slider.value = m_currentLevel < m_maxLevel ? Mathf.Clamp(m_currentXP, 0, m_maxXP) : 0; //If maxed, only show blue bar at 0
    }
  }

  private void RefreshText()
  {
    if (xpLabel)
    {
      string text = textFormatter != null ? textFormatter(this) : FormatDefaultText();
      xpLabel.text = text;
    }
  }

  public virtual string FormatDefaultText()
  {
    string text = string.Empty;

    if (m_currentLevel >= m_maxLevel)
    {
      text = LocalizationHelper.Instance.GetPrefixedText("MaxLevel", "DialogLabel_");
    }
    else if (m_maxXP > 0)
    {
      // Below max level, progress is shown as a one-decimal percentage in invariant culture, e.g.
      // 25 of 200 gives 12.5 percent; a zero cap falls back to the raw XP number.
      text = ((float)m_currentXP / (float)m_maxXP).ToString("P1", System.Globalization.CultureInfo.InvariantCulture);
    }
    else
    {
      text = m_currentXP.ToString();
    }

    return text;
  }

  public void Initialize(ExperientialItemModel model)
  {
    m_context = Context.Item;

    // The bar keeps the model returned by Clone and writes levels into it. m_maxLevel is set
    // before currentLevel, and currentLevel before currentXP, because each setter reads the value
    // set before it. A null model leaves the previous level and XP in place.
    m_itemModel = model != null ? model.Clone() as ExperientialItemModel : null;
    if (m_itemModel != null)
    {
      m_maxLevel = ExperientialItemUtil.GetAbsoluteMaxLevel();
      currentLevel = m_itemModel.level;
      currentXP = m_itemModel.xp;
    }

    if (levelUpLabel != null)
    {
      levelUpLabel.gameObject.SetActive(false);
    }
  }

  public void Initialize(UserMetadataModel model)
  {
    m_context = Context.User;

    if (model != null)
    {
      m_maxLevel = UserHelper.instance.GetMaxLevel();
      currentLevel = model.level;
      currentXP = model.xp;
    }

    if (levelUpLabel != null)
    {
      levelUpLabel.gameObject.SetActive(false);
    }
  }

  private int m_maxLevel;

  private int m_currentLevel;

  private int m_maxXP;

  private int m_currentXP = 0;

  private int m_currentTotalXP = 0;

  /// <summary>
  /// -1 means no tween is running.
  /// </summary>
  private int m_tweenTotalXPValue = -1;

  /// <summary>
  /// Net levels gained or lost during the current tween, shown in the level-up label.
  /// </summary>
  private int m_tweenLevelsGained = 0;

  private Context m_context;

  private ExperientialItemModel m_itemModel;

  private float m_dampVelocity = 0;
}
