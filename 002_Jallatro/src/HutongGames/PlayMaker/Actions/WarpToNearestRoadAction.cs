/*
 * Moves the owner to the closest transform under the "roadContainer" object, using
 * Locomotion.WarpTo. The search is a linear scan of straight-line distances.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions {
    [ActionCategory("Jallatro")]
    [Tooltip("Action that will warp the owner to the nearest road tile.")]
    public class WarpToNearestRoadAction : FsmStateAction {

        public FsmOwnerDefault fsmOwnerObject;

        [Tooltip("Event to send when warp is complete.")]
        public FsmEvent warpComplete;

        public override void OnEnter() {
            DoWarpToRoad();

            Finish();
        }

        void DoWarpToRoad() {
            GameObject owner = Fsm.GetOwnerDefaultTarget(fsmOwnerObject);

            GameObject roadContainer = GameObject.Find("roadContainer");
            if (roadContainer != null && owner != null) {
                // GetComponentsInChildren includes the container's own transform, so the
                // container's position is also a candidate.
                Transform[] roadLocations = roadContainer.GetComponentsInChildren<Transform>();
                float closestDistance = float.MaxValue;
                // If nothing is closer, the owner stays where it is.
                Vector3 closestRoad = owner.transform.position;

                foreach (Transform roadLocation in roadLocations) {
                    float distance = Vector3.Distance(owner.transform.position, roadLocation.position);
                    if (distance < closestDistance) {
                        closestDistance = distance;
                        closestRoad = roadLocation.position;
                    }
                }

                Locomotion locomotion = owner.GetComponent<Locomotion>();
                if (locomotion != null) {
                    locomotion.WarpTo(closestRoad);
                }
            }

            // warpComplete fires even when no container, owner or Locomotion was found, so the FSM
            // always moves on.
            Fsm.Event(warpComplete);
        }
    }
}
