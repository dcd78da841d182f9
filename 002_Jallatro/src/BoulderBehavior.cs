/*
 * Pooled boulder that reacts to the first contact with an object on layerMask: it pushes
 * projectileReference's Rigidbody upward and shrinks itself to zero after a delay. Later contacts
 * are ignored until the pool reinitializes it, which cancels the shrink, restores the original
 * scale and reports completion after the end of the frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Jallatro.Utils;
using Jallatro.Serialization;

public class BoulderBehavior : MonoBehaviour, IObjectPoolable {
    public GameObject projectileReference;
    public LayerMask layerMask;

    /// <summary>
    /// Captured in Awake so that a pool reset can undo the shrink tween.
    /// </summary>
    private Vector3 m_startingScale;
    private int m_scaleTweenID;
    private bool m_ObjectPoolInitialized = false;
    private bool m_canBeDestroyed = true;

    void Awake(){
        m_startingScale = gameObject.transform.localScale;
    }

    private IEnumerator ObjectPoolAwake() {
        m_canBeDestroyed = true;
        // The pending shrink from a previous use is cancelled first; otherwise it could still
        // scale the reused boulder to zero.
        LeanTween.cancel(gameObject, m_scaleTweenID);
        gameObject.transform.localScale = m_startingScale;
        yield return new WaitForEndOfFrame();
        m_ObjectPoolInitialized = true;
    }

    /// <summary>
    /// When the object is inactive no coroutine starts, and ObjectPoolInitComplete keeps returning
    /// false.
    /// </summary>
    public void RequestObjectPoolInit() {
        m_ObjectPoolInitialized = false;
        if (this.gameObject.activeInHierarchy) {
            StartCoroutine(ObjectPoolAwake());
        }
    }

    public bool ObjectPoolInitComplete() {
        return m_ObjectPoolInitialized;
    }

    public void OnTriggerEnter(Collider collider){
        // Overlaps with other trigger colliders are ignored; only solid colliders count.
        if(collider.isTrigger == false){
            OnTouch(collider.gameObject);
        }
    }

    public void OnCollisionEnter(Collision otherCollision){
        OnTouch(otherCollision.gameObject);
    }

    void OnTouch(GameObject other){
        if(m_canBeDestroyed == false){
            return;
        }
        if(other != null && LayerUtil.IsInLayerMask(other, layerMask)){
            // Upward force of 350 on the projectile's Rigidbody, then a 0.25 s shrink to zero that
            // starts after 2 s.
            Rigidbody rigidBody = projectileReference.GetComponent<Rigidbody>();
            if(rigidBody != null){
                rigidBody.AddForce(Vector3.up * 350);
                LTDescr tween = LeanTween.scale(gameObject, Vector3.zero, 0.25f).setDelay(2f);
                m_scaleTweenID = tween.id;
            }
            // Set even when no Rigidbody was found, so only the first matching contact ever has an
            // effect.
            m_canBeDestroyed = false;
        }
    }
}
