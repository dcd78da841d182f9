/*
 * Advances a release counter through its unit prefabs, one per release. A release happens while
 * the Player-tagged object is within spawnRange, with at least spawnRate seconds between releases.
 */
using UnityEngine;

public class UnitContainer : MonoBehaviour {

    public GameObject[] unitsPrefabs;

    public float spawnRange = 60f;
    public float spawnRate = 4f; // time (in seconds) between spawning

    private GameObject m_player;
    private int m_spawned;
    private float m_lastSpawnedTime;

    // Update is called once per frame
	void Update () {
        // The player is looked up every frame until one is found, so it may appear later in the
        // scene.
        if (!m_player)
        {
            m_player = GameObject.FindGameObjectWithTag("Player");
        }
        

        // Releases stop once every prefab has been counted. Because m_lastSpawnedTime starts at 0,
        // the first release cannot happen before Time.time reaches spawnRate, which is 4 seconds
        // by default.
        if (m_player && m_spawned < unitsPrefabs.Length  && Time.time - m_lastSpawnedTime >= spawnRate)
        {
            float distance = Vector3.Distance(m_player.transform.position, transform.position);
			Debug.Log("check range");
            if (distance <= spawnRange)
			{
				Debug.Log("Range hit");
				releaseTroop();
                m_lastSpawnedTime = Time.time;
			}
        }
	}

    public void releaseTroop()
    {
            // A null prefab entry stops the counter at that index, so later entries are never
            // reached.
            if(unitsPrefabs[m_spawned])
            {
                m_spawned ++;
            }
    }
}
