/*
 * Pushes every collider on the chosen layers inside a sphere around the owner directly away from
 * it (or toward it when towardsOwner is set), through that collider's Impact component. Each
 * pushed unit is turned, level, to face back along the push. When the force that AddImpact
 * returns is strong enough, the unit plays a knockback animation and its attack is cancelled. All
 * of this happens in a single OnEnter pass, after which the action finishes, so it runs once each
 * time the state is entered.
 */
using UnityEngine;
using Jallatro;
namespace HutongGames.PlayMaker.Actions{
    [ActionCategory("Jallatro")]
    [Tooltip("Applies force using the JallaTro Impact component.")]
	public class ImpactAction : FsmStateAction
	{
        [RequiredField]
        public FsmOwnerDefault fsmOwnerObject;

        [RequiredField]
        public FsmBool towardsOwner;

        [Tooltip("Pick only from these layers.")]
        [UIHint(UIHint.Layer)]
        public FsmInt[] layerMask;

        [RequiredField]
        public FsmFloat areaSize;

        [RequiredField]
        public FsmFloat forceAmount;

        [RequiredField]
        public FsmFloat verticalAmount;

        [RequiredField]
        public FsmFloat impactKnockdownThreshold;
        
		public override void Reset()
		{
            fsmOwnerObject = null;
            towardsOwner = false;
            areaSize = 5;
            forceAmount = 1;
            verticalAmount = 0;
            impactKnockdownThreshold = 13f;
		}

		public override void OnEnter()
		{
            var owner = Fsm.GetOwnerDefaultTarget(fsmOwnerObject);

            // GetMaskFromInt folds the layer list into a bitmask. An empty list gives mask 0,
            // which matches no layer, so nothing is pushed.
            var colliders = Physics.OverlapSphere(owner.transform.position, areaSize.Value, GetMaskFromInt(layerMask));

            foreach(Collider coll in colliders)
            {
                Vector3 forceDirection = coll.transform.position - owner.transform.position;
                forceDirection.Normalize();
                if(towardsOwner.Value)
                {
                    forceDirection = -forceDirection;
                }
                forceDirection *= forceAmount.Value;
                // After normalizing, the horizontal push has length forceAmount, and y is then
                // replaced outright. For example, an offset of (3,0,4) with forceAmount 2 and
                // verticalAmount 1 becomes (1.2,1,1.6).
                forceDirection.y = verticalAmount.Value;

                var impact = coll.GetComponent<Impact>();

                // Apply impact.
                if(impact != null)
                {
                    Vector3 outputForce = impact.AddImpact(forceDirection);

                    //Check for Knockback
                    var animator = coll.GetComponent<Animator>();

                    // Looking at the unit's own position minus the force makes it face back toward
                    // the source of the push.
                    Vector3 lookDirection = forceDirection;
                    lookDirection.y = 0f;
                    coll.transform.LookAt(coll.transform.position - lookDirection);
                    // The knockdown test uses the force that AddImpact returned, not the force
                    // requested. With the default threshold of 13, a returned magnitude of 12.9
                    // only pushes the unit.
                    if(animator && outputForce.magnitude >= impactKnockdownThreshold.Value)
                    {
                        animator.Play("Knockback");

                        var attackee = coll.gameObject.GetComponent<Attack>();
                        if(attackee)
                        {
                            attackee.Cancel();
                        }
                    }

                }
            }

            Finish();
        }

        private LayerMask GetMaskFromInt(FsmInt[] layers)
        {
            LayerMask mask = (LayerMask)0;
            foreach(FsmInt layer in layers)
            {
                // Masking with 31 keeps every bit index in the range 0 to 31, so a layer value of
                // 33 sets bit 1.
                mask |= (1 << (layer.Value & 31));
            }
            return mask;
        }
	}
}
