/*
 * A welcome dialog whose content and behaviour come entirely from caller-supplied delegates. The
 * delegate overload of Populate stores the config and callbacks and shows the accept button,
 * cancel button and timer only when their callback exists. It then runs populateCallback and logs
 * the impression. populateCallback can call the string overload to fill title, image and message;
 * because it runs first, the impression carries the sub-navigation values that overload sets.
 * Update polls timeRemainingCallback once per real-time second, and the dialog closes itself and
 * completes its idle action when the time runs out.
 */
using Jallatro.Constants;
using Jallatro.Data.Config;
using Jallatro.Data.Idle;
using UnityEngine;
using UnityEngine.UI;
using Jallatro.Data.Entry;

public class GenericWelcomeDialog : BaseDialog
{
    public Image image;
    public Text messageText;
    public Text timerText;
    public Button cancelButton;

    /// <summary>
    /// Called with this dialog for populate, accept and cancel.
    /// </summary>
    public delegate void VoidDelegate(GenericWelcomeDialog dialog);
    /// <summary>
    /// Returns the seconds left for this dialog. int.MaxValue means no deadline, and zero or below
    /// ends the dialog.
    /// </summary>
    public delegate int IntDelegate(GenericWelcomeDialog dialog);

    public object config { get; private set; }
    public VoidDelegate populateCallback { get; private set; }
    public IntDelegate timeRemainingCallback { get; private set; }
    public IdleAction idleAction { get; private set; }
    public string subNavElementName { get; private set; }
    public string navActionContent { get; private set; }
    private float m_lastUpdateTime;
    /// <summary>
    /// Public fields, unlike the other callbacks, so they can be replaced after Populate. They are
    /// read at click time.
    /// </summary>
    public VoidDelegate acceptCallback;
    public VoidDelegate cancelCallback;
    private int m_lastActivationTimestamp;

    /// <summary>
    /// Without a timer callback there is no polling. The first refresh waits until
    /// realtimeSinceStartup passes one second.
    /// </summary>
    protected void Update()
    {
        if (timeRemainingCallback != null)
        {
            var time = Time.realtimeSinceStartup;
            if (time > m_lastUpdateTime + 1.0f)
            {
                m_lastUpdateTime = time;
                RefreshTimer();
            }
        }
    }

    private void TrackNavAction(string result)
    {
        Jallatro.Helpers.AnalyticsHelper.TrackNavAction("Welcome Screen", GetType().ToString(), subNavElementName, result, navActionContent);
    }


    private void OnActionComplete()
    {
        if (idleAction != null)
        {
            idleAction.OnActionComplete();
        }
    }

    /// <summary>
    /// Order: log the click, run the base accept, call acceptCallback if any, then complete the
    /// idle action.
    /// </summary>
    public override void OnAcceptButtonClick()
    {
        TrackNavAction("clicked");
        base.OnAcceptButtonClick();
        if (acceptCallback != null)
        {
            acceptCallback(this);
        }
        OnActionComplete();
    }

    /// <summary>
    /// Back and close share the same path: log a dismissal, run the base handler, call
    /// cancelCallback if any, then complete the idle action.
    /// </summary>
    public override void OnBackButtonClick()
    {
        TrackNavAction("dismissed");
        base.OnBackButtonClick();
        if (cancelCallback != null)
        {
            cancelCallback(this);
        }
        OnActionComplete();
    }

    public override void OnCloseButtonClick()
    {
        TrackNavAction("dismissed");
        base.OnCloseButtonClick();
        if (cancelCallback != null)
        {
            cancelCallback(this);
        }
        OnActionComplete();
    }

    public void Populate(object config, VoidDelegate populateCallback, IntDelegate timeRemainingCallback, VoidDelegate acceptCallback, VoidDelegate cancelCallback, IdleAction idleAction = null)
    {
        this.config = config;
        this.populateCallback = populateCallback;
        this.timeRemainingCallback = timeRemainingCallback;
        this.acceptCallback = acceptCallback;
        this.cancelCallback = cancelCallback;
        this.idleAction = idleAction;
        // Each button and the timer is shown or hidden by whether its callback is null.
        if (acceptButton)
        {
            acceptButton.gameObject.SetActive(acceptCallback != null);
        }
        if (cancelButton)
        {
            cancelButton.gameObject.SetActive(cancelCallback != null);
        }
        if (timerText)
        {
            timerText.gameObject.SetActive(timeRemainingCallback != null);
        }
        if (populateCallback != null)
        {
            populateCallback(this);
        }
        TrackNavAction("impression");
    }

    /// <summary>
    /// Sets the sub-navigation values used by every later TrackNavAction call, then fills the
    /// visible content. A non-empty accept label replaces the default by destroying the label's
    /// LocalizeText component.
    /// </summary>
    public void Populate(string title, string imagePath, string message, string accept = null, string subNavElementName = "", string navActionContent = null)
    {
        this.subNavElementName = subNavElementName;
        this.navActionContent = navActionContent;

        SetTitleText(title);
        if (image)
        {
            image.sprite = Jallatro.Helpers.SpriteHelper.instance.LoadSprite(imagePath);
        }
        if (messageText)
        {
            messageText.text = message;
        }

        if (!string.IsNullOrEmpty(accept))
        {
            SetAcceptButtonText(accept);
            if (acceptButtonText)
            {
                var localizeComponent = Jallatro.Utils.GameObjectUtil.GetComponent<LocalizeText>(acceptButtonText.gameObject, true);
                if (localizeComponent)
                {
                    Destroy(localizeComponent);
                }
            }
        }
    }

    /// <summary>
    /// Example: a callback returning 90 shows the formatted time and the timer; int.MaxValue hides
    /// the timer; 0 closes the dialog and completes the idle action.
    /// </summary>
    private void RefreshTimer()
    {
        if (timeRemainingCallback != null)
        {
            var timeRemaining = timeRemainingCallback(this);
            if (timeRemaining > 0)
            {
                if (timeRemaining != int.MaxValue)
                {
                    if (timerText != null)
                    {
                        var timeRemainingStr = Jallatro.Utils.TimeUtil.FormatTimeRemaining(timeRemaining, 2, false, false); ;
                        timerText.text = Jallatro.Helpers.LocalizationHelper.Instance.GetText("PurchaseTimeLeft", new System.Collections.Generic.Dictionary<string, string> { { "timeLeft", timeRemainingStr } });
                        timerText.gameObject.SetActive(true);
                    }
                }
                else
                {
                    if (timerText != null)
                    {
                        timerText.gameObject.SetActive(false);
                    }
                }
            }
            else
            {
                // Close and completion run from Update, so they need no user input.
                Close();
                OnActionComplete();
            }
        }
        else if (timerText != null)
        {
            timerText.gameObject.SetActive(false);
        }
    }
}
