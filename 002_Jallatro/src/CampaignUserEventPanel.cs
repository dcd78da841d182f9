/*
 * Refreshes a campaign user event panel. The progress bar shows stars earned against stars
 * available in the template's campaign, and the reward layout is rebuilt with one icon for the
 * template's gacha box reward. Clicking that icon stacks a gacha box dialog populated with the
 * same box name. Refresh reads templateConfig from the base class, and it clears the layout's
 * children each time so icons don't pile up across refreshes.
 */
using System.Xml.Serialization;
using System;
using Parse;
using Jallatro;
using UnityEngine;
using UnityEngine.UI;
using Jallatro.Data.Models;
using Jallatro.Data.Config;
using Jallatro.Utils;

public class CampaignUserEventPanel : UserEventPanel
{
  private void OnRewardButtonClick(ExperientialItemGridItem gridItem)
  {
    GachaBoxDialog gachaBoxDialog = DialogManager.instance.StackDialog<GachaBoxDialog>();

    if (gachaBoxDialog != null)
    {
      gachaBoxDialog.Populate(templateConfig.gachaBoxName);
    }
  }

  public override void Refresh()
  {
    base.Refresh();

    if (templateConfig != null)
    {
      if (progressBar)
      {
        progressBar.maxValue = Jallatro.Helpers.CampaignHelper.instance.GetTotalStarsAvailable(templateConfig.campaignName);
        progressBar.currentValue = Jallatro.Helpers.CampaignHelper.instance.GetTotalStarsEarned(templateConfig.campaignName);
      }

      if (rewardLayout)
      {
        GameObjectUtil.DestroyChildren(rewardLayout.gameObject);

        if (rewardPrefab)
        {
          ExperientialItemModel box = MonoBehaviourSingleton<GachaBoxManager>.instance.GetBoxRewardItem(templateConfig.gachaBoxName);

          if (box != null)
          {
            // A new item is deserialized from the reward's name and an empty JSON object, so it
            // starts from default fields, not from the box reward's state.
            ExperientialItemModel item = ItemUtil.DeserializeItemModel(box.name, "{}") as ExperientialItemModel;

            if (item != null)
            {
              GameObject iconGO = UIUtil.AddChild(rewardLayout.gameObject, rewardPrefab, false);
              ExperientialItemGridItem icon = GameObjectUtil.GetComponent<ExperientialItemGridItem>(iconGO, false);

              if (icon != null)
              {
                item.name = box.name;
                // The rank is set to the minimum the item allows.
                item.rank = ExperientialItemUtil.GetMinRank(item);
                icon.Populate(item);
                // Add and remove are disabled, and clicks go to the callback, so a tap only opens
                // the gacha box dialog.
                icon.isAddable = false;
                icon.isRemoveable = false;
                icon.clickAction = ExperientialItemGridItem.Action.Callback;
                icon.clickListeners += new ExperientialItemGridItem.ButtonClickDelegate(OnRewardButtonClick);
              }
            }
          }
        }
      }
    }
  }
}
