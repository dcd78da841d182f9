/*
 * Settings panel that toggles sound mute and the stored auto mode and starts registration for
 * local notifications. Each setting is shown as a pair of buttons, and only the one matching the
 * current state is visible. Each toggle writes the new state first, then refreshes its buttons.
 */
using UnityEngine;
using UnityEngine.UI;
using Jallatro;
using Jallatro.Helpers;
using Jallatro.Constants;
using Jallatro.Data.Models;
using Jallatro.Data.Config;

public class SettingsDialog : BaseDialog
{
	public Button muteButton;
	public Button unmuteButton;

	public Button rememberAutoOnButton;
	public Button rememberAutoOffButton;
	
	public GameObject gameCenterButton;
	public Image gameCenterIcon;
	public Text gameCenterText;

	#region Unity Methods
	
	protected override void Start() 
	{
		base.Start();

		UpdateMuteButtons();
		UpdateAutoModeButtons();
	}

	#endregion unity methods
	
	#region Events

	public void OnAutoModeButtonClick()
	{
		ToggleAutoMode();
	}
	
	public void OnMuteButtonClick()
	{
		ToggleMute();
	}

	public void OnRegisterForNotificationsClick()
	{
		StartCoroutine(NotificationManager.instance.RegisterForLocalNotifications());
	}

	#endregion Events

	#region Events Helpers

	private void ToggleMute()
	{
		if (UltraSoundManager.instance.isMuted)
		{
			UltraSoundManager.instance.UnMuteAll();
		}
		else
		{
			UltraSoundManager.instance.MuteAll();
		}

		UpdateMuteButtons();
	}

	private void UpdateMuteButtons()
	{
		if (muteButton)
		{
            // The mute button shows while sound is on, and the unmute button while it is off.
            muteButton.gameObject.SetActive(!UltraSoundManager.instance.isMuted);
		}

		if (unmuteButton)
		{
			unmuteButton.gameObject.SetActive(UltraSoundManager.instance.isMuted);
		}
	}

	private void ToggleAutoMode()
	{
		// Defaults to true when nothing is stored, so the first toggle turns auto mode off.
		bool isAutoMode = LocalStorage.Get(LocalStorageConstants.AUTO_MODE_ON, true);
		isAutoMode = !isAutoMode;
		
		LocalStorage.Set(LocalStorageConstants.AUTO_MODE_ON, isAutoMode, true);

		// if auto mode is off reset the speed to 1x
		if(isAutoMode == false)
        {
			LocalStorage.Set(LocalStorageConstants.AUTO_MODE_PREFERRED_SPEED, 1, true);
        }

		UpdateAutoModeButtons();
	}

	private void UpdateAutoModeButtons()
	{
        bool isAutoMode = LocalStorage.Get(LocalStorageConstants.AUTO_MODE_ON, true);

		if (rememberAutoOnButton)
		{
            rememberAutoOnButton.gameObject.SetActive(isAutoMode);
		}
		
		if (rememberAutoOffButton)
		{
            rememberAutoOffButton.gameObject.SetActive(!isAutoMode);
		}
	}

	#endregion Events Helpers
}
