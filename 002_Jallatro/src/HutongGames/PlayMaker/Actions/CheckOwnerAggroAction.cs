/*
 * Makes a unit that is not yet aggroed aggro the closest collider on the chosen layers within its
 * UnitStats aggro radius. Each call resolves the owner and stops early if it lacks UnitStats or a
 * DestroyableObject, or is already destroyed or aggroed. It then runs an overlap sphere and hands
 * the closest hit to Aggro.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Jallatro")]
	[Tooltip("Determine if an owner is idle.")]
	public class CheckOwnerAggroAction : FsmStateAction
	{
		[RequiredField]
		public FsmOwnerDefault ownerObject;

		[RequiredField]
		[UIHint(UIHint.Layer)]
		[Tooltip("Layer masks that will aggro owner.")]
		public FsmInt[] targetMasks;

		[Tooltip("Repeat every frame.")]
		public bool everyFrame;

		public override void OnEnter()
		{
			DoCheckAggro();
			
			if (!everyFrame)
			{
				Finish();
			}
		}

		public override void OnUpdate()
		{
			DoCheckAggro();
		}
		
		private void DoCheckAggro()
		{
			GameObject owner = Fsm.GetOwnerDefaultTarget(ownerObject);
			
			if (owner == null)
			{
				return;
			} 
			
			UnitStats stats = owner.GetComponent<UnitStats>();
			
			if (stats == null)
			{
				return;
			}
			
			DestroyableObject destroyable = owner.GetComponent<DestroyableObject>();
			
			if (destroyable == null || destroyable.destroyed || destroyable.aggroed)
			{
				return;
			}
			
			LayerMask targetMask = GetMaskFromInt(targetMasks);
			Collider[] targetList = Physics.OverlapSphere(owner.transform.position, stats.AggroRadius, targetMask);
			// Besides the candidate list, the owner's own layer is passed as a one-bit mask, 1 <<
			// layer. For example, layer 9 gives 512.
			Collider closestTarget = GameBehaviour.GetClosestCollider(owner, targetList, true, 1 << owner.gameObject.layer);
			
			if (closestTarget != null)
			{
				destroyable.Aggro(closestTarget.gameObject, true);
			}
		}
		
		private LayerMask GetMaskFromInt(FsmInt[] layers)
		{
			LayerMask mask = 0;
			
			foreach (FsmInt maskInt in layers)
			{
				// Each entry sets one bit, and & 31 keeps the shift within 0 to 31. Layers 8 and 9
				// give 256 | 512 = 768, and a value of 33 maps to bit 1.
				mask |= (1 << (maskInt.Value & 31));
			}
			
			return mask;
		}
	}
}
