using UnityEngine;
using UnityEngine.UI;
using Jallatro;
using Jallatro.Helpers;

/// <summary>
/// Class <c>PauseDialog</c> is a UI Dialog class in handles all the pause menu functionality
/// </summary>
public class PauseDialog : BaseDialog
{
	/// <summary> Reference to the continue button </summary>
	public Button continueButton;

	/// <summary> Reference to the continue button text  </summary>
	public Text continueText;

	/// <summary> Reference to the mute button </summary>
	public Button muteButton;

	/// <summary> Reference to the mute button text  </summary>
	public Text muteText;

	/// <summary> Reference to the unmute button </summary>
	public Button unmuteButton;

	/// <summary> Reference to the unmute button text  </summary>
	public Text unmuteText;

	/// <summary> Reference to the surrender button </summary>
	public Button surrenderButton;

	/// <summary> Reference to the surrender button text  </summary>
	public Text surrenderText;

	/// <summary> Reference to the Parse admin button </summary>
	public Button parseButton;

	/// <summary> Reference to the Parse admin button text  </summary>
	public Text parseText;

	/// <summary> Reference to the bypass ftues button </summary>
	public Button bypassButton;
	
	/// <summary>
	/// Start is called on the frame when a script is enabled just before
	/// any of the Update methods is called the first time.
	/// </summary>
	protected override void Start ()
	{
		base.Start ();	

		bool isFTUE = FTUEManager.instance.IsInFTUECampaignLevel();
		bool isDev = ConfigManager.GetInstance().developmentMode;
		bool isStreamerBuild = false;

		continueButton.GetComponent<Button> ().onClick.AddListener(OnClickContinue);
		muteButton.GetComponent<Button> ().onClick.AddListener(OnClickToggleMute);
		unmuteButton.GetComponent<Button> ().onClick.AddListener(OnClickToggleMute);
		surrenderButton.GetComponent<Button> ().onClick.AddListener(OnClickSurrender);
		parseButton.GetComponent<Button> ().onClick.AddListener(OnClickParse);

		continueText.text = LocalizationHelper.Instance.GetPrefixedText("Continue", "DialogLabel_");
		muteText.text = LocalizationHelper.Instance.GetPrefixedText("Mute", "DialogLabel_");
		unmuteText.text = LocalizationHelper.Instance.GetPrefixedText("Unmute", "DialogLabel_"); 
		surrenderText.text = LocalizationHelper.Instance.GetPrefixedText("Surrender", "DialogLabel_");
		parseText.text  = LocalizationHelper.Instance.GetPrefixedText("Admin", "DialogLabel_");

		if (isFTUE && isDev && !isStreamerBuild)
		{
			surrenderButton.gameObject.SetActive (false);
			bypassButton.gameObject.SetActive (true);
		}
		else
		{
			if (!isFTUE)
			{
				surrenderButton.gameObject.SetActive (true);
			}
			else
			{
				surrenderButton.gameObject.SetActive (false);
			}

			bypassButton.gameObject.SetActive (false);
		}
			
		parseButton.gameObject.SetActive (isDev);

		UpdateMuteButtons ();
	}

	/// <summary>
	/// This function is called when the behaviour is destroyed.
	/// </summary>
	void OnDestroy()
	{
		if (BattleManager.instance)
		{
			BattleManager.instance.UnpauseBattle ();
		}
	}

	/// <summary>
	/// Toggles the mute option
	/// </summary>
	private void ToggleMute()
	{
		if (UltraSoundManager.instance.isMuted)
		{
			UltraSoundManager.instance.UnMuteAll ();
		}
		else
		{
			UltraSoundManager.instance.MuteAll ();
		}

		UpdateMuteButtons ();
	}

	/// <summary>
	/// Updates the mute works.
	/// </summary>
	private void UpdateMuteButtons()
	{
		if (UltraSoundManager.instance.isMuted)
		{
			muteButton.gameObject.SetActive (false);
			unmuteButton.gameObject.SetActive (true);
		}
		else
		{
			muteButton.gameObject.SetActive (true);
			unmuteButton.gameObject.SetActive (false);
		}
	}

	/// <summary>
	/// Opens the parse administration dialog
	/// </summary>
	private void OnClickParse()
	{
		if (ConfigManager.GetInstance().developmentMode)
		{
			DialogManager.instance.StackDialog<ParseAdminDialog>(true);
		}
	}

	/// <summary>
	/// Handles the bypass starting to final FTUE levels
	/// </summary>
	public void OnBypassFTUEClick()
	{
		if (BattleManager.instance)
		{
			BattleManager.instance.UnpauseBattle ();
		}

		FTUEManager.instance.BypassStartLevelFTUES ();
		UltraLoadManager.StartIndeterminateLoading ("user_city");
		UltraLoadManager.LoadLevel ("user_city", null, null);
	}

	/// <summary>
	/// Surrenders active battle
	/// </summary>
	private void OnClickSurrender()
	{
		DialogHelper.DisplayConfirm(LocalizationHelper.Instance.GetPrefixedText("ExitBattle", "ConfirmTitle_"), LocalizationHelper.Instance.GetPrefixedText("ExitBattle", "ConfirmMessage_"), DoSurrender, null, null, null, "Accept", "Cancel");
	}

	/// <summary>
	/// handles actual exiting of battle
	/// </summary>
	private void DoSurrender()
	{
		if (BattleManager.instance)
		{
			BattleManager.instance.UnpauseBattle ();
			BattleManager.instance.StartSurrenderSequence ();
		}

		Close ();
	}

	/// <summary>
	/// Closes the current dialog
	/// </summary>
	private void OnClickContinue()
	{
		Close();
	}

	/// <summary>
	/// Toggles the mute button
	/// </summary>
	private void OnClickToggleMute()
	{
		ToggleMute();
	}
}
