// The scenes of the game, standing in for the saved Unity scenes that are not here: each builder
// names a scene's root objects, their components, tags and the values a scene holds. The engine
// stand-in wires the remaining fields (see README.md).
using System.Collections.Generic;
using Mapbox.Unity.Location;
using Mapbox.Unity.Map;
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
            Player.AddScene("Preload", Preload);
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

        // A menu shows and hides through the UIToggler on its own object; a menu of the map starts
        // hidden.
        private static T Menu<T>(string name, Transform parent = null, bool hidden = false) where T : BasicController
        {
            T menu = Add<T>(name, parent);
            menu.MenuToggler = menu.gameObject.AddComponent<UIToggler>();
            if (hidden)
            {
                Add<Button>("Close", menu.transform).onClick.AddListener(menu.MenuToggler.Hide);
                menu.gameObject.SetActive(false);
            }
            return menu;
        }

        // A prefab whose root holds these components.
        private static Transform Prefab(string name, params System.Type[] components)
        {
            GameObject prefab = Player.Prefab(name);
            foreach (System.Type c in components)
            {
                prefab.AddComponent(c);
            }
            return prefab.transform;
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

        // A short stop on the way to the map.
        private static void Preload()
        {
            Add<PreloadScript>("Preload");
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

        // The map: the world around the player, its markers and menus.
        private static void MapScene()
        {
            Add<ServerScript>("ServerScript").Host = ServerAddress;
            Transform root = new GameObject("RootMapScene").transform;

            var map = Add<AbstractMap>("Map", root);
            map.InitializeOnStart = false;
            map.gameObject.AddComponent<LocationTileProvider>().UseTransformLocationProvider = true;
            Add<LocationProviderFactory>("LocationProviderFactory", root);
            var picker = Add<PositionPicker>("PositionPicker", root);
            picker.enabled = false;
            var pickerToggle = Add<Toggle>("PositionPickerToggle", root);
            pickerToggle.isOn = false;
            pickerToggle.onValueChanged.AddListener(on => picker.enabled = on);

            var player = new GameObject("Player") { tag = "Player" };
            player.transform.SetParent(root, false);
            player.AddComponent<SpriteEntityMarker>();
            player.AddComponent<MyPlayerMarker>();
            Add<Light>("PlayerLight", player.transform);
            Add<Light>("Sun", root).tag = "Sun";
            Add<UIUserPlate>("UserPlate", root);
            Add<MapWaiter>("MapWaiter", root);
            Add<TopBarController>("TopBar", root);
            Add<UINotifiesBadge>("NotifiesBadge", root).gameObject.SetActive(false);
            Add<FlashBadgesController>("FlashBadges", root);

            var preview = Menu<MenuEntityPreview>("MenuEntityPreview", root, true);
            preview.MonsterPanel = Menu<MonsterPreviewPanel>("MonsterPanel", preview.transform, true);
            preview.HospitalPanel = Menu<HospitalPreviewPanel>("HospitalPanel", preview.transform, true);
            preview.MarketPanel = Menu<MarketPreviewPanel>("MarketPanel", preview.transform, true);
            preview.GymPanel = Menu<GymPreviewPanel>("GymPanel", preview.transform, true);
            preview.LeaguePanel = Menu<LeaguePreviewPanel>("LeaguePanel", preview.transform, true);
            preview.DungeonPanel = Menu<DungeonPreviewPanel>("DungeonPanel", preview.transform, true);
            preview.MultiRoomDungeonPanel = Menu<GenericEntityPreviewPanel>("MultiRoomDungeonPanel", preview.transform, true);
            preview.TrainerPanel = Menu<TrainerPreviewPanel>("TrainerPanel", preview.transform, true);
            preview.PokestopPanel = Menu<PokestopPreviewPanel>("PokestopPanel", preview.transform, true);
            preview.BattleTowerPanel = Menu<BattleTowerPreviewPanel>("BattleTowerPanel", preview.transform, true);
            preview.RaidTowerPanel = Menu<RaidTowerPreviewPanel>("RaidTowerPanel", preview.transform, true);

            var camera = new GameObject("Main Camera") { tag = "MainCamera" };
            camera.transform.SetParent(root, false);
            camera.AddComponent<Camera>();
            var follow = camera.AddComponent<FollowCamera>();
            follow.EntityPreviewMenu = preview;
            follow.Target = player.transform;

            var updater = Add<GameViewUpdater>("GameViewUpdater", root);
            Transform marker = Prefab("MarkerPrefab", typeof(SpriteEntityMarker), typeof(Collider));
            Transform monster = Prefab("MonsterMarkerPrefab", typeof(MonsterEntityMarker), typeof(Collider));
            updater.MarkerPrefabs = new List<GameViewUpdater.MarkerPrefab>
            {
                new GameViewUpdater.MarkerPrefab { BaseType = "Monster", Prefab = monster.GetComponent<EntityMarker>() },
                new GameViewUpdater.MarkerPrefab { BaseType = string.Empty, Prefab = marker.GetComponent<EntityMarker>() }
            };
            updater.NotCovered = Add<Text>("NotCovered", updater.transform).gameObject;
            updater.NotCovered.GetComponent<Text>().text = "Nessuna copertura in questa zona";
            updater.NotCovered.SetActive(false);
            Add<RTEClientComponent>("RTE", root);

            var events = Menu<MenuGameEventsController>("MenuGameEvents", root, true);
            Add<Button>("ButtonEvents", root).onClick.AddListener(events.Open);
            Player.Written(events.gameObject);
            events.ListItemPrefab = Prefab("EventItemPrefab", typeof(UIEventsRow), typeof(Button));
            events.HeaderItemPrefab = Prefab("HeaderItemPrefab", typeof(Text));
            var invites = Menu<MenuPendingInvitesController>("MenuPendingInvites", root, true);
            Add<Button>("ButtonInvites", root).onClick.AddListener(invites.Open);
            invites.ListItemPrefab = Prefab("InviteItemPrefab", typeof(Button), typeof(Text));
            Menu<BattleInvite1VS1Preview>("BattleInvite", root, true);
            Menu<TradeMonsterInvitePreview>("TradeInvite", root, true);
            Menu<InviteChangeNameController>("ChangeNameInvite", root, true);
            Menu<MenuTerritoryInformation>("MenuTerritoryInformation", root, true);
            Menu<MenuOnMapController>("MenuOnMap", root, true).ListItemPrefab = Prefab("OnMapItemPrefab", typeof(UIOnMapRow), typeof(Button));

            var chats = Menu<ChatsMenuController>("MenuChats", root, true);
            chats.FlashChatPrefab = Prefab("FlashChatPrefab", typeof(FlashChatMessageController));
            var notifications = Add<ChatNotifications>("ChatNotifications", root);
            notifications.OnNewChatMessage = new OnChatMessageHandler();
            notifications.OnNewChatMessage.AddListener(chats.OnNewChatMessage);
            SocialMenus(root);
        }

        // The trainer's profile and the social screens. Each is one object, which the wiring hands
        // to every field of its type (the friend panel, the chat, the invites); the map's buttons
        // open them.
        private static void SocialMenus(Transform root)
        {
            T Opened<T>(string name, string button) where T : BasicController
            {
                T menu = Menu<T>(name, root, true);
                Add<Button>(button, root).onClick.AddListener(menu.Open);
                return menu;
            }
            void Press(string name, Transform parent, UnityEngine.Events.UnityAction action)
            {
                Add<Button>(name, parent).onClick.AddListener(action);
            }
            Add<SystemAudio>("SystemAudio", root);

            var trainer = Menu<MenuTrainerController>("MenuTrainer", root, true);
            Press("ButtonProfile", root, () => { trainer.SetTrainerToShow("me"); trainer.Open(); });
            trainer.ExpBar = Add<BarController>("ExpBar", trainer.transform);
            trainer.ExpBar.LabelFormat = "{0}/{1}";
            Transform edit = new GameObject("Edit").transform;
            edit.SetParent(trainer.transform, false);
            trainer.TransformToEnableIfItsMe = new[] { edit };
            trainer.UIChangeNameField = Add<InputField>("UIChangeNameField", edit);
            Press("ChangeName", edit, trainer.ChangeName);
            Press("PickFromGallery", edit, trainer.PickFromGallery);
            var mastery = Prefab("MasteryBarPrefab", typeof(UIMasteryBar)).GetComponent<UIMasteryBar>();
            mastery.UIElement = Add<Image>("UIElement", mastery.transform).transform;
            Add<Text>("Text", mastery.UIElement);
            trainer.UIMasteryBarPrefab = mastery.transform;
            trainer.UIClassBox = new TrainerClassBox[2];
            for (int i = 0; i < trainer.UIClassBox.Length; i++)
            {
                int slot = i;
                trainer.UIClassBox[i] = Add<TrainerClassBox>("ClassBox", trainer.transform);
                trainer.UIClassBox[i].gameObject.AddComponent<Button>().onClick.AddListener(() => trainer.OpenChangeClass(slot));
            }
            Menu<BadgePreviewController>("BadgePreview", root, true);
            Menu<MenuClassSelectorController>("MenuClassSelector", root, true);

            var team = Opened<MenuSelectTeamController>("MenuSelectTeam", "ButtonTeam");
            team.entryDialog = Add<TalkDialogue>("EntryDialog", team.transform);
            team.exitDialog = Add<TalkDialogue>("ExitDialog", team.transform);
            team.entryDialog.TalkSystem = team.exitDialog.TalkSystem = TalkSystemPrefab();
            team.entryDialog.Message = "@Name, scegli la squadra con cui conquistare la tua città!";
            team.exitDialog.Message = "Benvenuto nella squadra!";

            var friends = Opened<MenuFriendsListController>("MenuFriends", "ButtonFriends");
            Opened<MenuFriendsListController>("MenuParty", "ButtonParty").FriendListName = "party";
            Menu<UIFriendsAction>("FriendsAction", root, true).MenuFriendsToUpdate = friends;
            Opened<MenuSearchFriendsListController>("MenuSearchFriends", "ButtonSearch");
            // A trade's own slot is the button that picks the monster to offer.
            var trade = root.Find("TradeInvite").GetComponent<TradeMonsterInvitePreview>();
            trade.MyElement = Add<UITradeElement>("MyElement", trade.transform);
            trade.MyElement.gameObject.AddComponent<Button>().onClick.AddListener(trade.OpenSquad);
            Menu<ChatController>("MenuChat", root, true);
            Press("ButtonChats", root, root.Find("MenuChats").GetComponent<ChatsMenuController>().Open);

            var config = Opened<MenuConfig>("MenuConfig", "ButtonConfig");
            Toggle Switch(string name, UnityEngine.Events.UnityAction toggled)
            {
                var toggle = Add<Toggle>(name, config.transform);
                toggle.onValueChanged.AddListener(on => toggled());
                return toggle;
            }
            config.UIVibrateOnAppear = Switch("UIVibrateOnAppear", config.ToggleVibrate);
            config.UIPrefretchDetails = Switch("UIPrefretchDetails", config.TogglePrefetch);
            config.UIAudio = Switch("UIAudio", config.ToggleAudio);
            config.UIVSync = Switch("UIVSync", config.ToggleVSync);
            config.UIMenuAnimation = Switch("UIMenuAnimation", config.ToggleMenuAnim);
            Press("Feedback", config.transform, config.LeaveFeedback);
            Press("Logout", config.transform, config.Logout);
        }
    }
}
