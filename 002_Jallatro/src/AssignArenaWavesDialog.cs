/*
 * Shows one panel per arena wave, opens a stacked team-select dialog when a wave is edited, and on
 * return redraws that wave and saves all waves unless one is too empty. Populate must run first
 * because it stores the context that OnEditWave and OnUnstack use. OnEditWave records
 * selectedWaveIndex, and OnUnstack later uses it to redraw only that wave's panel.
 */
using UnityEngine;

using Jallatro.Constants;
using Jallatro.Data.Models;
using Jallatro.Helpers;
using System.Collections.Generic;

public class AssignArenaWavesDialog : BaseDialog {
	// ****************************************
	// Public Variables
	// ****************************************
	public List<AssignArenaWavePanel> wavePanels;

	// ****************************************
	// Accessors and Mutators
	// ****************************************
	public ArenaContext context { get; private set; }
	public int selectedWaveIndex { get; private set; }

	// ****************************************
	// Public Methods
	// ****************************************
	public override void OnUnstack(bool refreshDialog = false) {
		base.OnUnstack(refreshDialog);

		if (refreshDialog) {
			if (wavePanels != null) {
				// selectedWaveIndex is the last wave passed to OnEditWave, or 0 if no wave was
				// edited.
				AssignArenaWavePanel wavePanel = wavePanels[selectedWaveIndex];
				if (wavePanel) {
					wavePanel.Populate(context, selectedWaveIndex, OnEditWave, 0.1f);
				}
			}

			// Verify that a team has at least 1 unit before saving
			bool found = false;
			// Only waves 0 to 2 are checked. The first wave with 4 or more empty slots raises the
			// alert and stops the save. For example, waveIndex 1 is shown to the player as wave
			// "2".
			for (int waveIndex = 0; waveIndex < 3; waveIndex++) {
				int numEmptySlots = ArenaHelper.instance.GetNumEmptySlots(context, waveIndex);
				if (numEmptySlots >= 4) {
					found = true;

					var parameters = new Dictionary<string, string> {
						{ "waveNumber", (waveIndex + 1).ToString() } // No zero based
					};

					DialogHelper.DisplayAlert("ArenaEmpty", parameters);
					break;
				}
			}

			if (!found) {
				ArenaManager.instance.SaveArenaWaves(context);
			}
		}
	}

	private void OnEditWave(int waveIndex) {
		selectedWaveIndex = waveIndex;

		ArenaTeamSelectDialog arenaTeamSelectDialog = DialogManager.instance.StackDialog<ArenaTeamSelectDialog>();
		if (arenaTeamSelectDialog) {
			arenaTeamSelectDialog.Populate(context, waveIndex, true);
		}
	}

	// ****************************************
	// Populate Methods
	// ****************************************
	public void Populate(ArenaContext context) {
		this.context = context;

		if (wavePanels != null) {
			for (int i = 0; i < wavePanels.Count; i++) {
				AssignArenaWavePanel wavePanel = wavePanels[i];
				if (wavePanel) {
					// Panels animate in one after another: panel 0 waits 0.1s, panel 1 waits 0.2s
					// and panel 2 waits 0.3s.
					float delay = (i + 1) * 0.1f;
					wavePanel.Populate(context, i, OnEditWave, delay);
				}
			}
		}
	}
}
