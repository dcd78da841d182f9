using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
	/// <summary>
	/// Initializes an ability from an active template.
	/// </summary>
	[ActionCategory("Jallatro")]
    public class InitAbilityFromTemplateAction : FsmStateAction
    {
        /// <summary>
        /// The passive ability to use.
        /// </summary>
        public FsmOwnerDefault gameObject;

        /// <summary>
        /// The active used as the template.
        /// </summary>
		public FsmGameObject template;

        /// <summary>
        /// Sets up the default values of any variables used in this Action.
        /// </summary>
        public override void Reset()
        {
        }

        /// <summary>
        /// Called when the action state is entered.
        /// </summary>
        public override void OnEnter()
        {
            GameObject go = Fsm.GetOwnerDefaultTarget(this.gameObject);
            PlayMakerFSM fsm = go.GetComponent<PlayMakerFSM>();
            GameObject src = this.template.Value;
            if (src != null)
            {
                Jallatro.Utils.PassiveAbilityUtil.InitializeAbilityFromActive(fsm, src);
            }
            else
            {
                throw (new UnityException("Template is required for this action: " + go.name));
            }

            Finish();
        }
    }
}
