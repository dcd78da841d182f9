/*
 * Opens stacked dialogs through DialogManager, fills them with caller-supplied or localized text
 * and callbacks, and returns the dialog so callers can adjust it further. Each Display method
 * first asks the manager for a dialog of the wanted type and populates it only when one comes
 * back, so a falsy result is passed back unchanged. The error path instead instantiates an error
 * panel asset, and when that asset cannot be created it blocks the application with the message.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

using Jallatro.Helpers;

public class DialogHelper
{ 
    public DialogHelper()
	{
	
	}

    /// <summary>
    /// Returns whatever StackDialog gave; when that is falsy nothing is populated, so callers
    /// should check the result before using it.
    /// </summary>
    public static AlertDialog DisplayAlert(string title, string message, UnityAction onClose = null, bool useMulticase = false)
    {
        AlertDialog alert = DialogManager.instance.StackDialog<AlertDialog>();

        if(alert)
        {
            alert.Populate(title, message, onClose, useMulticase);
        }

        return alert;
    }
    
    /// <summary>
    /// Builds the title and message from one key by adding the AlertTitle_ and AlertMessage_
    /// prefixes, applies the same replacements to both, then delegates to the text overload.
    /// </summary>
    public static AlertDialog DisplayAlert(string key, Dictionary<string, string> replacements = null, UnityAction onClose = null, bool useMulticase = false)
    {
        string title = LocalizationHelper.Instance.GetPrefixedText(key, "AlertTitle_", replacements);
        string message = LocalizationHelper.Instance.GetPrefixedText(key, "AlertMessage_", replacements);

        return DisplayAlert(title, message, onClose, useMulticase);
    }
    
    public static ConfirmDialog DisplayConfirm(string confirmTitle, string confirmMessage, UnityAction onAcceptCallback, UnityAction onCancelCallback = null, Sprite acceptSprite = null, Sprite cancelSprite = null, string acceptLabel = "Accept", string cancelLabel = "Cancel")
    {
        ConfirmDialog dialog = DialogManager.instance.StackDialog<ConfirmDialog>();

        if(!dialog)
        {
            return dialog;
        }

        dialog.confirmMessage = confirmMessage;
        dialog.SetTitleText(confirmTitle);
        dialog.onAccept = onAcceptCallback;
        dialog.onCancel = onCancelCallback;
        dialog.acceptSprite = acceptSprite;
        dialog.cancelSprite = cancelSprite;
        // Only the default label is localized and any other label is shown as given, so a caller
        // who passes "Accept" explicitly also gets the localized text.
        dialog.acceptLabel = acceptLabel.Equals("Accept") ? LocalizationHelper.Instance.GetText("Accept") : acceptLabel;
        dialog.cancelLabel = cancelLabel.Equals("Cancel") ? LocalizationHelper.Instance.GetText("Cancel") : cancelLabel;

        return dialog;
    }

    public static AsyncConfirmDialog DisplayAsyncConfirm(string confirmTitle, string confirmMessage, UnityAction<AsyncConfirmDialog> onAcceptCallback, UnityAction onCancelCallback = null, Sprite acceptSprite = null, Sprite cancelSprite = null, string acceptLabel = "Accept", string cancelLabel = "Cancel", bool showSpinner = true)
    {
        AsyncConfirmDialog dialog = DialogManager.instance.StackDialog<AsyncConfirmDialog>();

        if(!dialog)
        {
            return dialog;
        }

        dialog.confirmMessage = confirmMessage;
        dialog.SetTitleText(confirmTitle);
        dialog.onAcceptClick = onAcceptCallback;
        dialog.onCancel = onCancelCallback;
        dialog.acceptSprite = acceptSprite;
        dialog.cancelSprite = cancelSprite;
        // Unlike DisplayConfirm, the labels here are assigned as given, with no localization of
        // the defaults.
        dialog.acceptLabel = acceptLabel;
        dialog.cancelLabel = cancelLabel;
        dialog.showSpinner = showSpinner;

        return dialog;
    }
	public static void DisplayErrorDialog(string message)
	{
		GameObject errorPanelObj = UltraAssetManager.Instantiate("gui/ErrorPanel");
		
		if(errorPanelObj != null)
		{
			ErrorPanel errorPanel = errorPanelObj.GetComponent<ErrorPanel>();
			
			// Population is skipped without notice when the panel lacks its ErrorPanel component
			// or that component has no dialog reference.
			if(errorPanel && errorPanel.errorDialog)
			{
				errorPanel.errorDialog.Populate(message);
			}
		}
		else
		{
			// When the panel asset cannot be instantiated, the message still reaches the user
			// through the application block.
			UltraLoadManager.instance.BlockApplication(message);
		}
	}
}
