/*
 * Broadcasts a named event from the owner to every other collider in a sphere around it. It
 * gathers the overlapping colliders and skips the owner's own object. Each remaining one gets a
 * game event whose payload carries the owner, so receivers can tell who shouted.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions {
    [ActionCategory("Jallatro")]
    [Tooltip("Allows a NPC unit to shout orders to nearby friendlies.")]
    public class ShoutOrdersAction : FsmStateAction {

        public FsmOwnerDefault fsmOwnerObject;
        public FsmString shoutEvent;
        public FsmFloat shoutRadius;

        [Tooltip("Repeat every frame.")]
        public bool everyFrame;

        public override void Reset() {
            fsmOwnerObject = null;
        }

        public override void OnEnter() {
            GameObject owner = Fsm.GetOwnerDefaultTarget(fsmOwnerObject);
            float radius = shoutRadius.Value;

            // The overlap query is filtered by a mask built only from the owner's own layer.
            int ignoreMask = Jallatro.Utils.LayerUtil.IncludeLayers(new int[] { owner.layer });

            Collider[] unitsInRange = Physics.OverlapSphere(owner.transform.position, radius, ignoreMask);
            foreach (Collider unit in unitsInRange) {
                // OverlapSphere returns colliders, so a unit with several colliders in range
                // receives the event once per collider.
                if (unit.gameObject != owner) {
                    FsmEventData fsmEventData = new FsmEventData();
                    fsmEventData.GameObjectData = owner;

                    GameEventData gameEventData = new GameEventData();
                    gameEventData.receiver = unit.gameObject;
                    gameEventData.eventName = shoutEvent.Value;
                    gameEventData.playMakerEventData = fsmEventData;

                    Jallatro.Utils.GameEventUtil.SendGameObjectEvent(gameEventData, false);
                }
            }

            if (!everyFrame) {
                Finish();
            }
        }

        public override void OnUpdate() {
            OnEnter();
        }
    }
}
