/*
 * Copies allowed into FTUEManager's ftueAllowLevelUpDialog on entry and finishes; the action never
 * restores the earlier value on exit.
 */
namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Jallatro")]
	[Tooltip("Should the level up dialog be allowed in the FTUE. By default, FTUEs block all level up dialogs.")]
	public class SetFTUEAllowLevelUpDialogAction : FsmStateAction
	{
		[RequiredField]
		public bool allowed;

		public SetFTUEAllowLevelUpDialogAction()
		{
			
		}
		
		public override void OnEnter()
		{
			FTUEManager.instance.ftueAllowLevelUpDialog = allowed;
			Finish();
		}
	}
}
