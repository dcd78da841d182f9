/*
 * The button of a trial (a quest category that its prerequisites unlock): the trial's icon and how
 * many of its quests are claimed. A tap opens the trial's quests while the trial is active.
 */
using UnityEngine;
using UnityEngine.UI;
using Jallatro.Data.Config;
using Jallatro.Helpers;

public class TrialPanel : MonoBehaviour
{
	public Image iconImage;
	public Text progressText;

	private TrialConfig m_trialConfig;
	private string m_navActionOrigin;

	public void Populate(TrialConfig trialConfig, string navActionOrigin = "city")
	{
		m_trialConfig = trialConfig;
		m_navActionOrigin = navActionOrigin;

		if (iconImage != null && !string.IsNullOrEmpty(trialConfig.menuIconPath))
		{
			iconImage.sprite = SpriteHelper.instance.LoadSprite(trialConfig.menuIconPath);
		}

		if (progressText != null)
		{
			progressText.text = TrialHelper.instance.GetNumberOfQuestsClaimed(trialConfig.name) + "/" + TrialHelper.instance.GetNumberOfQuestsAvailable(trialConfig.name);
		}
	}

	public void OnClick()
	{
		if (m_trialConfig == null || !TrialHelper.instance.IsTrialActive(m_trialConfig))
		{
			return;
		}

		QuestDialog dialog = DialogManager.instance.currentDialog as QuestDialog;
		if (dialog == null)
		{
			dialog = DialogManager.instance.StackDialog<QuestDialog>();
		}

		if (dialog != null)
		{
			dialog.Populate(m_trialConfig.name);
		}

		AnalyticsHelper.TrackNavAction(m_navActionOrigin, "trial_button", m_trialConfig.name, "tap");
	}
}
