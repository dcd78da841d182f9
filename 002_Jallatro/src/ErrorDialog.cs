using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Jallatro.Data.Config;

/// <summary>
/// Dialog to display an error message
/// </summary>
public class ErrorDialog : BaseDialog
{
	/// <summary>
	/// UI Element to display message
	/// </summary>
	public Text messageText;

	/// <summary>
	/// UI Element for development only console button
	/// </summary>
	public Button consoleButton;

	/// <summary>
	/// UI Start event handler
	/// </summary>
	protected override void Start()
	{
		base.Start();
		m_modal = true;
		SetCloseButtonActive(false);
		
		if (consoleButton)
		{
			consoleButton.gameObject.SetActive(ConfigManager.GetInstance().developmentMode);
		}

		// Hide navbar so it's not visible in background
		if (HUDManager.instance)
		{
			HUDManager.instance.HideNavbar();
		}
		
		// Destroy the loader widget so it's not visible behind the error dialog
		MonoBehaviourSingleton<UltraLoadManager>.instance.DestroyLoaderWidget();
	}

	/// <summary>
	/// Refresh button click event handler
	/// </summary>
	public void OnRefreshButtonClick()
	{
		MonoBehaviourSingleton<Jallatro.SessionManager>.instance.RestartSession();
	}

	/// <summary>
	/// Console button click event handler
	/// </summary>
	public void OnConsoleButtonClick()
	{
		DialogManager dlgManager = DialogManager.instance;
		if (dlgManager)
		{
			dlgManager.StackDialog<ConsoleDialog>(true);
		}
	}

	/// <summary>
	/// Display an error message
	/// </summary>
	/// <param name="message">Error message</param>
	public void Populate(string message)
	{
		if (messageText)
		{
			messageText.text = message;
		}
	}
}
