using System.Collections;
using UnityEngine;
using Jallatro;

/// <summary>
///   Disable an item if it is in assault mode scene.
/// </summary>
public class DisableInAssaultMode : MonoBehaviour, IObjectPoolable
{
    private bool m_ObjectPoolInitialized;
    Coroutine m_localCoroutineReference;

    /// <summary>
    ///   Catches IObjectPoolable initializtion just after object pool is ready.
    /// </summary>
    private IEnumerator ObjectPoolAwake()
    {   
        yield return new WaitForEndOfFrame();

        // Disables Game Element in Assault Mode Scene
        bool isAssaultScene = GameHelper.GetGameManagerComponent<AssaultSceneController>() != null;

        if (isAssaultScene && m_localCoroutineReference != null)
        {

            StopCoroutine(m_localCoroutineReference);
            gameObject.SetActive(false);
        }

        yield return new WaitForEndOfFrame();

        m_ObjectPoolInitialized = true;
    
    }
    
    public void RequestObjectPoolInit()
    {
        m_ObjectPoolInitialized = false;
        gameObject.SetActive(true);
        if (gameObject.activeInHierarchy == true)
        {
           m_localCoroutineReference = StartCoroutine(ObjectPoolAwake());
        }
    }
    public bool ObjectPoolInitComplete()
    {  
        return m_ObjectPoolInitialized;
    }
}
