/*
 * Sends the owner walking to the KeyHolder under the object named user_city that has the shortest
 * path distance, or to the configured target when that object has no KeyHolder. The move is issued
 * only when Locomotion reports that it can path to the chosen position.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions 
{
	[ActionCategory("Jallatro")]
	public class LocomotionSeekToTargetAction : FsmStateAction
	{
        public FsmOwnerDefault ownerFsmGameObject;
        public FsmOwnerDefault targetFsmGameObject;
        public FsmFloat distance;
        public FsmFloat randomArc;

		public override void Reset()
		{
		}
		
		public override void OnEnter()
		{
            var self = Fsm.GetOwnerDefaultTarget(ownerFsmGameObject);
            var target = Fsm.GetOwnerDefaultTarget(targetFsmGameObject);
            var castle = GameObject.Find("user_city");

            var keys = castle.GetComponentsInChildren<KeyHolder>();

            var locomotion = self.GetComponent<Locomotion>();
            // Whenever any KeyHolder exists and the owner has Locomotion, the nearest one
            // replaces the target set in the inspector.
            if(locomotion != null && keys != null && keys.Length > 0)
            {
                float closestDistance = float.MaxValue;
                foreach(KeyHolder holder in keys)
                {
                    // This uses Locomotion's total path distance, not straight-line distance. Only
                    // a strictly smaller distance wins, so on a tie the first holder found is
                    // kept.
                    float distance = locomotion.TotalDistanceToObject(holder.gameObject.transform.position);
                    if(distance < closestDistance)
                    {
                        closestDistance = distance;
                        target = holder.gameObject;
                    }
                }
            }

            bool moveTo = false;

			// When the owner has no Locomotion, moveTo stays false and nothing moves.
			if(locomotion != null)
            {
                moveTo = locomotion.CanPathToPosition(target.transform.position);
            }

            if(moveTo)
            {
                locomotion.MoveTo(target.transform.position);
            }



			Finish();
		}
	}
}
