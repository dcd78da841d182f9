/*
 * Readies the current FTUE once UIManager exposes an FTUE panel, then reports readiness into an
 * FSM bool. ReadyCurrentFTUE receives the panel plus the darkenScreen and initFTUEControlsDisplay
 * options. Readiness needs both that call and FTUEManager's initialized flag.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{	
	[ActionCategory("Jallatro")]
	[Tooltip("Checks if a FTUE FSM is ready to start.")]
	public class CheckFTUEReadyAction : FsmStateAction
	{
		[RequiredField]
		[UIHint(UIHint.Variable)]
		[Tooltip("Store the flag for whether the FTUE is ready.")]
		public FsmBool storeResult;

		[Tooltip("Should FTUEControlsDisplay be initialized.")]
		public bool initFTUEControlsDisplay;

		[Tooltip("Start FTUE with a dark screen.")]
		public bool darkenScreen;

		[Tooltip("Repeat every frame.")]
		public bool everyFrame;

		/// <summary>
		/// Set after ReadyCurrentFTUE is called and never cleared here, so the FTUE is readied at
		/// most once per action instance, even across re-entries of the state.
		/// </summary>
		private bool m_ftueReady;
		
		public override void OnEnter()
		{
			DoCheckFTUEReady();
			
			if (!everyFrame)
			{
				Finish();
			}
		}

		public override void OnUpdate()
		{
			DoCheckFTUEReady();
		}
		
		private void DoCheckFTUEReady()
		{
			if (UIManager.instance)
			{
				GameObject ftuePanel = UIManager.instance.ftuePanel;
				
				if (ftuePanel != null && !m_ftueReady)
				{
					FTUEManager.instance.ReadyCurrentFTUE(ftuePanel, darkenScreen, initFTUEControlsDisplay);
					m_ftueReady = true;
				}
			}
			
			if (FTUEManager.instance.initialized && m_ftueReady)
			{
				storeResult.Value = true;
			}
			else
			{
				storeResult.Value = false;
			}
		}
	}
}
