/*
 * On state entry, hands a named yes/no flag, its value and whether to send it to the shared
 * UserHelper instance, then finishes at once.
 */
using Jallatro.Helpers;

namespace HutongGames.PlayMaker.Actions
{
	/// <summary>
	/// Sets a given user metadata flag.
	/// </summary>
	[Tooltip("Sets a given user metadata flag.")]
	[ActionCategory ("Jallatro")]
	public class SetUserMetadataFlagAction : FsmStateAction
	{
		[RequiredField]
		public FsmString flagName;

		/// <summary>
		/// Defaults to true, so the flag is set on unless the state gives another value.
		/// </summary>
		[RequiredField]
		public FsmBool flagValue = true;

		[RequiredField]
		public FsmBool sendTransaction = true;

		public SetUserMetadataFlagAction ()
		{
		}

		public override void OnEnter ()
		{
			UserHelper.instance.SetMetadataFlag (flagName.Value, flagValue.Value, sendTransaction.Value);

			base.Finish ();
		}
	}
}
