/*
 * Sends named PlayMaker events through the FSM found on the game manager object.
 * SendGameObjectEvent either targets one receiver or broadcasts globally, and it also notifies PFX
 * for the receiver. SendProximityGameObjectEvent sends an event to each live DestroyableObject
 * inside a sphere on one layer. Both resolve the game FSM through GetGameFSM first and only log a
 * warning when it is absent.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Jallatro.Utils
{
    public class GameEventUtil
    {
        public static void SendGameObjectEvent(GameEventData gameEventData, bool global = false)
        {
            PlayMakerFSM gameFSM = GameEventUtil.GetGameFSM();
            if (gameFSM != null)
            {
                if (global)
                {
                    PlayMakerUtil.SendGlobalEvent(gameEventData.eventName, gameEventData.playMakerEventData);
                }
                else
                {
                    PlayMakerUtil.SendEventToGameObject(gameFSM, gameEventData.receiver, gameEventData.eventName, gameEventData.playMakerEventData);
                }
            }
            else
            {
                Debug.LogWarning("SendGameObjectEvent: GameFSM is null.");
            }

            // Runs even when the FSM is missing or the event was global. Unity's bool test on the
            // GameObject also skips receivers that have been destroyed.
            if (gameEventData.receiver)
            {
                // May be null for global events.
                PFX.Notify(gameEventData.receiver, gameEventData.eventName, 0f);
            }
        }

        public static void SendProximityGameObjectEvent(GameObject dispatcher, string eventName, float radius, int layerToTarget)
        {
            PlayMakerFSM gameFSM = GameEventUtil.GetGameFSM();
            if (gameFSM != null)
            {
                // Find all objects within given radius and with give target mask.
                LayerMask targetMask = 1 << layerToTarget;
                List<Collider> colliders = new List<Collider>(Physics.OverlapSphere(dispatcher.transform.position, radius, targetMask));

                foreach (Collider col in colliders)
                {
                    GameObject target = col.gameObject;
                    DestroyableObject test = target.GetComponent<DestroyableObject>();

                    // Send event to proximity target, if alive.
                    if (test == null || test.destroyed)
                    {
                        continue;
                    }

                    PlayMakerUtil.SendEventToGameObject(gameFSM, target, eventName, null);
                }
            }
            else
            {
                Debug.LogWarning("SendProximityGameObjectEvent: GameFSM is null.");
            }
        }

        private static PlayMakerFSM GetGameFSM()
        {
            PlayMakerFSM gameFSM = null;
            GameObject gameManager = GameHelper.GetGameManager();
            if (gameManager != null)
            {
                // Stays null when the game manager is missing or has no FSM by that name.
                gameFSM = PlayMakerUtil.GetPlayMakerFSM(gameManager, PlayMakerFsmName.GAME);
            }

            return gameFSM;
        }
    }
}
