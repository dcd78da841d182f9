using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
	/// <summary>
	/// Gets a user metadata counter.
	/// </summary>
	[ActionCategory("Jallatro")]
    [Tooltip("Gets a given user metadata counter.")]
	public class GetUserMetadataCounterAction : FsmStateAction
	{
        /// <summary>
        /// The counter name to find.
        /// </summary>
		[RequiredField]
		public FsmString counterName;

        /// <summary>
        /// The store result.
        /// </summary>
        [RequiredField]
        [UIHint(UIHint.Variable)]
        public FsmInt storeObject;

        /// <summary>
        /// Called when the action state is entered.
        /// </summary>
		public override void OnEnter()
		{
            storeObject.Value = Jallatro.Helpers.UserHelper.instance.GetMetadataCounter(counterName.Value);
            Finish();
		}
	}
}
