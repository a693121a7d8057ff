// The scenes of the game, standing in for the saved Unity scenes that are not here: each builder
// names a scene's root objects, their components, tags and the values a scene holds. The engine
// stand-in wires the remaining fields (see README.md).
using UnityEngine;

namespace Host
{
    public static class Scenes
    {
        public static string ServerAddress = "http://127.0.0.1:12350";

        public static void Register()
        {
            Player.AddScene("Boot", Boot);
            Player.AddScene("Login", Login);
        }

        private static T Add<T>(string name, Transform parent = null) where T : Component
        {
            var go = new GameObject(name);
            if (parent != null)
            {
                go.transform.SetParent(parent, false);
            }
            return go.AddComponent<T>();
        }

        // The first scene: it checks the version and downloads the asset bundles, then loads Login.
        private static void Boot()
        {
            Add<GameResources>("Boot");
        }

        private static void Login()
        {
            new GameObject("Login");
        }
    }
}
