/*
 * A context-menu object whose buttons are all enabled and all show InfoIcon; clicking any of them
 * does nothing here.
 */
using UnityEngine;

public class BarracksObjectBehaviour : ComponentizedObjectBehaviour {

    public const string INSPECT_BUTTON_NAME = "InspectButton";

    public override bool IsContextMenuButtonEnabled(string buttonName)
    {
        return true;
    }

    public override string GetContextMenuButtonIconName(string buttonName)
    {
        return "InfoIcon";
    }
    
    public override void OnContextMenuButtonClick(string buttonName)
    {
    }
}
