/*
 * Switches the panel between an error dialog and a console dialog. Awake starts with the console
 * hidden and the error dialog shown, the console button swaps them, and the back button swaps them
 * back.
 */
using UnityEngine;

public class ErrorPanel : MonoBehaviour {

    public GameObject clickThroughPanel;
    public ErrorDialog errorDialog;
    public ConsoleDialog consoleDialog;

    void Awake() {
        if (consoleDialog) {
            consoleDialog.gameObject.SetActive(false);
        }
        if (errorDialog) {
            errorDialog.SetActive(true);
        }
    }

    public void OnClickThroughPanelClick() {
        // do nothing
    }

    /// <summary>
    /// Each dialog reference is null-checked, so if one dialog is left unassigned it is skipped and
    /// the other still toggles.
    /// </summary>
    public void OnErrorDialogConsoleButtonClick() {
        if (consoleDialog) {
            consoleDialog.gameObject.SetActive(true);
        }
        if (errorDialog) {
            errorDialog.gameObject.SetActive(false);
        }
    }

    public void OnConsoleDialogBackButtonClick() {
        if (errorDialog) {
            errorDialog.gameObject.SetActive(true);
        }
        if (consoleDialog) {
            consoleDialog.gameObject.SetActive(false);
        }
    }
}
