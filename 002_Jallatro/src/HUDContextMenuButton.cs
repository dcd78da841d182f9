/*
 * A context menu button whose behaviour comes entirely from a helper object, keyed by this
 * GameObject's name. Setting the helper refreshes the icon, text and interactable state. A
 * repeating once-per-second poll then keeps the interactable state and notification dot current.
 * The static currentButton works as a gate so that only the first click is handled until
 * HUDContextMenu.Update clears it. Instantiate creates a button from a prefab, names it, and
 * assigns its helper and background style.
 */
using UnityEngine;
using UnityEngine.UI;
using Jallatro.Helpers;
using Jallatro.Utils;

public class HUDContextMenuButton : MonoBehaviour 
{
    /// <summary>
    /// Shared across all buttons. While it is non-null, OnClick on any button does nothing.
    /// </summary>
    public static HUDContextMenuButton currentButton;

    public Button button;
    public Image icon;
    public Text text;
    public Image normalBackground;
    public Image purpleBackground;

    /// <summary>
    /// Every helper call passes gameObject.name, so one helper can serve several buttons told apart
    /// by their names.
    /// </summary>
    IHUDContextMenuButtonHelper m_helper;

	/** MonoBehaviour methods **/
    protected void Start()
    {
        // First runs immediately and then every second while the object is active, so the enabled
        // state and the red dot can lag behind a change by up to a second.
        InvokeRepeating("UpdateOncePerSecond", 0.0f, 1.0f);
    }

    /** Update methods **/
    protected void UpdateOncePerSecond()
    {
        UpdateButtonInteractable();
        UpdateRedDot();
    }

    protected void UpdateButtonInteractable()
    {
        if (button && m_helper != null)
            button.interactable = m_helper.IsContextMenuButtonEnabled(gameObject.name);
    }

    protected void UpdateRedDot()
    {
        if (button && m_helper != null)
            UIUtil.SetNotificationDotVisibility(gameObject, m_helper.ShouldShowRedDot(gameObject.name));
    }

    protected void UpdateIcon()
    {
        if (icon && m_helper != null)
            icon.sprite = SpriteHelper.instance.GetButtonIcon(m_helper.GetContextMenuButtonIconName(gameObject.name));
    }

    protected void UpdateText()
    {
        if (text && m_helper != null)
            text.text = m_helper.GetContextMenuButtonText(gameObject.name);
    }
    
    public void OnClick()
    {
        // Only the first click passes the gate. The gate is set even when there is no helper, so
        // that click is swallowed until HUDContextMenu.Update clears it.
        if (currentButton == null)
        {
            currentButton = this;

            if (m_helper != null)
            {
                // The global PlayMaker event fires before the helper handles the click, so
                // listeners of that event run first.
                PlayMakerUtil.SendGlobalEvent("HUD_CONTEXT_MENU_BUTTON_CLICK");
                m_helper.OnContextMenuButtonClick(this.gameObject.name);
            }
        }
    }

    public IHUDContextMenuButtonHelper helper
    {
        get
        {
            return m_helper;
        }

        // Reassigning the same helper does nothing. On a change, the red dot is not refreshed here
        // and waits for the next once-per-second poll.
        set
        {
            if (m_helper != value)
            {
                m_helper = value;

                UpdateButtonInteractable();
                UpdateIcon();
                UpdateText();
            }
        }
    }

    /// <summary>
    /// Write-only. Shows the purple background when true and the normal one when false, so exactly
    /// one is active when both are assigned.
    /// </summary>
    public bool highlightBackground
    {
        set
        {
            if (normalBackground)
                normalBackground.gameObject.SetActive(!value);

            if (purpleBackground)
                purpleBackground.gameObject.SetActive(value);
        }
    }

    /// <summary>
    /// Returns null when the prefab at the fixed resource path fails to instantiate or lacks this
    /// component.
    /// </summary>
    public static HUDContextMenuButton Instantiate(IHUDContextMenuButtonHelper helper, string buttonName = null, bool highlight = false)
    {
        HUDContextMenuButton newButton = null;

        GameObject instantiatedButton = GameObjectUtil.InstantiateGameObject("gui/hud/HUDContextMenuButton");
        if (instantiatedButton != null)
        {
            if (!string.IsNullOrEmpty(buttonName))
                instantiatedButton.name = buttonName;

            newButton = instantiatedButton.GetComponent<HUDContextMenuButton>();
            if (newButton != null)
            {
                newButton.helper = helper;
                newButton.highlightBackground = highlight;
            }
        }
        
        return newButton;
    }
}
