/*
 * Loads the named scene as soon as the object wakes, either added to the scenes already open or
 * replacing them. An empty name only logs a message.
 */
using UnityEngine;

public class LevelLoader : MonoBehaviour
{
	public string SceneName = string.Empty;
	public bool Additive = true;
        void Awake()
        {
            if (SceneName != string.Empty)
            {
                if (Additive)
                {
                    Application.LoadLevelAdditive(SceneName);
                }
                else
                {
                    Application.LoadLevel(SceneName);
                }
            }
            else
            {
                Debug.Log("No Scene Picked");
            }
        }
}
