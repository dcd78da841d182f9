using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class ConfirmDialog : BaseDialog {

	public Text confirmText;										// text to be displayed on the confirm dialog

    public Image confirmAcceptImage;
    public Image confirmCancelImage;
    [HideInInspector]
    public Sprite acceptSprite;
    [HideInInspector]
    public Sprite cancelSprite;

    [HideInInspector]
	public UnityAction onAccept;									// callback for when player clicks accept
	[HideInInspector]
	public UnityAction onCancel;									// callback for when player clicks cancel

	[HideInInspector]
	public string confirmMessage = "Confirm message not defined"; 	// the message to be displayed when the confirm dialog is shown
	[HideInInspector]
	public string acceptLabel = "OK"; 								// the label on the accept button
	[HideInInspector]
	public string cancelLabel = "Cancel"; 							// the label on the cancel button

	/// <summary>
	/// Start this instance.
	/// </summary>
	protected override void Start () {
		base.Start();

		// set up confirm window labels
		if(confirmText) {
			confirmText.text = confirmMessage;
		}

        if (acceptButton) {
            acceptButton.GetComponentInChildren<Text>().text = acceptLabel;
        }
        if (confirmAcceptImage && acceptSprite != null) {
            confirmAcceptImage.sprite = acceptSprite;
        }

        if (closeButton) {
            closeButton.GetComponentInChildren<Text>().text = cancelLabel;
        }
        if (confirmCancelImage && cancelSprite != null) {
            confirmCancelImage.sprite = cancelSprite;
        }
    }

    /// <summary>
    /// Raises the accept button click event.
    /// </summary>
    public override void OnAcceptButtonClick() {
		OnBackButtonClick();

		if(onAccept != null){
			onAccept.Invoke();
		}
	}

	/// <summary>
	/// Raises the close button click event.
	/// </summary>
	public override void OnCloseButtonClick() {
		OnBackButtonClick();

		if(onCancel != null){
			onCancel.Invoke();
		}
	}
}
