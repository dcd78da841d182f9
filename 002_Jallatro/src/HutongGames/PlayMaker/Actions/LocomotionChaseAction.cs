/*
 * Points the follower's Locomotion at a target to chase, once per state entry, and then finishes.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions 
{
	[Tooltip("Follow/Chase a target.")]
	[ActionCategory("Jallatro")]
	public class LocomotionChaseAction : FsmStateAction
	{
        [RequiredField]
        public FsmOwnerDefault follower;

        [RequiredField]
        public FsmOwnerDefault target;

        public FsmEventTarget eventTarget;

        public FsmEvent invalidPathEvent;

		public override void Reset()
		{
            follower = null;
            target = null;
		}
		
		public override void OnEnter()
        {
            GameObject ownerGo = Fsm.GetOwnerDefaultTarget(follower);
            GameObject targetGo = Fsm.GetOwnerDefaultTarget(target);

            Locomotion locomotion = ownerGo.GetComponent<Locomotion>();
            DestroyableObject ownerDestr = ownerGo.GetComponent<DestroyableObject>();
            UnitStats stats = ownerGo.GetComponent<UnitStats>();

            // A follower without UnitStats is left untouched, but the action still finishes so the
            // state does not stall.
            if(stats == null)
            {
                Finish();
                return;
            }

            // A follower that has no DestroyableObject, or whose DestroyableObject is marked
            // destroyed, keeps whatever chase target it had before.
            if (ownerDestr && !ownerDestr.destroyed)
            {
                if (locomotion)
                {
                    locomotion.ChaseTarget = targetGo;
                }
            }

            Finish();
		}
	}
}
