/*
 * Shows the current user and guild tournament points with a countdown to the tournament's expiry.
 * Update refreshes the countdown about once a second using realtime. A tap opens the tournament
 * menu dialog and sends an analytics event tagged with the origin passed to Populate.
 */
using UnityEngine;
using UnityEngine.UI;
using Jallatro;
using Jallatro.Helpers;
using Jallatro.Utils;

public class UserTournamentPanel : MonoBehaviour
{
  public Text userPointsText;
  public Text guildPointsText;
  public Text timerText;
  public bool displayTimeOnly;

  public string navActionOrigin { get; private set; }
  public float lastUpdateTime { get; private set; }

  protected void Update()
  {
    float time = Time.realtimeSinceStartup;
    if (time > lastUpdateTime + Constant.kRefreshRate1Sec)
    {
      lastUpdateTime = time;
      RefreshTimer();
    }
  }

  // Shows a dialog for the user tournament
  public void OnClick()
  {
    DialogManager.instance.StackDialog<UserTournamentMenuDialog>();
    AnalyticsHelper.TrackNavAction(navActionOrigin, "user_tournament_button");
  }

  /// <summary>
  /// The origin defaults to null, and OnClick then sends that null to analytics.
  /// </summary>
  public void Populate(string navActionOrigin = null)
  {
    this.navActionOrigin = navActionOrigin;
    Refresh();
  }

  public void Refresh()
  {
    if (userPointsText)
    {
      userPointsText.text = UserTournamentHelper.instance.GetCurrentUserTournamentPoints().ToString();
    }

    if (guildPointsText)
    {
      guildPointsText.text = UserTournamentHelper.instance.GetCurrentGuildTournamentPoints().ToString();
    }

    RefreshTimer();
  }

  public void RefreshTimer()
  {
    // Remaining seconds are derived from the manager's expiry; at zero or below, the timer text is
    // hidden instead of showing zero.
    int timeLeft = TimeHelper.instance.GetTimeRemainingUntilEvent(UserTournamentManager.instance.expires);
    if (timeLeft > 0)
    {
      if (timerText)
      {
        timerText.text = TimeUtil.FormatTimeRemainingAbbrevated(timeLeft, showSeconds: !displayTimeOnly);
        timerText.gameObject.SetActive(true);
      }
    }
    else if (timerText)
    {
      timerText.gameObject.SetActive(false);
    }
  }
}
