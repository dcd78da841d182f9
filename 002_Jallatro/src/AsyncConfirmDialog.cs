/*
 * A confirm dialog whose Accept button passes the dialog to a callback. Before the call it can
 * show a spinner and it disables the Accept and Close buttons, so the callback owner can finish
 * async work and then close or restore the dialog.
 */
using UnityEngine;
using UnityEngine.UI;

public class AsyncConfirmDialog : ConfirmDialog {
	// ****************************************
	// Public Variables
	// ****************************************
	public GameObject Spinner;
	public UnityEngine.Events.UnityAction<AsyncConfirmDialog> onAcceptClick;
	public bool showSpinner = true;

	// ****************************************
	// Public Methods
	// ****************************************
	protected override void Start () {
		base.Start();
	}

	/* OnAcceptButtonClick
	 * - called when user clicks the Accept button
	 */
	public override void OnAcceptButtonClick() {
		// With no callback assigned, clicking Accept does nothing at all, and the base confirm
		// behavior is not run.
		if (onAcceptClick != null) {
			Spinner.SetActive(showSpinner);
			acceptButton.interactable = false;
			closeButton.interactable = false;
			onAcceptClick.Invoke(this);
		}
	}
}
