// Stand-in for the Parse SDK's ParseInitializeBehaviour: the component whose Awake connects the client;
// here it hands the application id and server address to the in-process server stand-in. Its object is kept across
// scene loads (DontDestroyOnLoad), as the game's code expects: SessionManager and UltraLoadManager find it in every scene.
using Parse.StandIn;
using UnityEngine;

namespace Parse
{
    public class ParseInitializeBehaviour : MonoBehaviour
    {
        public string applicationID;
        public string dotnetKey;
        public string server;

        public virtual void Awake()
        {
            ParseServer.ApplicationId = applicationID;
            ParseServer.ServerUrl = server;
            DontDestroyOnLoad(gameObject);
        }
    }
}
