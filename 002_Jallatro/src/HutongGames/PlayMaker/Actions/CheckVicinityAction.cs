/*
 * Sends allWithin when every unit on the owner's layer found within mapDistance is also within
 * distance of the owner. Otherwise it sends notAllWithin. It runs once or every frame.
 */
using HutongGames.PlayMaker;
using UnityEngine;
using Jallatro.Utils;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Jallatro")]
	[Tooltip("Determine if allies are within a configurable proximity.")]
	public class CheckVicinityAction : FsmStateAction
	{
		public FsmOwnerDefault fsmOwnerObject;

		[Tooltip("Event to send if all allies are within a certain distance.")]
		public FsmEvent allWithin;

		[Tooltip("Event to send if all allies are not within a certain distance.")]
		public FsmEvent notAllWithin;

		public FsmFloat distance;

		public FsmFloat mapDistance;

		[Tooltip("Repeat every frame.")]
		public bool everyFrame;
		
		public override void OnEnter()
		{
			DoCheckVicinity();

			if (!everyFrame)
			{
				Finish();
			}
		}

		public override void OnUpdate()
		{
			DoCheckVicinity();
		}
		
		private void DoCheckVicinity()
		{
			bool valid = true;
			GameObject owner = Fsm.GetOwnerDefaultTarget(fsmOwnerObject);

			// mapDistance sets the search radius and distance sets the pass threshold. The owner's
			// own collider is found too and skipped below. With no other units found, the result
			// is allWithin.
			Collider[] units = Physics.OverlapSphere(owner.transform.position, mapDistance.Value, (int) LayerUtil.IncludeLayers(owner.layer));

			foreach (Collider col in units)
			{
				if (col.gameObject == owner)
				{
					continue;
				}
				
				float dSq = Vector3.Distance(owner.transform.position, col.gameObject.transform.position);
					
				// Distance is measured to each collider's GameObject position, not its surface.
				// For example, with distance 5, an ally 8 units away stops the scan and sends
				// notAllWithin.
				if (dSq > distance.Value)
				{
					valid = false;

					break;
				}
			}

			if (valid)
			{
				Fsm.Event(allWithin);
			}
			else
			{
				Fsm.Event(notAllWithin);
			}
		}
	}
}
