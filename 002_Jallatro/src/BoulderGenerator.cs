/*
 * Removes any CharacterController from its object at Start and again on every pool
 * reinitialization, then reports pool init complete after the end of that frame.
 */
using UnityEngine;
using System.Collections;

public class BoulderGenerator : MonoBehaviour, IObjectPoolable {
    private bool m_ObjectPoolInitialized = false;

    void Start(){
        MakeUntargetable();
    }

    private void MakeUntargetable() {
        CharacterController charCon = GetComponent<CharacterController>();
        if (charCon != null) {
            Destroy(charCon);
        }
    }

    private IEnumerator ObjectPoolAwake() {
        MakeUntargetable();
        yield return new WaitForEndOfFrame();
        m_ObjectPoolInitialized = true;
    }

    /// <summary>
    /// On an inactive object the coroutine is not started, so completion stays false.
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
}
