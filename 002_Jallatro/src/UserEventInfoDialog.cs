/*
 * Info dialog for a user event. It fills a title, three instruction lines, a resource icon and a
 * resource name, using localization keys built from the template's name and type. Closing it can
 * open the event menu instead of dismissing it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

using Jallatro.Utils;

public class UserEventInfoDialog : UserEventDialog
{
    public Text instructions1Text;
    public Text instructions2Text;
    public Text instructions3Text;
    public Image resourceIcon;
    public Text resourceNameText;

    /// <summary>
    /// templateConfig is read directly here, so Populate must have found a template before the
    /// close button is used.
    /// </summary>
    public override void OnCloseButtonClick()
    {
        if (DialogManager.instance.dialogStack.Count == 0 && !templateConfig.infoDialogOnly)
        {
            // With no dialog stacked beneath, and a template that is not marked info-only, the
            // event menu is opened instead. The base close logic is skipped in that branch.
            Jallatro.Helpers.UserEventHelper.instance.DisplayMenuDialog(scheduleConfig, navActionOrigin, false);
        }
        else
        {
            base.OnCloseButtonClick();
        }
    }

    public override void OnUnstack(bool refreshDialog = false)
    {
        base.OnUnstack(refreshDialog);

        if (refreshDialog)
        {
            Populate(scheduleConfig, navActionOrigin);
        }
    }

    public override void Populate(Jallatro.Data.Config.UserEventScheduleConfig scheduleConfig, string navActionOrigin = "city")
    {
        // The base call must run first because it sets templateConfig, which every step below
        // needs.
        base.Populate(scheduleConfig, navActionOrigin);

        if (scheduleConfig != null && templateConfig != null)
        {
            SetTitleText(Jallatro.Helpers.LocalizationHelper.Instance.GetText("UserEventName_" + templateConfig.name));

            // With no resource type the placeholder becomes an empty string, not the helper's
            // result.
            string resourceName = !string.IsNullOrEmpty(templateConfig.resourceType) ? Jallatro.Helpers.LocalizationHelper.Instance.GetResourceName(templateConfig.resourceType) : string.Empty;
            Dictionary<string, string> dictionary = new Dictionary<string, string>() { { "resourceType", resourceName } };

            if (instructions1Text)
            {
                // The first instruction key uses the template name, so it is specific to the
                // event. The next two use the template type and are shared by every event of that
                // type.
                instructions1Text.text = Jallatro.Helpers.LocalizationHelper.Instance.GetText("UserEventInfoDialog_Instructions1_" + templateConfig.name, dictionary);
            }

            if (instructions2Text)
            {
                instructions2Text.text = Jallatro.Helpers.LocalizationHelper.Instance.GetText("UserEventInfoDialog_Instructions2_" + templateConfig.type.ToString(), dictionary);
            }

            if (instructions3Text)
            {
                instructions3Text.text = Jallatro.Helpers.LocalizationHelper.Instance.GetText("UserEventInfoDialog_Instructions3_" + templateConfig.type.ToString(), dictionary);
            }
            
            if (resourceIcon)
            {
                resourceIcon.sprite = Jallatro.Helpers.SpriteHelper.instance.GetResourceIconSprite(templateConfig.resourceType);
            }
            
            if (resourceNameText)
            {
                resourceNameText.text = Jallatro.Helpers.LocalizationHelper.Instance.GetResourceName(templateConfig.resourceType);
            }
        }
    }
}
