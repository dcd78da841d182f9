/*
 * The bar at the top of the battle HUD: the time left in the battle, the status messages shown by
 * key (the one shown last is on top, and hiding it brings back the one before), the countdown to
 * the next potion drop, and the autopilot button with its speed, which steps the speed on a tap.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Jallatro.Helpers;
using Jallatro.Utils;

public class TopBattleBarBehaviour : MonoBehaviour
{
	public Text timerText;
	public GameObject messagePanel;
	public Text messageText;
	public GameObject potionDropPanel;
	public Image potionIcon;
	public Text potionTimerText;
	public Button autoPilotButton;
	public Text autoPilotText;

	private List<KeyValuePair<string, string>> m_messages = new List<KeyValuePair<string, string>>();

	public void Populate()
	{
		m_messages.Clear();
		RefreshMessage();
		HidePotionDrop();
		UpdateAutoPilotButton();
	}

	public void UpdateBattleTimer(float timeLeft)
	{
		if (timerText != null)
		{
			timerText.text = TimeUtil.FormatTimeRemainingAbbrevated(Mathf.CeilToInt(timeLeft));
		}
	}

	public void ShowMessage(string key, string message)
	{
		m_messages.RemoveAll(entry => entry.Key == key);
		m_messages.Add(new KeyValuePair<string, string>(key, message));
		RefreshMessage();
	}

	public void HideMessage(string key)
	{
		m_messages.RemoveAll(entry => entry.Key == key);
		RefreshMessage();
	}

	private void RefreshMessage()
	{
		bool hasMessage = m_messages.Count > 0;

		if (messagePanel != null)
		{
			messagePanel.SetActive(hasMessage);
		}

		if (messageText != null)
		{
			messageText.text = hasMessage ? m_messages[m_messages.Count - 1].Value : string.Empty;
		}
	}

	public void ShowPotionDrop(string potionResourceName, int timeLeftToDrop)
	{
		if (potionDropPanel != null)
		{
			potionDropPanel.SetActive(true);
		}

		if (potionIcon != null)
		{
			potionIcon.sprite = SpriteHelper.instance.GetItemIcon(potionResourceName);
		}

		if (potionTimerText != null)
		{
			potionTimerText.text = TimeUtil.FormatTimeRemainingAbbrevated(timeLeftToDrop);
		}
	}

	public void HidePotionDrop()
	{
		if (potionDropPanel != null)
		{
			potionDropPanel.SetActive(false);
		}
	}

	/// <summary>
	/// The button shows only where the battle config has autopilot speeds, with the current
	/// speed while autopilot is on.
	/// </summary>
	public void UpdateAutoPilotButton()
	{
		SwapHero swapHero = SwapHero.instance;
		List<int> speeds = BattleHelper.instance.GetAutoPilotSpeeds();
		bool isAvailable = swapHero != null && speeds != null && speeds.Count > 0;

		if (autoPilotButton != null)
		{
			autoPilotButton.gameObject.SetActive(isAvailable);
		}

		if (autoPilotText != null)
		{
			autoPilotText.text = (isAvailable && swapHero.isAutoPilotEnabled) ? "x" + swapHero.autoPilotSpeed : string.Empty;
		}
	}

	public void OnAutoPilotButtonClick()
	{
		if (SwapHero.instance != null)
		{
			SwapHero.instance.IncrementAutoPilotSpeed();
		}
	}
}
