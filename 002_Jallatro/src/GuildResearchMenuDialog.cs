/*
 * Lists the guild's active research bonuses, one menu item per config from GuildResearchHelper,
 * under the guild name and instructions. Populate rebuilds the list from scratch, and OnUnstack
 * runs it again when it is given a refresh request.
 */
using Jallatro.Data.Config;
using Jallatro.Helpers;
using Jallatro.Utils;
using UnityEngine;
using UnityEngine.UI;

public class GuildResearchMenuDialog : BaseDialog
{
  public Text guildNameText;
  public Text instructionsText;
  public LayoutGroup itemLayout;
  public GameObject itemPrefab;

  public override void OnUnstack(bool refreshDialog = false)
  {
    base.OnUnstack(refreshDialog);

    if (refreshDialog)
    {
      // Only a refresh request rebuilds the list; otherwise the existing items stay.
      Populate();
    }
  }

  public void Populate()
  {
    // Populate guild name
    if (guildNameText)
    {
      guildNameText.text = GuildHelper.instance.GetGuild().name;
    }

    // Populate instructions
    if (instructionsText)
    {
      instructionsText.text = LocalizationHelper.Instance.GetText("GuildResearchMenuDialog_Instructions");
    }

    // Populate list
    if (itemLayout)
    {
      // Existing items are destroyed first, so repeated calls never duplicate rows.
      GameObjectUtil.DestroyChildren(itemLayout.gameObject);

      if (itemPrefab)
      {
        var researchBonusConfigs = GuildResearchHelper.instance.GetActiveBonusConfigs();

        if (researchBonusConfigs != null)
        {
          foreach (var researchBonusConfig in researchBonusConfigs)
          {
            var itemObject = UIUtil.AddChild(itemLayout.gameObject, itemPrefab);
            var item = GameObjectUtil.GetComponent<GuildResearchMenuItem>(itemObject, false);

            if (item)
            {
              item.Populate(researchBonusConfig);
            }
          }
        }
      }
    }

    MonoBehaviourSingleton<FTUEManager>.instance.TryTriggerContextualFTUEGuildResearchIntro();
  }
}
