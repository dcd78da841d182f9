// Stand-in for UnityEngine.SceneManagement: the active scene and scene loading through the host's scene table
// (UnityEngine.StandIn.Engine.RegisterScene). A load happens at the start of the next frame, as in Unity.
using UnityEngine.StandIn;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        readonly int m_index;
        readonly string m_name;
        internal Scene(int index, string name) { m_index = index; m_name = name; }

        public string name => m_name;
        public int buildIndex => m_index;
    }

    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => Engine.ActiveScene;
        public static void LoadScene(string sceneName) => Engine.QueueSceneLoad(sceneName, -1, false);
        public static void LoadScene(int sceneBuildIndex) => Engine.QueueSceneLoad(null, sceneBuildIndex, false);
        public static AsyncOperation LoadSceneAsync(string sceneName) => Engine.QueueSceneLoad(sceneName, -1, false);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Engine.QueueSceneLoad(sceneName, -1, mode == LoadSceneMode.Additive);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Engine.QueueSceneLoad(sceneName, -1, mode == LoadSceneMode.Additive);
    }
}
