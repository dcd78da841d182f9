/*
 * Drives a HUD context menu that shows an icon, a title, a subtitle, an optional progress bar and
 * a grid of HUDContextMenuButton objects. Populate either takes explicit icon and text values or
 * derives them from a selected GameObject's name and item stats. Both versions then move the given
 * buttons into the grid. Each frame, Update clears the static HUDContextMenuButton.currentButton,
 * which reopens the one-click gate that the buttons close when clicked.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Jallatro.Helpers;
using Jallatro.Utils;

public class HUDContextMenu : MonoBehaviour
{
    public Image iconImage;
    public Text mainText;
    public Text subText;
    public ProgressBarBehaviour progressBar;
    public GridLayoutGroup buttonGrid;

    /// <summary>
    /// Holds the same button list passed to Populate. The buttons are reparented into the grid, not
    /// copied.
    /// </summary>
    protected List<HUDContextMenuButton> m_buttons;
    /// <summary>
    /// Set only by the GameObject overload of Populate. The explicit-values overload and
    /// ClearSelectedItem reset it to null.
    /// </summary>
    protected GameObject m_selectedItem;

    private bool m_progressBarHidden;
    
    /** MonoBehavior Methods **/
    protected void Awake()
    {
        // The backing field starts as false, so assigning true here counts as a change and hides
        // the progress bar. Without this line the bar would stay visible until something set the
        // property.
        progressBarHidden = true;
    }

    protected void Update()
    {
        // Resets the click gate set in HUDContextMenuButton.OnClick, so after this frame another
        // button click can go through.
        if (HUDContextMenuButton.currentButton)
        {
            HUDContextMenuButton.currentButton = null;
        }
    }

    public GameObject selectedItem
    {
        get
        {
            return m_selectedItem;
        }
    }

    public void ClearSelectedItem()
    {
        m_selectedItem = null;
    }

    public void Populate(List<HUDContextMenuButton> buttons, Sprite iconSprite, string mainTextValue, string subTextValue = "")
    {
        m_selectedItem = null;

        if (iconImage)
            iconImage.sprite = iconSprite;

        if (mainText)
            mainText.text = mainTextValue;

        if (subText)
            subText.text = subTextValue;

        PopulateButtons(buttons);
    }

    public void Populate(List<HUDContextMenuButton> buttons, GameObject selectedItem)
    {
        m_selectedItem = selectedItem;

        if (iconImage)
            iconImage.sprite = (m_selectedItem) ? SpriteHelper.instance.GetItemIcon(m_selectedItem.name) : null;

        if (mainText)
            mainText.text = (m_selectedItem) ? LocalizationHelper.Instance.GetItemName(m_selectedItem.name) : string.Empty;

        if (subText)
        {
            ItemStats itemStats = ItemUtil.GetItemStats(m_selectedItem, true);
            // A level line appears only for items whose stats have a fixed level above 0.
            // Otherwise the subtitle is empty.
            subText.text = (itemStats != null && itemStats.FixedLevel > 0) ? LocalizationHelper.Instance.GetText("Level", new Dictionary<string, string>() { {"level", itemStats.FixedLevel.ToString()}}) : string.Empty;
        }

        PopulateButtons(buttons);
    }

    void PopulateButtons(List<HUDContextMenuButton> buttons)
    {
        m_buttons = buttons;

        if (buttonGrid)
        {
            GameObjectUtil.DestroyChildren(buttonGrid.gameObject);

            if (m_buttons != null)
            {
                foreach (HUDContextMenuButton button in m_buttons)
                {
                    // Passing false keeps local position, rotation and scale rather than world
                    // values, so the grid layout places each button in its own space.
                    button.transform.SetParent(buttonGrid.transform, false);
                }

                // Resizes the grid to fit the button count after all the buttons are attached.
                UIUtil.FitGridToContents(buttonGrid, m_buttons.Count);
            }
        }
    }

    //only update progress bar when unhidden. 
    public bool progressBarHidden
    {
        get
        {
            return m_progressBarHidden;
        }

        set
        {
            // Acts only on a real change, so setting the same value again does not toggle the
            // bar's component or GameObject.
            if (m_progressBarHidden != value)
            {
                m_progressBarHidden = value;

                if (progressBar != null)
                {
                    progressBar.enabled = !m_progressBarHidden;
                    progressBar.gameObject.SetActive(!m_progressBarHidden);
                }
            }
        }
    }
}
