// Stand-in for UnityEngine (core module): SceneManager over scenes the host registers (no scene files), Scene, LoadSceneMode.
using System;
using Stubs;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Only Single exists here. Unity also has Additive, which keeps the scenes already loaded.
    /// </summary>
    public enum LoadSceneMode { Single }

    public struct Scene
    {
        internal readonly SceneData data;
        internal Scene(SceneData data) { this.data = data; }
        public string name => data?.name;
    }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        public static Scene GetActiveScene() => new Scene(SceneData.Active);
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => Scenes.Load(Scenes.Find(sceneName, -1), mode);
        public static void LoadScene(int sceneBuildIndex) => Scenes.Load(Scenes.Find(null, sceneBuildIndex), LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName) => Scenes.LoadAsync(Scenes.Find(sceneName, -1));

        internal static void ClearEvents() { sceneLoaded = null; activeSceneChanged = null; }
        internal static void RaiseLoaded(Scene s, LoadSceneMode m) => sceneLoaded?.Invoke(s, m);
        internal static void RaiseActiveChanged(Scene a, Scene b) => activeSceneChanged?.Invoke(a, b);
    }
}
