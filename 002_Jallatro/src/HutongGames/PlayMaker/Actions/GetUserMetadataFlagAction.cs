using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
	/// <summary>
	/// Gets a user metadata flag.
	/// </summary>
	[ActionCategory("Jallatro")]
    [Tooltip("Gets a given user metadata flag.")]
	public class GetUserMetadataFlagAction : FsmStateAction
	{
        /// <summary>
        /// The flag name to find.
        /// </summary>
		[RequiredField]
		public FsmString flagName;

        /// <summary>
        /// The store result.
        /// </summary>
        [RequiredField]
        [UIHint(UIHint.Variable)]
        public FsmBool storeObject;

        /// <summary>
        /// Called when the action state is entered.
        /// </summary>
		public override void OnEnter()
		{
            storeObject.Value = Jallatro.Helpers.UserHelper.instance.GetMetadataFlag(flagName.Value);
            Finish();
		}
	}
}
