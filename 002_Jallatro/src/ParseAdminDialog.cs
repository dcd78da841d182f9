using Parse;
using UnityEngine;
using UnityEngine.UI;
using Jallatro;
using Jallatro.Data.Transactions;
using Jallatro.Data.Config;
using Jallatro.Utils;

/// <summary>
/// Handles the Parse administration dialog.
/// </summary>
public class ParseAdminDialog : BaseDialog
{
	public Text environmentText;
	public InputField usernameInputField;
	public InputField passwordInputField;
	public GameObject loginPanel;
	public Button loginButton;
	public GameObject logoutPanel;
	public Text currentUsernameText;
	public Button logoutButton;
	public Button godModeButton;
	public Button debugLogButton;
	public Text debugLogEnabledToggle;

	/// True if the admin dialog is open from the Admin scene.
	protected bool m_isAdminScene = false;


	/// <summary>
	/// Gets or sets a value indicating whether this <see cref="ParseAdminDialog"/> is admin scene.
	/// </summary>
	/// <value><c>true</c> if is admin scene; otherwise, <c>false</c>.</value>
	public bool isAdminScene
	{
		get
		{
			return m_isAdminScene;
		}
		set
		{
			m_isAdminScene = value;

			if (closeButton != null)
			{
				closeButton.gameObject.SetActive(!m_isAdminScene);
			}
		}
	}

	/// <summary>
	/// Start is called on the frame when a script is enabled just before
	/// any of the Update methods is called the first time.
	/// </summary>
	protected override void Start()
	{
		base.Start ();	

		if (environmentText != null)
		{
			environmentText.text = (string)ConfigManager.GetInstance() ["Parse"] ["Environment"];
		}

		if (usernameInputField != null)
		{
			usernameInputField.text = GameUtil.GetDefaultUsername();
		}

		if (passwordInputField != null)
		{
			passwordInputField.text = SystemInfo.deviceUniqueIdentifier;
		}

		if (loginPanel != null)
		{
			loginPanel.gameObject.SetActive(false);
		}

		if (currentUsernameText != null)
		{
			currentUsernameText.text = (ParseUser.CurrentUser != null)? ParseUser.CurrentUser.Username : string.Empty;
		}

		if (logoutPanel != null)
		{
			logoutPanel.gameObject.SetActive(ParseUser.CurrentUser != null);
		}

		RefreshDebugLog();
	}

	/// <summary>
	/// Refreshes the debug log.
	/// </summary>
	private void RefreshDebugLog()
	{
		if (debugLogEnabledToggle != null)
		{
			debugLogEnabledToggle.text = GetCheckBoxString(DebugUtil.GetDebugLogValue());
		}
	}

	/// <summary>
	/// Gets the check box string.
	/// </summary>
	/// <returns>The check box string.</returns>
	/// <param name="isChecked">If set to <c>true</c> is checked.</param>
	private string GetCheckBoxString(bool isChecked)
	{
		return isChecked? "x" : string.Empty;
	}

	/// <summary>
	/// Requests god mode through a transaction.
	/// </summary>
	public void OnGodModeButtonClick()
	{
		godModeButton.interactable = false;

		TransactionManager.instance.AddTransaction(new Transaction("EnableGodMode", null, OnEnableGodMode));
	}

	/// <summary>
	/// Raises the enable god mode event.
	/// </summary>
	private void OnEnableGodMode(TransactionResult result)
	{
		SessionManager.instance.RestartSession();
	}

	/// <summary>
	/// Raises the debug log button click event.
	/// </summary>
	public void OnDebugLogButtonClick()
	{
		bool debugLogValue = DebugUtil.GetDebugLogValue();
		DebugUtil.SetDebugLogValue(!debugLogValue);

		RefreshDebugLog();
	}

	/// <summary>
	/// Logins the user to Parse using the username and password
	/// </summary>
	public void OnLoginButtonClick()
	{
		if (usernameInputField != null && passwordInputField != null)
		{
			string username = usernameInputField.text;
			string password = passwordInputField.text;

			ParseUser.LogInAsync (username, password).ContinueWith (t =>
				{
					Loom.QueueOnMainThread (() =>
						{
							if (t.IsCanceled)
							{
								Debug.Log ("Canceled");
							}
							else if (t.IsFaulted)
							{
								Debug.Log ("Faulted");
								if (t.IsFaulted)
								{
									foreach (var e in t.Exception.InnerExceptions)
									{
										ParseException error = e as ParseException;
										Debug.Log ("Error message " + e.Message);
										if (error != null)
										{
											Debug.Log ("Error code: " + error.Code);
										}
									}
								}
							}
							else
							{
								Debug.Log ("Result " + t.Result);
							}
						}
					);
				}
			);
		}
	}

	/// <summary>
	/// Toggles the K button.
	/// </summary>
	public void ToggleKButton()
	{
		bool hide = LocalStorage.Get (LocalStorageConstants.K_BUTTON_ENABLED, true);
		Debug.Log ("Show K Button ? " + !hide);
		LocalStorage.Set (LocalStorageConstants.K_BUTTON_ENABLED, !hide, true);
	}

	/// <summary>
	/// Handles the bypass starting to final FTUE levels
	/// </summary>
	public void OnBypassFTUEClick()
	{
		FTUEManager.instance.BypassStartLevelFTUES ();
		UltraLoadManager.LoadLevel ("user_city", null, null);
		UltraLoadManager.StopIndeterminateLoading ();
	}

	/// <summary>
	/// Handles when the player clicks on the logout button
	/// </summary>
	public void OnLogoutButtonClick()
	{
		DialogHelper.DisplayConfirm("Log Out User", "Are you sure you want to log out your user?", OnLogoutConfirm, null, null, null, "Log Out", "Cancel");
	}

	/// <summary>
	/// Handles when the user has logged out this account
	/// </summary>
	private void OnLogoutConfirm()
	{
		PlatformBindings.LogoutCurrentUser ();

		if (!m_isAdminScene)
		{
			LocalStorage.DeleteAll ();
			LocalStorage.Set (LocalStorageConstants.FTUE_COMPLETE, false, true);
			UserManager.instance.ResetUser ();

			UltraLoadManager.ResetGame ();
			Destroy (FTUEManager.instance.gameObject);
		}
	}
}
