/*
 * Shows the current squad as a read-only row of unit tiles, one for each non-null model from
 * SquadManager. Each tile cannot add or remove units, and clicking any tile opens the squad
 * dialog. Populate clears the layout first, so calling it again rebuilds the row.
 */
using UnityEngine;
using UnityEngine.UI;
using Jallatro.Data.Models;
using Jallatro.Data.Transactions;
using Jallatro.Helpers;
using Jallatro.Utils;

public class GuildBossSquadPanel : MonoBehaviour
{
    public LayoutGroup squadLayout;
    public GameObject squadGridItemPrefab;

    public void Populate()
    {
        if (squadLayout != null && squadGridItemPrefab != null)
        {
            // Remove anything that is already populating
            GameObjectUtil.DestroyChildren(squadLayout.gameObject);

            // The returned array can contain null slots, for example empty squad positions. These
            // are skipped below, so the tile count equals the number of filled slots.
            UnitItemModel[] models = SquadManager.instance.GetSquadUnitModels();

            foreach (UnitItemModel model in models)
            {
                if (model != null)
                {
                    GameObject gridItem = UIUtil.AddChild(squadLayout.gameObject, squadGridItemPrefab);
                    ExperientialItemGridItem experientialGridItem = gridItem.GetComponent<ExperientialItemGridItem>();
                    experientialGridItem.Populate(model);
                    experientialGridItem.isAddable = false;
                    experientialGridItem.isRemoveable = false;
                    // Callback mode sends clicks to clickListeners instead of the tile's own
                    // action, which lets this panel decide what a click does.
                    experientialGridItem.clickAction = ExperientialItemGridItem.Action.Callback;
                    experientialGridItem.clickListeners += OnSquadGridItemClick;
                }
            }
        }
    }

    /// <summary>
    /// The clicked tile is ignored: every squad tile leads to the same squad dialog, stacked on top
    /// of the current one.
    /// </summary>
    void OnSquadGridItemClick(ExperientialItemGridItem gridItem)
    {
        // Let's go to the Squad tab
        DialogManager.instance.StackDialog<SquadDialog>();
    }
}
