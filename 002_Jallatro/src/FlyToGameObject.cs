/*
 * After delayBeforeStart seconds counts down, sets this object's Rigidbody velocity every frame to
 * point from its collider's centre toward the target collider's centre plus offsetFromTarget.
 * Start only logs a missing target or Rigidbody; Update then does nothing in those cases.
 */
using UnityEngine;

public class FlyToGameObject : MonoBehaviour {
    public GameObject target;
    public float delayBeforeStart;
    public Vector3 offsetFromTarget = Vector3.zero;
    public float speed = 7;

    void Start () {
        if (target == null) {
            Debug.LogError("We need a target to work..");   
        }
        if (this.GetComponent<Rigidbody>()== null) {
            Debug.LogError("We need a rigidBody to work..");    
        }
    }

    void Update () {
        if (delayBeforeStart > 0) {
            delayBeforeStart -= Time.deltaTime;
        }
        else {   
            if (target != null) {
                Collider targetCollider = target.GetComponent<Collider>();
                Collider myCollider = this.gameObject.GetComponent<Collider>();
                
                if (targetCollider != null && myCollider != null) {
                    // The direction is normalised, so speed stays constant whatever the distance,
                    // and it is zero when both centres coincide.
                    var dir = this.offsetFromTarget + targetCollider.bounds.center - myCollider.bounds.center;
                    // Multiplying by Time.timeScale stops the motion while the game is paused at a
                    // time scale of 0.
                    var speedDir = dir.normalized * this.speed * Time.timeScale;
                    var rigidbody = GetComponent<Rigidbody>();

                    if (rigidbody != null) {
                        rigidbody.velocity = speedDir;
                    }
                }
            }
        }
    }
}
