/*
 * Shows VIP status as a timer label that Update refreshes about once a second using realtime. A
 * tap opens the VIP dialog, passing along the origin stored by Populate.
 */
using UnityEngine;
using UnityEngine.UI;
using Jallatro;
using Jallatro.Helpers;
using Jallatro.Utils;

public class VIPPanel : MonoBehaviour
{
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

  // Shows a dialog for this vip status
  public void OnClick()
  {
    VIPDialog vipDialog = DialogManager.instance.StackDialog<VIPDialog>();
    // Populate is skipped if StackDialog returns nothing, but the tap is still tracked.
    if (vipDialog)
    {
      vipDialog.Populate(navActionOrigin);
    }
    AnalyticsHelper.TrackNavAction(navActionOrigin, "vip_button");
  }

  public void Populate(string navActionOrigin = null)
  {
    this.navActionOrigin = navActionOrigin;
    Refresh();
  }

  public void Refresh()
  {
    RefreshTimer();
  }

  public void RefreshTimer()
  {
    // Unlike the event and tournament panels, this label is never hidden: when VIP is inactive it
    // shows the localized expired text instead of a countdown.
    if (timerText)
    {
      var vipActive = VIPHelper.instance.IsActive();
      if (vipActive)
      {
        timerText.text = TimeUtil.FormatTimeRemainingAbbrevated(VIPHelper.instance.GetTimeRemaining(), showSeconds: !displayTimeOnly);
      }
      else
      {
        timerText.text = LocalizationHelper.Instance.GetText("VIPPanel_Expired");
      }
    }
  }
}
