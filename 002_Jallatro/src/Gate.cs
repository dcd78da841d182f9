/*
 * Opens a gate for passage: it disables the gate's collider and nav mesh obstacle so units can
 * walk and path through, sinks every post and end object over one second, and plays the gate-off
 * sound.
 */
using UnityEngine;
using System.Collections.Generic;

public class Gate : MonoBehaviour {
  private const float TWEEN_DURATION = 1f;
  private const float GATE_POST_HEIGHT = 1.3f;
  private const float GATE_END_HEIGHT = 2.25f;

  public List<GameObject> gatePosts;

  public List<GameObject> gateEnds;

  public void Open() {
    Collider collider = gameObject.GetComponent<Collider> ();
    if (collider != null) {
      collider.enabled = false;
    }

    NavMeshObstacle navMeshObstacle = gameObject.GetComponent<NavMeshObstacle> ();
    if (navMeshObstacle != null) {
      navMeshObstacle.carving = false;
      navMeshObstacle.enabled = false;
    }

    foreach (GameObject obj in gatePosts) {
      // moveLocalY targets an absolute local height, so posts end at -1.3 and ends at -2.25
      // whatever height they start from.
      LeanTween.moveLocalY(obj, -1f * GATE_POST_HEIGHT, TWEEN_DURATION);
    }
    foreach (GameObject obj in gateEnds) {
      LeanTween.moveLocalY(obj, -1f * GATE_END_HEIGHT, TWEEN_DURATION);
    }
    
    MonoBehaviourSingleton<UltraSoundManager>.instance.PlayClip(Jallatro.Constants.AudioClipName.BuildingToggleGateOff, false);
  }
}
