using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
	/// <summary>
	/// Gets the number of living heroes.
	/// </summary>
    [ActionCategory("Jallatro")]
	public class GetLivingHeroCountAction : FsmStateAction
	{
        /// <summary>
        /// Store count value result.
        /// </summary>
        [RequiredField]
        [UIHint(UIHint.Variable)]
        public FsmInt livingHeroCount;

        /// <summary>
        /// Called when the action state is entered.
        /// </summary>
		public override void OnEnter()
		{
            if (SwapHero.instance)
            {
                livingHeroCount.Value = SwapHero.instance.GetLivingHeroCount();
            }
            Finish();
		}
	}
}
