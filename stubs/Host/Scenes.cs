// The scenes of the game, standing in for the saved Unity scenes that are not here: each builder
// names a scene's root objects, their components, tags and the values a scene holds. The engine
// stand-in wires the remaining fields (see README.md).
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static class Scenes
    {
        public static string ServerAddress = "http://127.0.0.1:12350";

        public static void Register()
        {
            Player.AddScene("Boot", Boot);
            Player.AddScene("Login", Login);
            Player.AddScene("CreatePlayer", CreatePlayer);
            Player.AddScene("MapScene", MapScene);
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

        // A menu shows and hides through the UIToggler on its own object.
        private static T Menu<T>(string name, Transform parent = null) where T : BasicController
        {
            T menu = Add<T>(name, parent);
            menu.MenuToggler = menu.gameObject.AddComponent<UIToggler>();
            return menu;
        }

        // The dialogue box prefab: its text sits two levels under the box, which pages by the
        // height of that frame.
        private static TalkSystem TalkSystemPrefab()
        {
            var talk = Player.Prefab("TalkSystem").AddComponent<TalkSystem>();
            Transform frame = new GameObject("Frame").transform;
            frame.SetParent(talk.transform, false);
            talk.UITextParent = (RectTransform)new GameObject("TextParent").transform;
            talk.UITextParent.SetParent(frame, false);
            talk.UIText = Add<Text>("UIText", talk.UITextParent);
            return talk;
        }

        // The first scene: it checks the version and downloads the asset bundles, then loads Login.
        private static void Boot()
        {
            Add<GameResources>("Boot");
        }

        private static void Login()
        {
            Add<ServerScript>("ServerScript").Host = ServerAddress;
            LoginController login = Add<LoginController>("Login");
            Add<ServerConfig>("ServerConfig", login.transform);
        }

        // A new player picks a gender and a starter.
        private static void CreatePlayer()
        {
            MenuStarterController menu = Menu<MenuStarterController>("CreatePlayer");
            GameObject starter = Player.Prefab("StarterItemPrefab");
            starter.AddComponent<UISquadElement>();
            starter.AddComponent<Button>();
            menu.StarterItemPrefab = starter.transform;
            menu.OpeningDialog = Add<TalkDialogue>("OpeningDialog", menu.transform);
            menu.OpeningDialog.TalkSystem = TalkSystemPrefab();
            menu.OpeningDialog.Message = "Ciao @Name! Scegli se sei un ragazzo o una ragazza, poi il tuo primo compagno di avventura.";
        }

        private static void MapScene()
        {
            new GameObject("RootMapScene");
        }
    }
}
