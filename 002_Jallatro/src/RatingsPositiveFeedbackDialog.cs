/*
 * Shows the follow-up to a high rating and offers to send the player to a store page. Populate
 * must run first. It stores the caller's origin, the rating config and an optional idle action,
 * sets the message and logs an impression. Accept and close both log an event and complete the
 * idle action. Accept also opens the platform's store address, records in local storage that the
 * player rated positively, and closes the dialog.
 */
using UnityEngine;
using UnityEngine.UI;
using Jallatro.Data.Config;
using Jallatro.Data.Idle;
using Jallatro.Helpers;

public class RatingsPositiveFeedbackDialog : BaseDialog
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

        messageText.text = LocalizationHelper.Instance.GetText("RatingsPositiveFeedbackDialog_Message");

        // Analytics
        AnalyticsHelper.TrackNavAction(m_origin, this.GetType().ToString(), "ratings_positive_dialog", "impression");
    }

	public override void OnAcceptButtonClick()
    {
        // Analytics
        AnalyticsHelper.TrackNavAction(m_origin, this.GetType().ToString(), "send_to_store", "clicked");

        // Stays empty except on Android, iOS and platforms whose name contains WebPlayer; an empty
        // address opens nothing and only logs.
        var url = string.Empty;
        if (Application.platform == RuntimePlatform.Android)
        {
            // Replaces %%bundleId%% in the configured store address with this app's bundle
            // identifier.
            url = m_ratingConfig.positiveUrlAndroid.Replace("%%bundleId%%", Application.bundleIdentifier);
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            url = m_ratingConfig.positiveUrlIOS.Replace("%%bundleId%%", Application.bundleIdentifier);
        }
        else if (Application.platform.ToString().Contains("WebPlayer"))
        {
            url = m_ratingConfig.positiveUrlWeb.Replace("%%bundleId%%", Application.bundleIdentifier);
        }

        if (!string.IsNullOrEmpty(url))
        {
            Application.OpenURL(url);
        }
        else
        {
            Debug.Log("Platform does not have an external ratings page");
        }

        // Completed before the flag is written and whether or not a page opened.
        if (m_idleAction != null)
        {
            m_idleAction.OnActionComplete();
        }

        // The positive-rating flag is written only when it is not already set. Only accepting sets
        // it; closing the dialog leaves it unchanged.
        var hasRated = LocalStorage.Get(LocalStorageConstants.RATINGS_HAS_RATED_POSITIVE, false);
        if (!hasRated)
        {
            LocalStorage.Set(LocalStorageConstants.RATINGS_HAS_RATED_POSITIVE, true, true);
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
