using Jallatro.Constants;
using Jallatro.Data.Entry;
using Jallatro.Data.Models;
using Jallatro.Helpers;
using Jallatro.Utils;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// GachaBox grid item for displaying boxed item entries.
/// </summary>
public class GachaBoxGridItem:MonoBehaviour
{
    /// <summary>
    /// Label for the boxed item name
    /// </summary>
    public Text nameLabel;

    /// <summary>
    /// Panel to parent the preview which is a prefab GridItem
    /// </summary>
    public GameObject previewGridItem;

    /// <summary>
    /// Prefab for the item boxed
    /// </summary>
    public GameObject previewPrefab;

    /// <summary>
    /// Show the progress for the item
    /// </summary>
    public ProgressBarBehaviour progressPanel;

    /// <summary>
    /// Model this gridItem represents.
    /// </summary>
    private GachaBoxItemEntry m_boxItemEntry;

    /// <summary>
    /// Prepare the gridItem with an action to take on click.
    /// </summary>
    public void Populate(GachaBoxItemEntry entry)
    {
        m_boxItemEntry = entry;
        Refresh();
    }

    /// <summary>
    /// Prepare the gridItem with an action to take on click.
    /// </summary>
    private void Refresh()
    {
        nameLabel.text = string.Empty;
        GameObjectUtil.DestroyChildren(previewGridItem);
        progressPanel.currentValue = 0;
        progressPanel.maxValue = 0;

        if (m_boxItemEntry != null)
        {
            ExperientialItemModel rewardItem = m_boxItemEntry.GetRewardItem();

            if (rewardItem != null)
            {
                // name of unboxed item
                nameLabel.text = LocalizationHelper.Instance.GetItemName(rewardItem.name);

                // preview of item
                GameObject preview = UIUtil.AddChild(previewGridItem, previewPrefab);
                preview.name = "PreviewGridItem_" + rewardItem.name;

                ExperientialItemGridItem expItem = GameObjectUtil.GetComponent<ExperientialItemGridItem>(preview);
                if (expItem != null)
                {
                    expItem.Populate(rewardItem);
                    expItem.isAddable = false;
                    expItem.isRemoveable = false;

                    if (m_boxItemEntry.progress >= m_boxItemEntry.count)
                    {
                        expItem.clickAction = ExperientialItemGridItem.Action.None;
                        expItem.interactable = false;

                        string progressMessage = LocalizationHelper.Instance.GetText("DialogLabel_GachaBoxItemCompleteLabel");
                        expItem.ShowMessage(progressMessage);
                    }
                    else
                    {
                        expItem.clickAction = ExperientialItemGridItem.Action.Preview;
                        expItem.interactable = true;

                        expItem.ShowMessage(string.Empty);
                    }
                }
            }

            // progress
            progressPanel.maxValue = m_boxItemEntry.count;
            progressPanel.currentValue = m_boxItemEntry.progress;
        }

    }
}
