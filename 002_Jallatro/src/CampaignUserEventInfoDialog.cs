/*
 * Fills an info dialog for a campaign-style user event from the inherited templateConfig after
 * base.Populate has run, setting the title, three instruction texts, and the event resource's icon
 * and name. OnUnstack and OnCloseButtonClick pass the inherited scheduleConfig and navActionOrigin
 * fields back into Populate or the menu dialog, so Populate is expected to run before either of
 * them. Closing with an empty dialog stack opens the user event menu.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Parse;
using Jallatro;
using UnityEngine;
using UnityEngine.UI;
using Jallatro.Data.Models;
using Jallatro.Data.Config;
using Jallatro.Data.Idle;

public class CampaignUserEventInfoDialog : UserEventDialog
{
  public Text instructions1Text;

  public Text instructions2Text;

  public Text instructions3Text;

  public Image resourceIcon;

  public Text resourceNameText;

  public override void OnCloseButtonClick()
  {
    // With nothing left on the stack, the user event menu is opened and populated with the same
    // schedule and origin; otherwise the base close handles it.
    if (DialogManager.instance.dialogStack.Count == 0)
    {
      UserEventMenuDialog userDialog = DialogManager.instance.DisplayDialog<UserEventMenuDialog>();

      if ((bool) userDialog)
      {
        userDialog.Populate(scheduleConfig, navActionOrigin);
      }
    }
    else
    {
      base.OnCloseButtonClick();
    }
  }

  public override void OnUnstack(bool refreshDialog = false)
  {
    base.OnUnstack(refreshDialog);

    // The texts are rebuilt only when the caller asks for a refresh.
    if (refreshDialog)
    {
      Populate(scheduleConfig, navActionOrigin);
    }
  }

  public override void Populate(Jallatro.Data.Config.UserEventScheduleConfig scheduleConfig, string navActionOrigin = "city")
  {
    base.Populate(scheduleConfig, navActionOrigin);
    Jallatro.Data.Config.UserEventTemplateConfig eventConfig = templateConfig;

    // With no template config, no text, title or icon is changed.
    if (eventConfig != null)
    {
      SetTitleText(Jallatro.Helpers.LocalizationHelper.Instance.GetText("UserEventName_" + eventConfig.name, null));

      // The same map goes to all three instruction lookups, filling resourceType with the
      // resource's localized name.
      Dictionary<string, string> replaceKeys = new Dictionary<string, string>()
      {
        { "resourceType", Jallatro.Helpers.LocalizationHelper.Instance.GetResourceName(eventConfig.resourceType) }
      };

      // Each UI reference is checked through Unity's implicit bool, so any of them may be left
      // unassigned.
      if (instructions1Text)
      {
        // Only this key includes the event name, so only the first instruction varies per event.
        instructions1Text.text = Jallatro.Helpers.LocalizationHelper.Instance.GetText("CampaignUserEventInfoDialog_" + eventConfig.name + "_Instructions1", replaceKeys);
      }

      if (instructions2Text)
      {
        instructions2Text.text = Jallatro.Helpers.LocalizationHelper.Instance.GetText("CampaignUserEventInfoDialog_Instructions2", replaceKeys);
      }

      if (instructions3Text)
      {
        instructions3Text.text = Jallatro.Helpers.LocalizationHelper.Instance.GetText("CampaignUserEventInfoDialog_Instructions3", replaceKeys);
      }

      if (resourceIcon)
      {
        resourceIcon.sprite = Jallatro.Helpers.SpriteHelper.instance.GetResourceIconSprite(eventConfig.resourceType);
      }

      if (resourceNameText)
      {
        resourceNameText.text = Jallatro.Helpers.LocalizationHelper.Instance.GetResourceName(eventConfig.resourceType);
      }
    }
  }
}
