/*
 * Shows the follow-up to a low rating and offers to send the player to a support page. Populate
 * must run first. It stores the caller's origin, the rating config and an optional idle action,
 * sets the message and logs an impression. Accept and close both log an event and complete the
 * idle action. Accept also opens the platform's support address from the config and closes the
 * dialog.
 */
using UnityEngine;
using UnityEngine.UI;
using Jallatro.Data.Config;
using Jallatro.Data.Idle;
using Jallatro.Helpers;

public class RatingsNegativeFeedbackDialog : BaseDialog
{
    public Text messageText;

    private string m_origin;
    private RatingConfig m_ratingConfig;
    private IdleAction m_idleAction;

    public void Populate(string origin, RatingConfig ratingConfig, IdleAction idleAction)
    {
        m_origin = origin;
        m_ratingConfig = ratingConfig;
        m_idleAction = idleAction;

        messageText.text = LocalizationHelper.Instance.GetText("RatingsNegativeFeedbackDialog_Message");

        // Analytics
        AnalyticsHelper.TrackNavAction(m_origin, this.GetType().ToString(), "ratings_negative_dialog", "impression");
    }

	public override void OnAcceptButtonClick()
    {
        // Analytics
        AnalyticsHelper.TrackNavAction(m_origin, this.GetType().ToString(), "send_to_support", "clicked");

        // Stays empty on every platform except Android, iOS and those whose name contains
        // WebPlayer; an empty address only logs a message.
        var url = string.Empty;
        if (Application.platform == RuntimePlatform.Android)
        {
            // Replaces the %%bundleId%% placeholder in the configured address with this app's
            // bundle identifier.
            url = m_ratingConfig.negativeUrlAndroid.Replace("%%bundleId%%", Application.bundleIdentifier);
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            url = m_ratingConfig.negativeUrlIOS.Replace("%%bundleId%%", Application.bundleIdentifier);
        }
        else if (Application.platform.ToString().Contains("WebPlayer"))
        {
            url = m_ratingConfig.negativeUrlWeb.Replace("%%bundleId%%", Application.bundleIdentifier);
        }

        if (!string.IsNullOrEmpty(url))
        {
            Application.OpenURL(url);
        }
        else
        {
            Debug.Log("Platform does not have an external ratings page");
        }

        // Completed whether or not a page opened, so whatever waits on the idle action can go on.
        if (m_idleAction != null)
        {
            m_idleAction.OnActionComplete();
        }

        Close();
	}
    
	public override void OnCloseButtonClick()
    {
        // Analytics
        AnalyticsHelper.TrackNavAction(m_origin, this.GetType().ToString(), "close_button", "dismissed");

        if (m_idleAction != null)
        {
            m_idleAction.OnActionComplete();
        }

		base.OnCloseButtonClick();
	}
}
