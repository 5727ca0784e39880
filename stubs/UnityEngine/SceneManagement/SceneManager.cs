// Stand-in for Unity's SceneManager: a load ends the frame and calls the builder that the start registered.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
        public bool isLoaded => name != null;
        public bool IsValid() => name != null;
    }

    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        /// <summary>Scene names in build order (for loads by index).</summary>
        public static readonly List<string> BuildOrder = new List<string>();
        private static Scene _active;
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static int sceneCount => 1;
        public static int sceneCountInBuildSettings => BuildOrder.Count;

        public static Scene GetActiveScene() => _active;
        internal static void SetActive(string name) => _active = new Scene { name = name, buildIndex = BuildOrder.IndexOf(name) };
        internal static void RaiseLoaded(string name) => sceneLoaded?.Invoke(_active, LoadSceneMode.Single);

        public static void LoadScene(string sceneName) => Engine.RequestScene(sceneName);
        /// <summary>
        /// The mode is ignored, so every load replaces the scene, whereas Unity's Additive mode
        /// keeps the scenes already loaded.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Engine.RequestScene(sceneName);
        public static void LoadScene(int sceneBuildIndex) => Engine.RequestScene(BuildOrder[sceneBuildIndex]);
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            Engine.RequestScene(sceneName);
            sceneLoaded += Done;
            void Done(Scene s, LoadSceneMode m) { sceneLoaded -= Done; op.Complete(); }
            return op;
        }
    }
}
