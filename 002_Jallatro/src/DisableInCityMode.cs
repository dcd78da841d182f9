/*
 * Switches its object off when a UserCitySceneController is present. RequestObjectPoolInit
 * activates the object and runs that check as a coroutine, and ObjectPoolInitComplete turns true
 * once the check has run.
 */
using UnityEngine;
using System.Collections;

public class DisableInCityMode : MonoBehaviour, IObjectPoolable
{
    private bool m_ObjectPoolInitialized;

    private IEnumerator ObjectPoolAwake()
    {
        bool isCity = GameHelper.GetGameManagerComponent<UserCitySceneController>() != null;

        // Set before deactivating, since that stops this coroutine.
        m_ObjectPoolInitialized = true;

        if (isCity)
        {
            gameObject.SetActive(false);
        }

        yield return new WaitForEndOfFrame();
    }

    public void RequestObjectPoolInit()
    {
        m_ObjectPoolInitialized = false;
        gameObject.SetActive(true);
        // Under an inactive parent the check is skipped, so ObjectPoolInitComplete keeps returning
        // false.
        if (gameObject.activeInHierarchy == true)
        {
            StartCoroutine(ObjectPoolAwake());
        }
    }

    public bool ObjectPoolInitComplete()
    {
        return m_ObjectPoolInitialized;
    }
}
