/*
 * Adds a context-menu button that, after a confirmation dialog, starts a battle against the
 * player's own city through AssaultTransitionManager.
 */
using UnityEngine;
using Jallatro.Helpers;

public class AttackOwnCityBehaviour : ComponentizedObjectBehaviour, IObjectPoolable
{
    public const string INSPECT_BUTTON_NAME = "InspectButton";
    
    public bool Enabled = true;
    
    /// <summary>
    /// Clearing Enabled in the Inspector removes this component as soon as it wakes.
    /// </summary>
    private void Awake()
    {
        if (!Enabled)
            Destroy(this);
    }


    #region HUD Context Menu Logic

    /// <summary>
    /// Every button name is enabled; the buttonName argument is not used here or for the icon.
    /// </summary>
    public override bool IsContextMenuButtonEnabled(string buttonName)
    {
        return true;
    }

    public override string GetContextMenuButtonIconName(string buttonName)
    {
        return "AttackSelfIcon";
    }

    public override void OnContextMenuButtonClick(string buttonName)
    {
        // Title and message come from the key AttackOwnCity with the ConfirmTitle_ and
        // ConfirmMessage_ prefixes; AttackMyOwnCity is passed as the confirm callback.
        DialogHelper.DisplayConfirm(LocalizationHelper.Instance.GetPrefixedText("AttackOwnCity", "ConfirmTitle_"), LocalizationHelper.Instance.GetPrefixedText("AttackOwnCity", "ConfirmMessage_"), AttackMyOwnCity, null, null, null, "Accept", "Cancel");
    }
    #endregion

    private void AttackMyOwnCity()
    {
        MonoBehaviourSingleton<AssaultTransitionManager>.instance.StartAttackOwnCityBattle();
    }
}
