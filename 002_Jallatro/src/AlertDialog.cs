using System;
using UnityEngine;
using UnityEngine.UI;

using Jallatro.Utils;
using Jallatro.Helpers;

public class AlertDialog : BaseDialog {
	// Root element for the upper case message text
	public Text uppercaseMessageText;

	// Root element for the mixed case message text
	public Text multicaseMessageText;

	// Action to call when the user dismisses the dialog
	public UnityEngine.Events.UnityAction onClose;

	public override void OnCloseButtonClick() {
		OnBackButtonClick();
		if ( onClose != null ) {
			onClose();
		}
	}

	// Initialize the dialog from the provided parameter(s)
	public void Populate( string title, string message, UnityEngine.Events.UnityAction onClose, bool useMulticase ) {
		SetTitleText( title );
		if ( uppercaseMessageText ) {
			if ( useMulticase ) {
				uppercaseMessageText.text = string.Empty;
			}
			else {
				uppercaseMessageText.text = message;
			}
		}

		if ( multicaseMessageText ) {
			if ( useMulticase ) {
				multicaseMessageText.text = message;
			}
			else {
				multicaseMessageText.text = string.Empty;
			}
		}

		this.onClose = onClose;
		SetCloseButtonInteractable( true );
	}
}
