using UnityEngine;
using UnityEngine.UI;
using Jallatro.Helpers;
using Jallatro.Utils;

/// <summary>
/// Displays console output for testing and debugging
/// </summary>
public class ConsoleDialog : BaseDialog {
    
    public bool allowClose = false; // flag to disable the close button of this dialog to enforce modal behavior
    
    public Text consoleText; // Debugging output

    /// <summary>
    /// Start this instance.
    /// </summary>
    protected override void Start() {
        base.Start();
        modal = !allowClose;

        SetCloseButtonActive(allowClose);

        // Print our log string to the debug text view for on screen debugging
        if(consoleText) {
            consoleText.text = TransactionManager.instance.GetLogMessages(16, true);
        }
    }
}
