using UnityEngine;

public class QuestGridItemWidget : MonoBehaviour {

    // If true this widget can be shown if quest is claimable
    public bool showIfClaimable = false;
    // If true this widget can be shown if quest is not claimable
    public bool showIfNotClaimable = false;

}
