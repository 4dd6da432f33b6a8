// Stand-in for the Unity engine (not Unity itself): scenes. A load destroys what was not kept with
// DontDestroyOnLoad, has the host build the new scene, then raises sceneLoaded.
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Only Single exists; Unity also has Additive.
    /// </summary>
    public enum LoadSceneMode { Single }

    public struct Scene
    {
        internal Scene(string name) { this.name = name; }

        public string name { get; }
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => Engine.s_ActiveScene;

        /// <summary>Loads at the end of the current frame, as Unity does.</summary>
        public static void LoadScene(string sceneName) => Engine.RequestLoad(sceneName);

        public static void LoadScene(int sceneBuildIndex)
        {
            if (sceneBuildIndex >= 0 && sceneBuildIndex < Engine.s_Scenes.Count) Engine.RequestLoad(Engine.s_Scenes[sceneBuildIndex].name);
            else Debug.LogError($"Scene with build index {sceneBuildIndex} couldn't be loaded");
        }

        internal static void RaiseSceneLoaded(Scene scene) => sceneLoaded?.Invoke(scene, LoadSceneMode.Single);

        internal static void Reset() => sceneLoaded = null;
    }
}
