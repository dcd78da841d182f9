/*
 * Asks the player for a star rating and sends each choice to the positive or negative follow-up
 * dialog. Populate must run first. It sets both texts, stores the device time as the last-seen
 * time, raises the stored impression count and logs an impression. The star handlers pass the
 * config and idle action to the follow-up with this dialog as its origin. The idle action is
 * completed by the follow-up, or here only when the player closes this dialog.
 */
using UnityEngine;
using UnityEngine.UI;
using Jallatro.Data.Config;
using Jallatro.Data.Idle;
using Jallatro.Helpers;
using Jallatro.Utils;

public class RatingsSuggestDialog : BaseDialog
{
    public Text messageText;
    public Text altText;

    private string m_origin;
    private RatingConfig m_ratingConfig;
    private IdleAction m_idleAction;

    public void Populate(string origin, RatingConfig ratingConfig, IdleAction idleAction)
    {
        m_origin = origin;
        m_ratingConfig = ratingConfig;
        m_idleAction = idleAction;

        messageText.text = LocalizationHelper.Instance.GetText("RatingsSuggestDialog_Message");
        altText.text = LocalizationHelper.Instance.GetText("RatingsSuggestDialog_MessageAlt");

        // Every Populate call updates the last-seen time from the device clock, even when the
        // prompt is shown again.
        var timestamp = TimeUtil.GetDeviceTime();
        LocalStorage.Set(LocalStorageConstants.RATINGS_LASTSEEN_TIMESTAMP, timestamp, true);

        // Counts from 0 when nothing is stored; for example a stored 2 becomes 3.
        var impressionCount = LocalStorage.Get(LocalStorageConstants.RATINGS_IMPRESSION_COUNT, 0);
        impressionCount++;
        LocalStorage.Set(LocalStorageConstants.RATINGS_IMPRESSION_COUNT, impressionCount, true);

        // Analytics
        AnalyticsHelper.TrackNavAction(m_origin, this.GetType().ToString(), "ratings_suggest_dialog", "impression");
    }

    /// <summary>
    /// starIndex is used only in the analytics label. Which stars count as positive depends on how
    /// the buttons are wired to this handler and the next.
    /// </summary>
    public void OnPositiveFeedbackClick(int starIndex)
    {
        // Analytics
        AnalyticsHelper.TrackNavAction(m_origin, this.GetType().ToString(), "star_" + starIndex + "_button", "clicked");

        // Neither this dialog nor the idle action is closed or completed here; the follow-up
        // dialog completes the idle action when it is accepted or closed.
        var ratingsPositiveFeedbackDialog = DialogManager.instance.DisplayDialog<RatingsPositiveFeedbackDialog>();
        if (ratingsPositiveFeedbackDialog != null)
        {
            // The origin passed on is this dialog's name, not m_origin.
            ratingsPositiveFeedbackDialog.Populate("RatingsSuggestDialog", m_ratingConfig, m_idleAction);
        }
    }

    public void OnNegativeFeedbackClick(int starIndex)
    {
        // Analytics
        AnalyticsHelper.TrackNavAction(m_origin, this.GetType().ToString(), "star_" + starIndex + "_button", "clicked");

        var ratingsNegativeFeedbackDialog = DialogManager.instance.DisplayDialog<RatingsNegativeFeedbackDialog>();
        if (ratingsNegativeFeedbackDialog != null)
        {
            // Same hand-off as the positive path: the config and idle action go to the negative
            // follow-up.
            ratingsNegativeFeedbackDialog.Populate("RatingsSuggestDialog", m_ratingConfig, m_idleAction);
        }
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
