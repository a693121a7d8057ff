// Stand-in for the Unity engine: scenes. A scene is what its builder (registered by the host) makes;
// "Scenes/Login" and "Login" name one scene.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    internal sealed class SceneData
    {
        internal static readonly SceneData DontDestroy = new SceneData("DontDestroyOnLoad");
        internal static readonly SceneData Assets = new SceneData("Assets") { Loaded = false };

        internal SceneData(string name)
        {
            Name = name;
        }

        internal string Name { get; }

        internal bool Loaded { get; set; } = true;
    }

    public struct Scene
    {
        internal readonly SceneData Data;

        internal Scene(SceneData data)
        {
            Data = data;
        }

        public string name
        {
            get { return Data?.Name; }
        }
    }

    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public static class SceneManager
    {
        internal static readonly List<SceneData> Loaded = new List<SceneData> { SceneData.DontDestroy };
        internal static SceneData Active;

        internal static IEnumerable<GameObject> AllObjects()
        {
            return Player.Objects.Where(g => !g.destroyed && g.sceneData != null && g.sceneData.Loaded).ToList();
        }

        // Root objects of the loaded scenes, the scenes in load order with DontDestroyOnLoad last.
        internal static IEnumerable<GameObject> Roots()
        {
            List<GameObject> roots = AllObjects().Where(g => g.transform.parent == null).ToList();
            return Loaded.Skip(1).Concat(new[] { SceneData.DontDestroy }).SelectMany(s => roots.Where(g => g.sceneData == s)).ToList();
        }

        public static Scene GetActiveScene()
        {
            return new Scene(Active);
        }

        public static void LoadScene(string sceneName)
        {
            LoadScene(sceneName, LoadSceneMode.Single);
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            Player.QueueLoad(sceneName, mode, null);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            return LoadSceneAsync(sceneName, LoadSceneMode.Single);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            Player.QueueLoad(sceneName, mode, op);
            return op;
        }

        public static bool UnloadScene(string sceneName)
        {
            SceneData scene = Loaded.FirstOrDefault(s => s.Name == Player.SceneName(sceneName));
            if (scene == null || scene == SceneData.DontDestroy)
            {
                return false;
            }
            Player.Unload(scene);
            return true;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            // Unloading here finishes at once, and an already finished operation is returned,
            // whereas Unity's UnloadSceneAsync returns an operation that completes over later
            // frames.
            return UnloadScene(sceneName) ? AsyncOperation.Finished() : null;
        }
    }
}
