using Jallatro;

/// <summary>
/// Class used for managing events and interactions all objects used for the Guild Hall.
/// </summary>
public class GuildHallObjectBehaviour : ComponentizedObjectBehaviour, IObjectPoolable
{
    public const string GUILD_BUTTON_NAME = "GuildButton";

    public bool			Enabled				= true;

    /// <summary>
    /// Determines if an object's button in the context menu is enabled or not.
    /// </summary>
    /// <param name="buttonName">The name of the button.</param>
    public override bool IsContextMenuButtonEnabled(string buttonName)
    {
        return Enabled && MonoBehaviourSingleton<GuildManager>.instance.initialized && !MonoBehaviourSingleton<GuildManager>.instance.disabled;
    }

    /// <summary>
    /// Returns the icon sprite name for the button in the context menu.
    /// </summary>
    /// <param name="buttonName">The name of the button.</param>
    public override string GetContextMenuButtonIconName(string buttonName)
    {
        return("GuildIcon");
    }

    /// <summary>
    /// Process click for ui button in object context menu.
    /// </summary>
    /// <param name="buttonName">The name of the button.</param>
    public override void OnContextMenuButtonClick(string buttonName)
    {
        if (!(DialogManager.instance.currentDialog is GuildMenuDialog))
            DialogManager.instance.DisplayDialog<GuildMenuDialog>();
    }

    /// <summary>
    /// Returns true once the initialization for the guild hall is complete.
    /// </summary>
	bool IObjectPoolable.ObjectPoolInitComplete()
    {
		return ObjectPoolInitComplete();
	}
    /// <summary>
    /// Used to call the inherited RequestObjectPoolInit method because we can't call the method directly via 
    /// IObjectPoolable.
    /// </summary>
	void IObjectPoolable.RequestObjectPoolInit()
    {
		RequestObjectPoolInit();
	}
}
