/*
 * Multiplies the object's scale by scale once at Start and, when UnitStats exists, multiplies
 * BaseMass and optionally divides BaseMoveSpeed by it.
 */
using UnityEngine;

public class ScaleUnit : MonoBehaviour {

  public float scale = 1.0f;
  public bool sameMoveSpeed = true;

  void Start() {
    gameObject.transform.localScale = gameObject.transform.localScale * scale;
    UnitStats us = gameObject.GetComponent<UnitStats>();
    if (us != null) {
      us.BaseMass *= scale;
      if (sameMoveSpeed) {
        us.BaseMoveSpeed /= scale;
      }
    }
  }

}
