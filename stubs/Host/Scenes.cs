// The scenes of the game, standing in for the saved Unity scenes that are not here: each builder
// names a scene's root objects, their components, tags and the values a scene holds. The engine
// stand-in wires the remaining fields (see README.md).
using System.Collections.Generic;
using System.Linq;
using Mapbox.Unity.Location;
using Mapbox.Unity.Map;
using UnityEngine;
using UnityEngine.Events;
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
            Player.AddScene("EvolveScene", EvolveScene);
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
            MonsterMenus(root);
        }

        // The squad, box, bag, market, eggs, evolution, dex, quests, spawn level and secret gift.
        // The screens these open (MenuSquad, MenuMonster, MenuItemPreview, MenuShop, MenuEvolve, ...)
        // are one object each, which the wiring hands to every field of their type.
        private static void MonsterMenus(Transform root)
        {
            // A hidden menu and the map's button that opens it.
            T Opened<T>(string name, string button) where T : BasicController
            {
                T menu = Menu<T>(name, root, true);
                Add<Button>(button, root).onClick.AddListener(menu.Open);
                return menu;
            }
            // An empty object the builder wrote in full: a look-up on it finds only what is there.
            Transform Written(string name, Transform parent)
            {
                Transform written = new GameObject(name).transform;
                written.SetParent(parent, false);
                Player.Written(written.gameObject);
                return written;
            }
            Button Press(string name, Transform parent, UnityAction onClick)
            {
                var button = Add<Button>(name, parent);
                button.onClick.AddListener(onClick);
                return button;
            }

            Add<SystemAudio>("SystemAudio", root);
            Transform squadRow = Prefab("SquadItemPrefab", typeof(UISquadElement), typeof(UIRemoteDragableMonster), typeof(Button));
            var dragMonster = squadRow.GetComponent<UIRemoteDragableMonster>();
            Press("Up", squadRow, dragMonster.StartRequestMoveUp);
            Press("Down", squadRow, dragMonster.StartRequestMoveDown);
            squadRow.GetComponent<UISquadElement>().UIHpBar = Add<BarController>("UIHpBar", squadRow);
            squadRow.GetComponent<UISquadElement>().UIHpBar.LabelFormat = "PS {0}/{1}";
            Opened<MenuSquadController>("MenuSquad", "ButtonSquad").ListItemPrefab = squadRow;
            var box = Opened<MenuPCSquadController>("MenuBox", "ButtonBox");
            box.ListItemPrefab = squadRow;
            box.ContainerSquad = Written("ContainerSquad", box.transform);
            box.ContainerBox = Written("ContainerBox", box.transform);

            var monster = Menu<MenuMonsterController>("MenuMonster", root, true);
            monster.MoveItemPrefab = Prefab("MoveItemPrefab", typeof(UIMoveButton), typeof(UIRemoteDragableMove));
            var dragMove = monster.MoveItemPrefab.GetComponent<UIRemoteDragableMove>();
            Press("Up", monster.MoveItemPrefab, dragMove.StartRequestMoveUp);
            Press("Down", monster.MoveItemPrefab, dragMove.StartRequestMoveDown);

            var panel = Menu<MonsterBoxPanel>("MonsterBoxPanel", root, true);
            panel.ButtonsSquad = Press("Deposit", panel.transform, panel.MoveToBox).transform;
            panel.ButtonsBox = Press("Withdraw", panel.transform, panel.MoveToSquad).transform;
            Press("Release", panel.transform, panel.RequestRelease);
            Press("Details", panel.transform, panel.OpenDetails);
            // The answers stand beside the question, since the question sets them while hidden.
            panel.QuestionController = Add<UIQuestionController>("QuestionController", panel.transform);
            panel.QuestionController.ButtonsContainer = Written("Answers", panel.transform);
            panel.QuestionController.ButtonPrefab = Prefab("AnswerPrefab", typeof(Button)).GetComponent<Button>();
            Add<Text>("Text", panel.QuestionController.ButtonPrefab.transform);
            panel.QuestionController.gameObject.SetActive(false);

            var bag = Opened<MenuBagController>("MenuBag", "ButtonBag");
            bag.ListItemPrefab = Prefab("ItemPrefab", typeof(UIItemButton), typeof(Button));
            bag.ListItemPrefab.GetComponent<UIItemButton>().UIQuantity = Add<Text>("UIQuantity", bag.ListItemPrefab).transform;
            foreach (string category in new[] { "generic", "capture", "moves", "quests", "specials" })
            {
                Press(category, bag.transform, () => bag.SetFilter(category));
            }
            var item = Menu<MenuItemPreview>("MenuItemPreview", root, true);
            item.UIButtonUsa = Press("UIButtonUsa", item.transform, item.RequestUseItem);
            item.UIButtonPanel = Written("UIButtonPanel", item.transform);
            Press("Less", item.UIButtonPanel, () => item.AddQuantity(-1));
            Press("More", item.UIButtonPanel, () => item.AddQuantity(1));
            item.UIButtonSellAll = Press("UIButtonSellAll", item.UIButtonPanel, item.RequestSellAll);
            // The buy or sell button stands on the shop, since the preview labels it while hidden.
            var shop = Menu<MenuShopController>("MenuShop", root, true);
            shop.ListItemPrefab = bag.ListItemPrefab;
            item.UIButtonCompra = Press("UIButtonCompra", shop.transform, item.RequestBuyItem);
            Add<Text>("Text", item.UIButtonCompra.transform);
            var evolve = Menu<MenuEvolve>("MenuEvolve", root, true);
            evolve.Buttons = Press("Evolve", evolve.transform, evolve.RequestEvolve).transform;

            Opened<MenuEggsBagController>("MenuEggs", "ButtonEggs").ListItemPrefab = Prefab("EggItemPrefab", typeof(UIEggButton), typeof(Button));
            var egg = Menu<MenuEggController>("MenuEgg", root, true);
            egg.UIButton = Press("UIButton", egg.transform, egg.HatchEgg);

            var dex = Opened<MenuDexController>("MenuDex", "ButtonDex");
            dex.ListItemPrefab = Prefab("DexItemPrefab", typeof(UIDexEntry), typeof(Button));
            var entry = Add<UIDexMenu>("UIDexMenu", dex.transform);
            entry.UIToggler = entry.gameObject.AddComponent<UIToggler>();
            // The element badges stand beside the entry, since the entry labels them while hidden.
            entry.UITypesPanels = new[] { Add<Text>("Type1", dex.transform).transform, Add<Text>("Type2", dex.transform).transform };
            Press("Close", entry.transform, entry.UIToggler.Hide);
            entry.gameObject.SetActive(false);

            var quests = Opened<MenuQuestsListController>("MenuQuests", "ButtonQuests");
            quests.ListItemPrefab = Prefab("QuestItemPrefab", typeof(Button));
            Add<Text>("UIName", quests.ListItemPrefab);
            var quest = Menu<MenuQuestController>("MenuQuest", root, true);
            quest.ListGoalsPrefab = Prefab("GoalItemPrefab", typeof(UIQuestGoalRow));
            quest.ListRewardsPrefab = Prefab("RewardItemPrefab", typeof(UIRewardRow));
            quest.AcceptQuestButton = Press("Accept", quest.transform, () => quest.MakeCommand(1));
            quest.LeaveQuestButton = Press("Leave", quest.transform, () => quest.MakeCommand(2));
            quest.TakeRewardButton = Press("TakeReward", quest.transform, () => quest.MakeCommand(3));

            var spawn = Opened<MenuSpawnController>("MenuSpawn", "ButtonSpawn");
            spawn.Buttons = new[] { ("min", "Pochi"), ("mid", "Normale"), ("max", "Tanti") }.Select(level =>
            {
                Button button = Press(level.Item1, spawn.transform, () => spawn.SetSpawnLevel(level.Item1));
                Add<Text>("Text", button.transform).text = level.Item2;
                return button;
            }).ToArray();

            var gift = Opened<MenuDonoSegretoController>("MenuDonoSegreto", "ButtonDonoSegreto");
            Press("Redeem", gift.transform, gift.PostDonoSegreto);
        }

        // The evolution and hatching animation, loaded over the map: the two pictures, the message,
        // its own main camera, off until the animation starts, and the button shown at the end.
        private static void EvolveScene()
        {
            var evolve = Add<EvolveAnimationScript>("EvolveScene");
            evolve.SpriteSource = Add<SpriteRenderer>("SpriteSource", evolve.transform);
            evolve.SpriteDestination = Add<SpriteRenderer>("SpriteDestination", evolve.transform);
            evolve.UIMessage = Add<Text>("UIMessage", evolve.transform);
            evolve.UseThisCamera = Add<Camera>("EvolveCamera", evolve.transform);
            evolve.UseThisCamera.tag = "MainCamera";
            evolve.UseThisCamera.gameObject.SetActive(false);
            evolve.PushButton = Add<Button>("PushButton", evolve.transform).transform;
            evolve.PushButton.gameObject.SetActive(false);
        }
    }
}
