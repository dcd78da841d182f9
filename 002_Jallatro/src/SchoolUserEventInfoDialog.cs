/*
 * Extends the event info dialog with the current event's school icon and bonuses. When a later
 * schedule of the same event type exists, a second panel previews the next school. Accepting just
 * goes back.
 */
using UnityEngine;
using UnityEngine.UI;
using Jallatro.Helpers;
using Jallatro.Constants;
using Jallatro.Data.Models;
using Jallatro.Data.Config;
using Jallatro.Utils;

public class SchoolUserEventInfoDialog : UserEventInfoDialog
{
	public Image currentSchoolIcon;
	public Text currentSchoolBonusesText;
	public RectTransform nextSchoolPanel;
	public Image nextSchoolIcon;
	public Text nextSchoolBonusesText;


    public override void OnAcceptButtonClick()
	{
        OnBackButtonClick();
	}

	public override void Populate(UserEventScheduleConfig scheduleConfig, string navActionOrigin = "city")
	{
        base.Populate(scheduleConfig, navActionOrigin);

        // templateConfig is read only after base.Populate has run; if it or the schedule is null,
        // no school fields change.
        if (scheduleConfig != null && templateConfig != null)
		{
			// Each UI reference is null-checked, so a prefab may leave any of them unset.
			if(currentSchoolIcon)
            {
                currentSchoolIcon.sprite = SpriteHelper.instance.GetSchoolIcon(templateConfig.school);
            }
			
			if(currentSchoolBonusesText)
            {
                currentSchoolBonusesText.text = BonusHelper.instance.LocalizeBonuses(templateConfig.schoolBonuses);
            }

            if (nextSchoolPanel)
            {
                UserEventTemplateConfig nextConfig = null;

                UserEventScheduleConfig nextScheduleConfig = UserEventHelper.instance.GetNextScheduleConfigByEventType(templateConfig.type);
                if(nextScheduleConfig != null)
                {
                    nextConfig = UserEventHelper.instance.GetTemplateConfig(nextScheduleConfig.templateName);
                }
                

                // The next-school panel hides when no later schedule exists for this event type or
                // when its template cannot be found.
                if (nextConfig != null)
                {
					if(nextSchoolIcon)
                    {
                        nextSchoolIcon.sprite = SpriteHelper.instance.GetSchoolIcon(nextConfig.school);
                    }
					
					if(nextSchoolBonusesText)
                    {
                        nextSchoolBonusesText.text = BonusHelper.instance.LocalizeBonuses(nextConfig.schoolBonuses);
                    }

                    nextSchoolPanel.gameObject.SetActive(true);
                }
                else
                {
                    nextSchoolPanel.gameObject.SetActive(false);
                }
            }
		}
	}
}
