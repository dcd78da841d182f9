using UnityEngine;
using System.Collections;

/// <summary>
/// Instantiate prefab on awake.
/// </summary>
public class InstantiatePrefabOnAwake : MonoBehaviour, IObjectPoolable {

  public GameObject prefab;
  private GameObject m_createdObject;
  private bool m_ObjectPoolInitialized = false;

  /// <summary>
  /// Awake this instance.
  /// </summary>
  private void Awake() {
    // Create our instance.
    Init();
  }

  // IObjectPoolable ------------------------------------------------------------

  /// <summary>
  /// Re-initializes this object when it is reused from a pool.
  /// </summary>
  private IEnumerator ObjectPoolAwake() {
    // Create our instance.
    Init();
    yield return new WaitForEndOfFrame();
    m_ObjectPoolInitialized = true;
  }

  public void RequestObjectPoolInit() {
    m_ObjectPoolInitialized = false;
    if(gameObject.activeInHierarchy) {
      StartCoroutine(ObjectPoolAwake());
    }
  }

  public bool ObjectPoolInitComplete() {
    return m_ObjectPoolInitialized;
  }

  // Private --------------------------------------------------------------------

  /// <summary>
  /// Re-creates our spawned prefab.
  /// </summary>
  private void Init() {
    // Destroy the previous instance first.
    if(m_createdObject != null) {
      Destroy(m_createdObject);
    }

    // Create a copy of our prefab.
    if(prefab != null) {
      m_createdObject = Instantiate(prefab);

      // Match transforms with this object.
      m_createdObject.transform.parent = transform.parent;
      m_createdObject.transform.localScale = transform.localScale;
      m_createdObject.transform.position = transform.position;
      m_createdObject.transform.rotation = transform.rotation;
    }
  }

}
