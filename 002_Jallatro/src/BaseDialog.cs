/*
 * Drives a UI dialog's lifecycle. Show plays an open or unstack tween, or calls the matching
 * completion hook at once. Hide slides the dialog off screen, and Back or Close notify
 * DialogManager before shrinking and destroying the dialog's root. When a BaseDialogFrame is
 * attached, title, button and spinner calls go to it, and the frame's GameObject becomes the root
 * that is tweened, faded and destroyed. Guard flags with matching lists let callers disable
 * interactive or vertically scrolling children and later restore exactly the ones that were
 * changed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Jallatro.Helpers;
using Jallatro.Utils;

/**
 * Creates the main dialog window with a title and content panel.
 */
public class BaseDialog : MonoBehaviour
{
	//--Constants----------------------------
	private const float TWEEN_TIME = 0.3f;
	/// <summary>
	/// Applied in Start to every ScrollRect under the root when mobile controls are not in use.
	/// </summary>
	private const float WEB_SCROLL_SENSITIVITY = 10.0f;

	//--Properties---------------------------
	public bool tweenDisabled = true;
	public BaseDialogFrame frame 
	{ 
		get { return m_frame; } 
		set { m_frame = value; }
	}
	public bool modal 
	{ 
		get { return m_modal; } 
		set {  m_modal = value; } 
	}
	public GameObject dialogRoot 
	{ 
		// The frame wraps this dialog when present, so tweens, fading, component searches and
		// Destroy act on the whole window rather than only the inner content.
		get { return (m_frame != null) ? m_frame.gameObject : gameObject; }
	}
	public bool areSelectableComponentsDisabled { get { return m_areSelectableComponentsDisabled; } }
	public bool areScrollableComponentsDisabled { get { return m_areScrollableComponentsDisabled; } }

	//--Fields-------------------------------
	public bool containsAnimations;
	public GameObject framePrefab;
	public Text titleText;
	public Button acceptButton;
	public Text acceptButtonText;
	public Button backButton;
	public Button closeButton;

	protected BaseDialogFrame m_frame;
	/// <summary>
	/// Set by OnUnstack(true) and passed to DialogManager.UnstackDialog when Back runs.
	/// </summary>
	protected bool m_refreshDialogOnBack;
	protected bool m_modal;
    /// <summary>
    /// Grey marks the accept text as disabled, and SetAcceptButtonInteractable also uses it to tell
    /// whether the current color is a real enabled color.
    /// </summary>
    protected Color m_disabledButtonTextColor = Color.grey;
    protected Color m_startingAcceptButtonTextColor;
	/// <summary>
	/// Each guard flag has a list of exactly the components that were switched off, so re-enabling
	/// restores only those and leaves components that were already disabled as they were.
	/// </summary>
	private bool m_areSelectableComponentsDisabled;
	private List<Selectable> m_disabledSelectableComponents;
	private bool m_areScrollableComponentsDisabled;
	private List<ScrollRect> m_disabledScrollableComponents;

    //--Unity Methods------------------------
    protected virtual void Awake() { }

	protected virtual void Start()
	{
		// Start runs once, so only scroll views present at that moment are locked during an active
		// FTUE or get the desktop scroll sensitivity.
		if (MonoBehaviourSingleton<FTUEManager>.instance.IsAnyFTUEActive())
		{
			DisableScrollableComponents();
		}

        if (GameUtil.IsUsingMobileControls() == false)
        {
            SetScrollSensitivity(WEB_SCROLL_SENSITIVITY);
        }
    }

    //--API----------------------------------
    public virtual string GetDefaultTitleText()
    {
        // The key is built from the runtime type name with the given prefix, so each subclass gets
        // its own title entry.
        return LocalizationHelper.Instance.GetPrefixedText(GetType().ToString(), "DialogTitle_");
    }

    public virtual void OnAcceptButtonClick()
    {
        LogManager.instance.Breadcrumb(GetType().Name + ":OnAcceptButtonClick");
        Close();
    }

    public virtual void OnBackButtonClick()
    {
        LogManager.instance.Breadcrumb(GetType().Name + ":OnBackButtonClick");
        Back();
    }

    public virtual void OnCloseButtonClick()
    {
        LogManager.instance.Breadcrumb(GetType().Name + ":OnCloseButtonClick");
        // A modal dialog ignores close clicks, but Close can still be reached through the accept
        // button or a direct call.
        if (!m_modal)
            Close();
    }

    public virtual void OnUnstack(bool refreshDialog=false)
    {
        // This only ever sets the flag, so once a refresh is requested the next Back passes it to
        // DialogManager.
        if (refreshDialog)
        {
            m_refreshDialogOnBack = true;
        }
    }

    //--Helpers------------------------------
    private void CheckForHelperText()
    {
        if (m_frame != null && m_frame.helpButton)
        {
            var showHelper = LocalizationHelper.Instance.HasPrefixedText(GetType().ToString(), "DialogHelp_");
            m_frame.helpButton.gameObject.SetActive(showHelper);
        }
    }

    //--Transitions--------------------------
    public virtual void Show(bool isUnstacking=false)
	{
		LogManager.instance.Breadcrumb(GetType().Name + ":Show:" + isUnstacking);
		PlayMakerUtil.SendGlobalEvent("DIALOG_SHOWING");
		SetActive(true);
		CheckForHelperText();

		// The tween path needs both a capable device and tweening enabled; otherwise the matching
		// completion hook fires synchronously.
		if (!QualitySettingsUtil.IsLowEndDevice() && !tweenDisabled)
		{
			SetPreviewPanelsActive(true);
			
			RectTransform rect = dialogRoot.GetComponent<RectTransform>();
			if (rect)
			{
				// If we are unstacking a dialog, set up the tween different than if we are adding a new dialog.
				if (isUnstacking)
				{
					// Returning from the stack slides the root back to the origin, undoing the
					// offscreen move made by Hide.
					LeanTween.move(rect, Vector3.zero, TWEEN_TIME).setOnComplete(OnUnstacked).setEase(LeanTweenType.easeOutExpo).setUseEstimatedTime(true);
				}
				else
				{
					// A new dialog starts at half size and grows to full size, for example from
					// scale 0.5 to 1 over 0.3 seconds, then OnOpened fires.
					rect.localScale = Vector3.one / 2.0f;
					LeanTween.scale(rect, Vector3.one, TWEEN_TIME).setOnComplete(OnOpened).setEase(LeanTweenType.easeOutExpo).setUseEstimatedTime(true);

				}
				// Fades the root's CanvasGroup alpha from 0 to 1 alongside the move or scale;
				// estimated time keeps the tween independent of Time.timeScale.
				LeanTween.value(dialogRoot, UpdateCanvasGroup, 0.0f, 1.0f, TWEEN_TIME).setEase(LeanTweenType.easeOutExpo).setUseEstimatedTime(true);
			}
		}
		else
		{
			if (isUnstacking)
			{
				OnUnstacked();
			}
			else
			{
				OnOpened();
			}
		}
	}

	protected virtual void OnUnstacked()
	{
		PlayMakerUtil.SendGlobalEvent("DIALOG_UNSTACKED");
	}

	protected virtual void OnOpened()
	{
		PlayMakerUtil.SendGlobalEvent("DIALOG_OPENED");
	}

	public virtual void Hide()
	{
		if (!QualitySettingsUtil.IsLowEndDevice() && !tweenDisabled)
		{
			SetPreviewPanelsActive(false);
			
			RectTransform rect = dialogRoot.GetComponent<RectTransform>();
			if (rect)
			{
				// Slides the root 900 units to the left while fading it out; OnHidden then
				// deactivates it but does not destroy it, so a later Show can bring it back.
				LeanTween.move(rect, new Vector3(-900, 0, 0), TWEEN_TIME).setOnComplete(OnHidden).setEase(LeanTweenType.easeOutExpo).setUseEstimatedTime(true);
				LeanTween.value(dialogRoot, UpdateCanvasGroup, 1.0f, 0.0f, TWEEN_TIME).setUseEstimatedTime(true);
			}
		}
		else
		{
			OnHidden();
		}
	}

	protected virtual void OnHidden()
	{
		SetActive(false);
	}

	public void Back()
	{
		PlayMakerUtil.SendGlobalEvent("DIALOG_CLOSED");
		// DialogManager is notified before any tween starts, and the pending refresh flag is
		// passed along.
		DialogManager.instance.UnstackDialog(m_refreshDialogOnBack);
		DialogManager.instance.OnDialogClose(this);
		
		if (!tweenDisabled)
		{
			SetPreviewPanelsActive(false);
			
			RectTransform rect = dialogRoot.GetComponent<RectTransform>();
			if (rect)
			{
				LeanTween.scale(rect, Vector3.one / 2.0f, TWEEN_TIME).setEase(LeanTweenType.easeOutExpo).setOnComplete(OnBacked).setUseEstimatedTime(true);
				// Moving to the first sibling draws the closing root behind the other UI under the
				// same parent while it shrinks and fades.
				rect.SetAsFirstSibling();

				LeanTween.value(dialogRoot, UpdateCanvasGroup, 1.0f, 0.0f, TWEEN_TIME).setUseEstimatedTime(true);
			}
		}
		else
		{
			OnBacked();
		}
	}

	protected virtual void OnBacked()
	{
		if (dialogRoot)
		{
			// Destroying dialogRoot removes the frame together with this dialog when one is
			// attached.
			Destroy(dialogRoot);
		}
	}

	public virtual void Close()
	{
		PlayMakerUtil.SendGlobalEvent("DIALOG_CLOSED");
		DialogManager.instance.OnDialogClose(this);
		// Unlike Back, Close clears the dialog stack for this dialog rather than unstacking one
		// level.
		DialogManager.instance.ClearDialogStack(this);

		if (!tweenDisabled)
		{
			SetPreviewPanelsActive(false);
			
			RectTransform rect = dialogRoot.GetComponent<RectTransform>();
			if (rect)
			{
				LeanTween.scale(rect, Vector3.one / 2.0f, TWEEN_TIME).setEase(LeanTweenType.easeOutExpo).setOnComplete(OnClosed).setUseEstimatedTime(true);;
				rect.SetAsFirstSibling();
				LeanTween.value(dialogRoot, UpdateCanvasGroup, 1.0f, 0.0f, TWEEN_TIME).setUseEstimatedTime(true);
			}
		}
		else
		{
			OnClosed();
		}
	}

    protected virtual void OnClosed()
    {
        if (dialogRoot)
        {
            Destroy(dialogRoot);
        }
    }

	//--Helper Methods-----------------------
	public void SetActive(bool value)
	{
		// Unity throws MissingReferenceException when the frame or this object has already been
		// destroyed, and the call is then ignored.
		try
		{
			// The frame is toggled first, so a framed dialog's whole window shows or hides with
			// it.
			if (frame != null)
			{
				frame.gameObject.SetActive(value);
			}
			
			if (gameObject != null)
			{
				gameObject.SetActive(value);
			}
		}
		catch (MissingReferenceException)
		{
		}
	}

	public void SetTitleText(string title)
	{
		// The frame's title takes priority; the dialog's own titleText is used only when no frame
		// is attached.
		if (m_frame)
		{
			m_frame.SetTitleText(title);
		}
		else if (titleText)
		{
			titleText.text = title;
		}
	}

	public void OnHelpButtonClick()
	{
		var title = LocalizationHelper.Instance.GetPrefixedText(GetType().ToString(), "DialogTitle_");
		var message = LocalizationHelper.Instance.GetPrefixedText(GetType().ToString(), "DialogHelp_");
        // The alert title joins the dialog's localized title and the shared help text with a
        // space.
        DialogHelper.DisplayAlert(title + " " + LocalizationHelper.Instance.GetText("BaseDialog_Help"), message, null, false);
    }

    public void SetAcceptButtonText(string value)
    {
        if (acceptButtonText)
            acceptButtonText.text = value;
    }

    public void SetAcceptButtonActive(bool active)
    {
        if (acceptButton)
            acceptButton.gameObject.SetActive(active);
    }

    /// <summary>
    /// Uses the same frame-first routing as SetTitleText, as do the interactable and close-button
    /// setters below.
    /// </summary>
    public void SetBackButtonActive(bool active)
    {
        if (m_frame)
            m_frame.SetBackButtonActive(active);
        else if (backButton)
            backButton.gameObject.SetActive(active);
    }

    public virtual void SetAcceptButtonInteractable(bool interactable)
    {
        if (acceptButton)
            acceptButton.interactable = interactable;

        if (acceptButtonText)
        {
            // look for color changes, reset m_startingAcceptButtonTextColor if current and starting text colors do not match
            if (acceptButtonText.color != m_disabledButtonTextColor)
            {
                m_startingAcceptButtonTextColor = acceptButtonText.color;
            }

            acceptButtonText.color = interactable ? m_startingAcceptButtonTextColor : m_disabledButtonTextColor;
        }
    }

    public virtual void SetBackButtonInteractable(bool interactable)
    {
        if (m_frame)
            m_frame.SetBackButtonInteractable(interactable);
        else if (backButton)
            backButton.interactable = interactable;
    }

    public void SetCloseButtonActive(bool active)
    {
        if (m_frame)
            m_frame.SetCloseButtonActive(active);
        else if (closeButton)
            closeButton.gameObject.SetActive(active);
    }

    public virtual void SetCloseButtonInteractable(bool interactable)
    {
        if (m_frame)
            m_frame.SetCloseButtonInteractable(interactable);
        else if (closeButton)
            closeButton.interactable = interactable;
    }

    private void SetPreviewPanelsActive(bool value)
    {
        // The true argument includes inactive panels, so Show can switch back on panels that Hide
        // or Back turned off; the search starts at this object, not at dialogRoot.
        GameObjectPreviewPanel[] previewPanels = gameObject.GetComponentsInChildren<GameObjectPreviewPanel>(true);
        foreach (GameObjectPreviewPanel previewPanel in previewPanels)
        {
            previewPanel.gameObject.SetActive(value);
        }
    }

    public void SetSpinnerActive(bool value)
    {
        // Only framed dialogs have a spinner; without a frame nothing happens.
        if (m_frame)
			m_frame.SetSpinnerActive(value);
    }

    public void DisableAllSelectableComponents(bool disableBackAndCloseButtons=true, bool showSpinner=true)
    {
        // A second call while disabled only warns, because a rescan would find everything already
        // off and record nothing to restore.
        if (!m_areSelectableComponentsDisabled)
        {
            m_areSelectableComponentsDisabled = true;
            if (m_disabledSelectableComponents == null)
            {
                m_disabledSelectableComponents = new List<Selectable>();
            }
            Selectable[] selectableComponents = dialogRoot.GetComponentsInChildren<Selectable>();
            foreach (Selectable selectableComponent in selectableComponents)
            {
                //Ignore Back and Close Buttons
                bool shouldIgnoreButton = false;
                if (!disableBackAndCloseButtons)
                {
                    // Both the dialog's own buttons and the frame's buttons are matched, since
                    // either may be the live ones.
                    if (selectableComponent == backButton || (m_frame && selectableComponent == m_frame.backButton))
                    {
                        shouldIgnoreButton = true;
                    }
                    else if (selectableComponent == closeButton || (m_frame && selectableComponent == m_frame.closeButton))
                    {
                        shouldIgnoreButton = true;
                    }
                }
                
                // shouldIgnoreButton can only be true when the flag is false, so this just skips
                // the ignored back or close buttons.
                if (disableBackAndCloseButtons || !shouldIgnoreButton)
                {
                    // Only components that are interactable now are recorded, so anything already
                    // disabled stays disabled on re-enable.
                    if (selectableComponent.interactable)
                    {
                        if (selectableComponent == acceptButton)
                        {
                            // The accept button goes through SetAcceptButtonInteractable so that
                            // its text also turns grey.
                            SetAcceptButtonInteractable(false);
                        }
                        else
                        {
                            selectableComponent.interactable = false;
                        }

                        m_disabledSelectableComponents.Add(selectableComponent);
                    }
                }
            }
            
            if (showSpinner)
            {
                SetSpinnerActive(true);
            }
        }
        else
        {
            Debug.LogWarning("Selectable components are already disabled.");
        }
    }

    public void ReenableSelectableComponents()
    {
        // The list is created on the first disable, so calling this before any disable only warns.
        if (m_areSelectableComponentsDisabled && m_disabledSelectableComponents != null)
        {
            m_areSelectableComponentsDisabled = false;
            foreach (Selectable selectableComponent in m_disabledSelectableComponents)
            {
                // Components destroyed in the meantime compare equal to null in Unity and are
                // skipped.
                if (selectableComponent!=null)
                {
                    if (selectableComponent == acceptButton)
                    {
                        SetAcceptButtonInteractable(true);
                    }
                    else
                    {
                        selectableComponent.interactable = true;
                    }
                }
            }
            m_disabledSelectableComponents.Clear();

            // The spinner is hidden even when the disable call did not show it.
            SetSpinnerActive(false);
        }
        else
        {
            Debug.LogWarning("Selectable components were not disabled.");
        }
    }

    public void DisableScrollableComponents()
    {
        if (!m_areScrollableComponentsDisabled)
        {
            m_areScrollableComponentsDisabled = true;
            if (m_disabledScrollableComponents == null)
            {
                m_disabledScrollableComponents = new List<ScrollRect>();
            }
            ScrollRect[] scrollableComponents = dialogRoot.GetComponentsInChildren<ScrollRect>();
            foreach (ScrollRect scrollableComponent in scrollableComponents)
            {
                // Only vertical scrolling is turned off and recorded; horizontal scrolling is left
                // untouched.
                if (scrollableComponent.vertical)
                {
                    scrollableComponent.vertical = false;
                    m_disabledScrollableComponents.Add(scrollableComponent);
                }
            }
        }
        else
        {
            Debug.LogWarning("Scrollable components are already disabled.");
        }
    }
	
	public void ReenableScrollableComponents()
    {
        if (m_areScrollableComponentsDisabled && m_disabledScrollableComponents != null)
        {
            m_areScrollableComponentsDisabled = false;
            foreach (ScrollRect scrollableComponent in m_disabledScrollableComponents)
            {
                scrollableComponent.vertical = true;
            }
            m_disabledScrollableComponents.Clear();
        }
        else
        {
            Debug.LogWarning("Scrollable components were not disabled.");
        }
    }

	private void SetScrollSensitivity(float sensitivityValue)
	{
		ScrollRect[] scrollableComponents = dialogRoot.GetComponentsInChildren<ScrollRect>();
		foreach (ScrollRect scrollableComponent in scrollableComponents)
		{
			scrollableComponent.scrollSensitivity = sensitivityValue;
		}
	}

	private void UpdateCanvasGroup(float tweenValue)
	{
		// Callback for the LeanTween.value fades. The CanvasGroup is looked up on every update,
		// and dialogs without one simply skip fading.
		CanvasGroup canvasGroup = dialogRoot.GetComponent<CanvasGroup>();
		if (canvasGroup)
		{
			canvasGroup.alpha = tweenValue;
		}
	}
}
