/*
 * Shows either the PVP energy and progress bars or a locked state, chosen by the flag passed to
 * Populate. Awake hides all three parts, so nothing shows until Populate runs. A click opens the
 * battle-select dialog in PVP mode when UltraAssetManager reports BackgroundDLCComplete, and shows
 * an alert otherwise.
 */
using Jallatro;
using Jallatro.Helpers;
using Jallatro.Utils;
using UnityEngine;

/* PVPPanel CLASS DESCRIPTION
// Shows the PVP energy and progress, or the locked state when PVP is not available yet
*/
//----------------------------------------------------------------------------------------------------------------
public class PVPPanel : MonoBehaviour
{
	public EnergyBarBehaviour energyBar;
	public PVPBarBehaviour pvpBar;
	public GameObject lockedStateContainer;

	//----------------------------------------------------------------------------------------------------------------
	void Awake()
	{
		if (energyBar)
		{
			energyBar.gameObject.SetActive(false);
		}
		if (pvpBar)
		{
			pvpBar.gameObject.SetActive(false);
		}
		if (lockedStateContainer)
		{
			lockedStateContainer.gameObject.SetActive(false);
		}
	}

	//----------------------------------------------------------------------------------------------------------------
	private void ShowLockedState()
	{
		if (lockedStateContainer)
		{
			lockedStateContainer.gameObject.SetActive(true);
		}

		// GetComponentInChildren also checks this object and returns the first active Button it
		// finds; only that one is made non-interactive.
		UnityEngine.UI.Button button = GetComponentInChildren<UnityEngine.UI.Button>();
				
		if (button)
		{
			button.interactable = false;
		}
		if (pvpBar)
		{
			// energyBar stays hidden from Awake, so the locked state shows neither bar.
			pvpBar.gameObject.SetActive(false);
		}
	}

	//----------------------------------------------------------------------------------------------------------------
	public void Populate(bool pvpUnlocked)
	{
		if (pvpUnlocked)
		{
			if (energyBar)
			{
				// The energy bar is bound to the "PVPEnergy" key.
				energyBar.Populate("PVPEnergy");
				energyBar.gameObject.SetActive(true);
			}
			if (pvpBar)
			{
				pvpBar.Initialize(UserHelper.instance.GetMetadata());
				pvpBar.gameObject.SetActive(true);
			}
		}
		else
		{
			ShowLockedState();
		}
	}

	//----------------------------------------------------------------------------------------------------------------
	public void OnClick()
	{
		if (UltraAssetManager.instance.BackgroundDLCComplete)
		{
			BattleSelectDialog dialog = DialogManager.instance.StackDialog<BattleSelectDialog>();
			dialog.PopulatePVP();
		}
		else
		{
			DialogHelper.DisplayAlert("PVPBlockedByContent");
		}
	}
}
