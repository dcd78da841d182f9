/*
 * Hosts a BaseDialog inside a shared window with a title, back, close and help buttons, and a
 * spinner. Populate links the two both ways by storing the contents and setting its frame
 * back-reference, and the frame's button handlers forward clicks to those contents.
 */
using UnityEngine;
using UnityEngine.UI;
using Jallatro.Helpers;
using Jallatro.Utils;

/**
 * Generic dialog frame with a title text area and back button.
 */
public class BaseDialogFrame : MonoBehaviour
{
	//--Properties-----------------------
	public BaseDialog contents { get { return m_contents; } }

	//--Fields---------------------------
	public Text titleText;
	public Button backButton;
	public Button closeButton;
	public Button helpButton;
	public GameObject contentPanel;
	public GameObject spinner;

	protected BaseDialog m_contents;

	//--Unity Methods--------------------
	protected virtual void Awake()
	{
		// The spinner and help button start hidden; BaseDialog later shows the help button only
		// when help text exists for its type.
		if (spinner)
			spinner.SetActive(false);

		if (helpButton)
			helpButton.gameObject.SetActive(false);
    }

	protected virtual void Start() {}

	//--API------------------------------
	public virtual void OnBackButtonClick()
	{
		if (m_contents)
			m_contents.OnBackButtonClick();
	}

	public virtual void OnHelpButtonClick()
	{
		if (m_contents)
			m_contents.OnHelpButtonClick();
	}

	public virtual void OnCloseButtonClick()
	{
		if (m_contents)
		{
			m_contents.OnCloseButtonClick();
		}
		else
		{
			// With no contents to forward to, the whole dialog stack is cleared.
			DialogManager.instance.ClearDialogStack();
		}

        // The broadcast goes out only when something listens, after the close has been handled.
        if (Messenger.HasListener("DIALOG_FRAME_CLOSED"))
        {
            Messenger.Broadcast("DIALOG_FRAME_CLOSED");
        }
	}

    public void SetTitleText(string title)
    {
        if (titleText)
        {
            titleText.text = title;
        }
        else
        {
            Debug.LogWarning("Title Text reference is null.");
        }
    }

	public void SetBackButtonActive(bool active)
	{
		if (backButton)
			backButton.gameObject.SetActive(active);
	}

	public void SetBackButtonInteractable(bool interactable)
	{
		if (backButton)
			backButton.interactable = interactable;
	}

	public void SetCloseButtonActive(bool active)
	{
		if (closeButton)
			closeButton.gameObject.SetActive(active);
	}

	public void SetCloseButtonInteractable(bool interactable)
	{
		if (closeButton)
			closeButton.interactable = interactable;
	}

	public void SetSpinnerActive(bool value)
	{
		if (spinner)
			spinner.SetActive(value);
	}

    public void Populate(BaseDialog contents)
	{
		m_contents = contents;
		if (contentPanel)
		{
			// Clearing runs before attaching, so the new contents are not among the children that
			// get cleared.
			GameObjectUtil.DestroyChildren(contentPanel);
            if (m_contents)
            {
				// The back-reference lets the dialog route title, button and spinner calls to this
				// frame and makes the frame its dialogRoot.
				m_contents.frame = this;
                UIUtil.AttachChild(contentPanel.gameObject, m_contents.gameObject);
            }

			RectTransform rect = GetComponent<RectTransform>();
			// Moves the frame to the first sibling, so it draws behind the other UI under its
			// parent.
			rect.SetAsFirstSibling();
		}
		else
        {
            Debug.LogWarning("Contents Panel reference is null.");
        }
	}
}
