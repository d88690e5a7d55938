// Stand-in for the Unity engine: scenes. Scenes are engine content that this stand-in does not
// hold: objects are created in the one start scene, and loading any other scene logs that it is
// absent. No scene can be streamed, so Application.CanStreamedLevelBeLoaded is false for all.
namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene
    {
        readonly string m_Name;
        readonly string m_Path;

        internal Scene(string name, string path)
        {
            m_Name = name;
            m_Path = path;
        }

        public string name
        {
            get { return m_Name; }
        }

        public string path
        {
            get { return m_Path; }
        }

        internal bool IsValid()
        {
            return m_Name != null;
        }
    }

    public static class SceneManager
    {
        internal static readonly Scene StartScene = new Scene("Start", "Assets/Scenes/Start.unity");
        internal static readonly Scene DontDestroyOnLoadScene = new Scene("DontDestroyOnLoad", "");
        static Scene s_Active = StartScene;

        public static Scene GetActiveScene()
        {
            return s_Active;
        }

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.IsValid() || scene.name == DontDestroyOnLoadScene.name)
            {
                Debug.LogError("SceneManager.SetActiveScene: the scene is not loaded.");
                return false;
            }
            s_Active = scene;
            return true;
        }

        // The start scene if it has that name; otherwise an invalid scene (no other scene loads).
        public static Scene GetSceneByName(string name)
        {
            return name == StartScene.name ? StartScene : default(Scene);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            Debug.LogErrorFormat("Scene '{0}' couldn't be loaded: scenes are engine content that this build does not hold.", sceneName);
            return null;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            Debug.LogErrorFormat("Scene '{0}' couldn't be unloaded: it is not loaded.", sceneName);
            return null;
        }

        internal static void Reset()
        {
            s_Active = StartScene;
        }
    }
}
