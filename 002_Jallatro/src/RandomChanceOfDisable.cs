/*
 * Gives pooled scenery a position-seeded chance to deactivate in assault or city scenes, and
 * otherwise a random yaw. RequestObjectPoolInit activates the object and starts ObjectPoolAwake,
 * which waits for the frame end. It then either turns the object off, or restores the captured
 * rotation and adds a random 0 to 360 degree turn about up. ObjectPoolInitComplete reports the
 * flag that ObjectPoolAwake sets.
 */
using UnityEngine;
using System.Collections;

public class RandomChanceOfDisable : MonoBehaviour, IObjectPoolable
{
	// Inspector
	// -----------------------------------------
	public float chanceOfSelfDestruct = 0.5f;
	public bool selfDestructInAssault = true;
	public bool selfDestructInCity = true;

    public bool applyRandomRotation = true;

    // Private 
    private Quaternion m_originalRotation;

    private bool m_ObjectPoolInitialized = false;

    Coroutine m_localCoroutineReference;

	IEnumerator ObjectPoolAwake()
	{
        // Setup any dependencies needed for the initialization
        m_originalRotation = transform.localRotation;

        // After this yield StartCoroutine has returned, so m_localCoroutineReference holds this
        // coroutine when it is checked below.
        yield return new WaitForEndOfFrame();

        // Main rotate logic
		int seed = (int)(transform.position.x * 123 + transform.position.z);
		System.Random random = new System.Random(seed);

		bool isAssaultScene = GameHelper.GetGameManagerComponent<AssaultSceneController>() != null;
		bool isCityScene = GameHelper.GetGameManagerComponent<UserCitySceneController>() != null;

		bool selfDestruct = ((selfDestructInAssault && isAssaultScene) || (selfDestructInCity && isCityScene));

        // The same position always gives the same draws; the destruct roll consumes a draw only
        // when selfDestruct is true, and then the rotation uses the second value instead of the
        // first.
        if (selfDestruct && ((float)random.NextDouble() < chanceOfSelfDestruct))
		{
            if (m_localCoroutineReference != null)
            {
                this.StopCoroutine(m_localCoroutineReference);

			    gameObject.SetActive (false);
            }
		}
		else
        {
            if (applyRandomRotation)
            {
                gameObject.transform.localRotation = m_originalRotation;
                gameObject.transform.Rotate(Vector3.up, (float)random.NextDouble() * 360.0f);
            }
		}

        m_ObjectPoolInitialized = true;
	}

    public void RequestObjectPoolInit()
    {
        m_ObjectPoolInitialized = false;

        gameObject.SetActive(true);

        if (gameObject.activeInHierarchy)
        {
            m_localCoroutineReference = StartCoroutine(ObjectPoolAwake());
        }
    }

    public bool ObjectPoolInitComplete()
    {
        return m_ObjectPoolInitialized;
    }
}
