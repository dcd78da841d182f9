/*
 * Builds a vertical menu of GenericListItem rows from a prefab, one AddItem call per row, and
 * resizes the layout by hand to fit them. The rows are kept in m_items so that unstacking the
 * dialog can re-run each row's notification dot checks. Awake clears any children left in the
 * layout and resets type to None, so callers set type after the dialog is created.
 */
using System.Collections.Generic;
using Jallatro.Utils;
using UnityEngine;
using UnityEngine.UI;

public class GenericListDialog : BaseDialog
{
    public enum GenericListDialogType
    {
        None,
        Units,
        Equipment,
        More,
        Quests,
        Social,
        Shop
    }

    public GenericListDialogType type;
    public VerticalLayoutGroup listLayout;
    public GameObject listItemPrefab;

    /// <summary>
    /// Every row object added, in order. Its count drives the height calculation in AddItem.
    /// </summary>
    private List<GameObject> m_items = new List<GameObject>();

    protected override void Awake()
    {
        base.Awake();
        ClearItems();
        type = GenericListDialogType.None;
    }

    protected void ClearItems()
    {
        if (listLayout)
        {
            GameObjectUtil.DestroyChildren(listLayout.gameObject);
        }
    }

    /// <summary>
    /// Re-runs each row's dot callbacks whenever the dialog is unstacked. The null check skips rows
    /// that have been destroyed.
    /// </summary>
    public override void OnUnstack(bool refreshDialog = false)
    {
        base.OnUnstack(refreshDialog);

        if (m_items != null)
        {
            foreach (var item in m_items)
            {
                if (item != null)
                {
                    var generic = GameObjectUtil.GetComponent<GenericListItem>(item, false);
                    if (generic != null)
                    {
                        generic.OnUnstack(refreshDialog);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns null when the layout or prefab is missing, or when the row lacks a GenericListItem.
    /// In that last case the row object is still counted in m_items. The callback is attached to
    /// the row's own Button, if it has one.
    /// </summary>
    public GenericListItem AddItem(string listItemType, string iconPath, UnityEngine.Events.UnityAction callback, bool highlight = false, System.Func<bool> checkForRedDotCallback = null, System.Func<bool> checkForGreenDotCallback = null, System.Func<bool> checkForYellowDotCallback = null, bool useAlternativeBackground = false)
    {
        GenericListItem listItem = null;
        if (listLayout && listItemPrefab)
        {
            GameObject obj = UIUtil.AddChild(listLayout.gameObject, listItemPrefab);
            m_items.Add(obj);
            obj.name = listItemType;
            listItem = GameObjectUtil.GetComponent<GenericListItem>(obj, false);
            if (listItem)
            {
                listItem.Populate(listItemType, iconPath, highlight, checkForRedDotCallback, checkForGreenDotCallback, checkForYellowDotCallback, useAlternativeBackground);

                if (callback != null)
                {
                    Button button = listItem.GetComponent<Button>();
                    if (button)
                    {
                        button.onClick.AddListener(callback);
                    }
                }

                RectTransform objectRectTransform = obj.GetComponent<RectTransform>();
                RectTransform listRectTransform = listLayout.gameObject.GetComponent<RectTransform>();
                // Assumes every row has the new row's height. Example: 3 rows of 80, spacing 10
                // and padding 20 top and bottom give 240 + 20 + 40 = 300.
                float listHeight = m_items.Count * objectRectTransform.sizeDelta.y + (m_items.Count - 1) * listLayout.spacing + listLayout.padding.top + listLayout.padding.bottom;
                listRectTransform.sizeDelta = new Vector2(listRectTransform.sizeDelta.x, listHeight);
            }
        }
        return listItem;
    }
}
