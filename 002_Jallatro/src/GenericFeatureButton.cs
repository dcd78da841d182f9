/*
 * Runs a reusable HUD button that is configured through callbacks. The first Populate stores a
 * model and three callbacks, runs the populate callback so it can fill the button, and then
 * refreshes the timer at once. The second Populate sets the icon sprite and the analytics names.
 * While a config is set, Update refreshes the timer about once per second of real time. The
 * time-remaining callback decides whether the timer text shows, hides, or the button destroys
 * itself.
 */
using UnityEngine;
using UnityEngine.UI;
using Jallatro.Helpers;
using Jallatro.Utils;

public class GenericFeatureButton : MonoBehaviour
{
  public delegate void VoidDelegate(GenericFeatureButton dialog);
  public delegate int  IntDelegate (GenericFeatureButton dialog);

  public Image	iconImage;
  public Text	timerText;
  public bool	displayTimeOnly;
  public VoidDelegate	clickCallback;

  // models
  public object		config { get; private set; }

  public VoidDelegate	populateCallback { get; private set; }
  public IntDelegate	timeRemainingCallback { get; private set; }
  public string		navActionOrigin { get; private set; }
  public string		subNavElementName { get; private set; }
  public string		navActionContent { get; private set; }

  /// <summary>
  /// This starts at 0, so the first timer refresh happens on the first frame after one second of
  /// real time since startup.
  /// </summary>
  float			m_lastUpdateTime;

  protected void Update()
  {
    if (config != null)
    {
      // realtimeSinceStartup ignores Time.timeScale, so timers keep updating while the game is
      // slowed or paused.
      float currentTime = Time.realtimeSinceStartup;

      // For example, after a refresh at 10.0 the next one runs on the first frame past 11.0.
      if (currentTime > m_lastUpdateTime + 1)
      {
	m_lastUpdateTime = currentTime;
	RefreshTimer();
      }
    }
  }

  private void TrackNavAction(string result)
  {
    AnalyticsHelper.TrackNavAction(navActionOrigin, GetType().ToString(), subNavElementName, result, navActionContent);
  }

  public void OnClick()
  {
    if (clickCallback != null)
      clickCallback(this);

    // The tap is tracked after the callback runs, and even when no callback is set.
    TrackNavAction("tap");
  }

  void RefreshTimer()
  {
    if (timeRemainingCallback != null)
    {
      int time = timeRemainingCallback(this);

      // A positive value below int.MaxValue shows the formatted time, and int.MaxValue hides the
      // text for an open-ended timer. Zero or less destroys the whole button.
      if (time > 0)
      {
        if (time < int.MaxValue)
        {
          if (timerText != null)
          {
            timerText.text = TimeUtil.FormatTimeRemainingAbbrevated(time, !displayTimeOnly);
            timerText.gameObject.SetActive(true);
          }
        }
        else if (timerText != null)
        {
          timerText.gameObject.SetActive(false);
        }
      }
      else
      {
        Destroy(gameObject);
      }
    }
  }

  public void Populate(object config, VoidDelegate populateCallback, IntDelegate timeRemainingCallback, VoidDelegate clickCallback, string navActionOrigin = "city")
  {
    this.config = config;
    this.populateCallback = populateCallback;
    this.timeRemainingCallback = timeRemainingCallback;
    this.clickCallback = clickCallback;

    this.navActionOrigin = navActionOrigin;

    if (populateCallback != null)
      populateCallback(this);

    // Calling this right away shows the timer without a one-second wait, and it destroys the
    // button at once if the time has already run out.
    RefreshTimer();
  }

  public void Populate(string iconPath, string subNavElementName = "", string navActionContent = null)
  {
    // This overload leaves config untouched, so on its own it does not start the Update timer.
    this.subNavElementName = subNavElementName;
    this.navActionContent = navActionContent;

    if (iconImage)
      iconImage.sprite = SpriteHelper.instance.LoadSprite(iconPath);
  }
}
