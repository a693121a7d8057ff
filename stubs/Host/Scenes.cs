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
            Player.AddScene("Playground", Playground);
            Player.AddScene("PlaygroundPortrait", Battle);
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
        // height of that frame; the clip of its "Finish" trigger ends with the event AnimFinished.
        private static TalkSystem TalkSystemPrefab()
        {
            var talk = Player.Prefab("TalkSystem").AddComponent<TalkSystem>();
            talk.Animator = talk.gameObject.AddComponent<Animator>();
            // Unity's Animator has no ClipEvents member; in Unity the AnimFinished call would come
            // from an animation event set on the clip itself.
            talk.Animator.ClipEvents["Finish"] = "AnimFinished";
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

        // A hidden menu and the map's button that opens it.
        private static T Opened<T>(Transform root, string name, string button) where T : BasicController
        {
            T menu = Menu<T>(name, root, true);
            Button(button, root, menu.Open);
            return menu;
        }

        // An empty object the builder wrote in full: a look-up on it finds only what is there (a
        // list the code searches by row name finds only the rows it made).
        private static Transform Written(string name, Transform parent)
        {
            Transform written = new GameObject(name).transform;
            written.SetParent(parent, false);
            Player.Written(written.gameObject);
            return written;
        }

        // A menu's question box: one answer button a choice, each with its label.
        private static void Question(BasicController menu)
        {
            menu.QuestionController = Add<UIQuestionController>("QuestionController", menu.transform);
            menu.QuestionController.ButtonPrefab = Prefab("AnswerPrefab", typeof(Button)).GetComponent<Button>();
            Add<Text>("Text", menu.QuestionController.ButtonPrefab.transform);
            menu.QuestionController.gameObject.SetActive(false);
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
            menu.StarterItemPrefab = Prefab("StarterItemPrefab", typeof(UISquadElement), typeof(Button));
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
            preview.MultiRoomDungeonPanel = Menu<MultiRoomDungeonPreviewPanel>("MultiRoomDungeonPanel", preview.transform, true);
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

            Add<DayNightCycle>("DayNightCycle", root);
            var updater = Add<GameViewUpdater>("GameViewUpdater", root);
            Transform marker = Prefab("MarkerPrefab", typeof(SpriteEntityMarker), typeof(Collider));
            // A place's day and night looks, the night one shown only at night, far from the player.
            var shadow = marker.gameObject.AddComponent<ShadowEntity>();
            shadow.EnableOnDay = Node("EnableOnDay", marker).gameObject;
            shadow.EnableOnNight = Hidden(Node("EnableOnNight", marker));
            shadow.MyPlayer = player.GetComponent<MyPlayerMarker>();
            Transform monster = Prefab("MonsterMarkerPrefab", typeof(MonsterEntityMarker), typeof(Collider));
            updater.MarkerPrefabs = new List<GameViewUpdater.MarkerPrefab>
            {
                new GameViewUpdater.MarkerPrefab { BaseType = "Monster", Prefab = monster.GetComponent<EntityMarker>() },
                new GameViewUpdater.MarkerPrefab { BaseType = string.Empty, Prefab = marker.GetComponent<EntityMarker>() }
            };
            updater.NotCovered = Add<Text>("NotCovered", updater.transform).gameObject;
            updater.NotCovered.GetComponent<Text>().text = "Nessuna copertura in questa zona";
            updater.NotCovered.SetActive(false);
            updater.TerritoryPreview = Add<UITerritoryPreview>("TerritoryPreview", root);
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
            PlacesMenus(root, preview);
            MonsterMenus(root);
            SocialMenus(root);
        }

        // What the places open: the hospital's dialogue, the photo camera, the screens a place
        // enters (menus under the root that the panels find by their type), the gym's payment
        // panel, and the map's buttons for flying, the territory and the open-world tag.
        private static void PlacesMenus(Transform root, MenuEntityPreview preview)
        {
            Add<SystemAudio>("SystemAudio", root);
            var cure = Add<TalkDialogue>("CureDialogOk", preview.HospitalPanel.transform);
            cure.TalkSystem = TalkSystemPrefab();
            cure.Message = "La tua squadra è di nuovo in forma!";
            ((HospitalPreviewPanel)preview.HospitalPanel).CureDialogOk = cure;

            preview.PhotoTaker = Add<WebCamPhotoCamera>("PhotoCamera", root);
            Add<Button>("Close", preview.PhotoTaker.transform).onClick.AddListener(() => preview.PhotoTaker.gameObject.SetActive(false));
            preview.PhotoTaker.gameObject.SetActive(false);
            preview.PhotoTakerButton = Add<Button>("PhotoTakerButton", preview.transform);
            preview.PhotoTakerButton.onClick.AddListener(preview.StartTakePhoto);

            var fly = Menu<MenuSearchAtController>("MenuSearchAt", root, true);
            Add<Button>("ButtonFly", root).onClick.AddListener(fly.Open);
            fly.EntityPreviewer = preview;
            Question(fly);
            fly.ListItemPrefab = Prefab("FlyItemPrefab", typeof(UIFlyMenuRow), typeof(Button));
            fly.ListGroupPrefab = Prefab("FlyGroupPrefab", typeof(Text));

            var territory = root.Find("MenuTerritoryInformation").GetComponent<MenuTerritoryInformation>();
            Add<Button>("ButtonTerritory", root).onClick.AddListener(territory.Open);
            territory.ListItemPrefab = Prefab("TerritoryItemPrefab", typeof(UITerritoryPreview));
            var openWorld = Add<OpenWorldTag>("OpenWorldTag", root);
            openWorld.Base = "openworld";
            openWorld.gameObject.AddComponent<Button>().onClick.AddListener(openWorld.Open);
            // The open-world scores stand inside the content the menu hides while it loads.
            var attack = Menu<MenuOpenWorldAttackController>("MenuOpenWorldAttack", root, true);
            attack.Content = Node("Content", attack.transform);
            attack.UIEnemyName = Add<Text>("UIEnemyName", attack.Content);
            attack.UIEnemyPoints = Add<Text>("UIEnemyPoints", attack.Content);
            attack.UIPlayersPoints = Add<Text>("UIPlayersPoints", attack.Content);

            // Gym and league trainers share one row and one trainer panel.
            Transform trainerRow = Prefab("TrainerItemPrefab", typeof(TrainerButton), typeof(Button));
            trainerRow.GetComponent<TrainerButton>().Button = trainerRow.GetComponent<Button>();
            Transform hallOfFameRow = Prefab("HallOfFameItemPrefab", typeof(UIButtonHallOfFameEntry), typeof(Button));
            Transform noItems = Prefab("NoItemsPrefab", typeof(Text));
            noItems.GetComponent<Text>().text = "Nessun allenatore in classifica";
            var gym = Menu<MenuGymController>("MenuGym", root, true);
            gym.ListItemPrefab = trainerRow;
            var payment = Add<UIPaymentController>("UIPayment", gym.transform);
            payment.UIToggler = payment.gameObject.AddComponent<UIToggler>();
            payment.gameObject.SetActive(false);
            gym.OnPaymentOK = new UnityEngine.Events.UnityEvent();
            gym.OnPaymentOK.AddListener(gym.RequestFullUpdate);
            gym.OnPaymentRefused = new UnityEngine.Events.UnityEvent();
            gym.OnPaymentRefused.AddListener(payment.UIToggler.Hide);
            gym.OnPaymentRefused.AddListener(gym.TryExit);
            Menu<GymTrainerPreviewPanel>("GymTrainerPanel", root, true);
            var hallOfFame = Menu<MenuHallOfFameController>("MenuHallOfFame", root, true);
            hallOfFame.ListItemPrefab = hallOfFameRow;
            hallOfFame.NoItemsPrefab = noItems;
            Menu<MenuLeagueController>("MenuLeague", root, true).ListItemPrefab = trainerRow;

            var dungeon = Menu<MenuDungeonController>("MenuDungeon", root, true);
            // The menu also serves a multi-room dungeon, which has no next room.
            var view = dungeon.gameObject.AddComponent<MultiViewUI>();
            view.SetupForNormal = new UnityEngine.Events.UnityEvent();
            view.SetupForNormal.AddListener(() => dungeon.ButtonNext.gameObject.SetActive(true));
            view.SetupForMultiRoom = new UnityEngine.Events.UnityEvent();
            view.SetupForMultiRoom.AddListener(() => dungeon.SetForView(nameof(MenuMultiRoomDungeon)));
            dungeon.ListItemPrefab = trainerRow;
            dungeon.BagItemPrefab = Prefab("DungeonItemPrefab", typeof(UIItemButton), typeof(Button));
            dungeon.BagItemPrefab.GetComponent<UIItemButton>().UIQuantity = Add<Text>("UIQuantity", dungeon.BagItemPrefab).transform;
            Menu<DungeonTrainerPreviewPanel>("DungeonTrainerPanel", root, true);
            var multiRoom = Menu<MenuMultiRoomDungeon>("MenuMultiRoomDungeon", root, true);
            multiRoom.gameObject.AddComponent<AdController>();
            Question(multiRoom);
            multiRoom.DoorItemPrefab = Prefab("DoorItemPrefab", typeof(ButtonDoor), typeof(Button));
            multiRoom.DoorItemPrefab.GetComponent<ButtonDoor>().ButtonReference = multiRoom.DoorItemPrefab.GetComponent<Button>();

            var tower = Menu<MenuBattleTowerController>("MenuBattleTower", root, true);
            tower.ListItemPrefab = hallOfFameRow;
            tower.NoItemsPrefab = noItems;
            tower.Container = Written("Container", tower.transform);
            var raid = Menu<MenuRaidTowerController>("MenuRaidTower", root, true);
            Question(raid);
            raid.TrainersItemPrefab = Prefab("RaidTrainerItemPrefab", typeof(UIHistoryTrainer));
            raid.TeamItemPrefab = Prefab("RaidTeamItemPrefab", typeof(UIRaidTeamButton));
            var teamButton = raid.TeamItemPrefab.GetComponent<UIRaidTeamButton>();
            teamButton.UIMainButton = Add<Button>("UIMainButton", raid.TeamItemPrefab);
            Add<Text>("Text", teamButton.UIMainButton.transform);
            raid.TrainersContainer = Written("TrainersContainer", raid.transform);
            raid.TeamContainer = Written("TeamContainer", raid.transform);
        }

        private static Transform Node(string name, Transform parent)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            return go.transform;
        }

        private static UIRemoteImage RemoteImage(string name, Transform parent)
        {
            UIRemoteImage image = Add<UIRemoteImage>(name, parent);
            image.Destination = image.gameObject.AddComponent<RawImage>();
            return image;
        }

        private static GameObject Hidden(Component c)
        {
            c.gameObject.SetActive(false);
            return c.gameObject;
        }

        private static Button Button(string name, Transform parent, UnityAction onClick)
        {
            Button button = Add<Button>(name, parent);
            button.onClick.AddListener(onClick);
            return button;
        }

        // The battle launched by another app with a battle id; off a phone it takes the desktop
        // values of SetupFromOtherApp, which starts before the battle reads them.
        private static void Playground()
        {
            SetupFromOtherApp setup = Add<SetupFromOtherApp>("SetupFromOtherApp");
            setup.DesktopBattleId = "b1";
            setup.DesktopTrainerId = "t1";
            setup.DesktopServer = ServerAddress;
            Add<Text>("Info", setup.transform);
            Add<GameConfig>("GameConfig");
            Battle();
        }

        // The battle (PlaygroundPortrait, loaded over the map): one fighter a side, the turn's
        // menus and messages, the chat and the result view, all under one Canvas.
        private static void Battle()
        {
            Camera camera = Add<Camera>("Main Camera");
            camera.tag = "MainCamera";
            camera.gameObject.AddComponent<FloatingCamera>();
            Add<SystemAudio>("SystemAudio");
            Add<RTEClientComponent>("RTE");

            BattleLogic battle = Add<BattleLogic>("Battle");
            battle.ChatNotifications = battle.gameObject.AddComponent<ChatNotifications>();
            battle.GendersIcon = new[] { new Sprite(), new Sprite(), new Sprite() };
            battle.AnimationDatabase = Animations(battle.transform);
            battle.EnemyEntities = new[] { Fighter("Enemy1", Node("Enemies", battle.transform)) };
            battle.PlayerEntities = new[] { Fighter("Player1", Node("Players", battle.transform)) };

            Transform ui = Add<Canvas>("Canvas", battle.transform).transform;
            battle.ActionText = Add<Text>("ActionText", ui);
            battle.UITurnEndsAt = Add<Text>("UITurnEndsAt", ui);
            battle.CommIcon = Hidden(Add<Image>("CommIcon", ui)).transform;
            battle.MovingFastTransform = Hidden(Add<Image>("MovingFast", ui)).transform;
            battle.LoadingPanel = Node("LoadingPanel", ui).gameObject;
            battle.LeaveButton = Hidden(Button("LeaveButton", ui, battle.CloseBattle)).transform;
            ImageBlink wait = Add<ImageBlink>("WaitButton", ui);
            wait.gameObject.AddComponent<Image>();
            battle.WaitButton = Hidden(wait);

            battle.MenuMosse = Node("MenuMosse", ui);
            for (int i = 1; i <= 4; i++)
            {
                int index = i;
                Button("MoveButton" + i, battle.MenuMosse, () => battle.SetBattleChoiceAsMove(index));
            }
            Button("MoveButtonScontro", battle.MenuMosse, () => battle.SetBattleChoiceAsMove(0));
            battle.MenuCambi = PartyMenu("MenuCambi", ui, battle.SetBattleChoiceAsChange);
            battle.MenuCambiScelta = PartyMenu("MenuCambiScelta", ui, battle.SceltaDaSquadra);
            battle.MenuInventario = Node("MenuInventario", ui);
            ScrollViewList list = Add<ScrollViewList>("Scroll View", battle.MenuInventario);
            GameObject item = Player.Prefab("ItemButton");
            ButtonItem buttonItem = item.AddComponent<ButtonItem>();
            buttonItem.ButtonReference = item.AddComponent<Button>();
            buttonItem.Text = Add<Text>("Text", item.transform);
            list.PrefabInstance = item.transform;
            battle.DialogFuga = Node("DialogFuga", ui);
            Button("ButtonSi", battle.DialogFuga, () => battle.SetBattleChoiceAsEscape(0));
            Button("ButtonNo", battle.DialogFuga, () => battle.DialogFuga.gameObject.SetActive(false));
            battle.MenuAzioni = Node("MenuAzioni", ui);
            Button("ButtonLotta", battle.MenuAzioni, () => battle.MenuMosse.gameObject.SetActive(true));
            Button("ButtonBorsa", battle.MenuAzioni, () => battle.MenuInventario.gameObject.SetActive(true));
            Button("ButtonCambia", battle.MenuAzioni, () => battle.MenuCambi.gameObject.SetActive(true));
            Button("ButtonFuga", battle.MenuAzioni, () => battle.DialogFuga.gameObject.SetActive(true));

            battle.MenuTargetSelector = Node("MenuTargetSelector", ui);
            GameObject target = Player.Prefab("TargetButton");
            target.AddComponent<ButtonBattleTarget>();
            target.AddComponent<Button>();
            battle.MenuTargetSelectorButton = target.transform;
            GameObject group = Player.Prefab("GroupButton");
            group.AddComponent<Button>();
            Add<Text>("Text", group.transform);
            battle.MenuTargetSelectorGroupButton = group.transform;
            battle.MovePreviewBox = Add<UIMoveDetailsMenu>("MovePreviewBox", battle.MenuTargetSelector);

            YesNoQuestion question = Add<YesNoQuestion>("YesNoQuestion", ui);
            Button("ButtonSi", question.transform, () => question.SetResultAsBoolean(true));
            Button("ButtonNo", question.transform, () => question.SetResultAsBoolean(false));
            battle.YesNoQuestionTransform = question.transform;

            BattleResultView result = Add<BattleResultView>("ResultView", ui);
            Add<Text>("YouWinMessage", result.transform);
            GameObject row = Player.Prefab("RewardRow");
            UIRewardRow rewardRow = row.AddComponent<UIRewardRow>();
            rewardRow.UIDescription = Add<Text>("Description", row.transform);
            rewardRow.UIRemoteImage = RemoteImage("Icon", row.transform);
            result.RowToUsePrefab = rewardRow;
            Button("ButtonChiudi", result.transform, battle.CloseBattle);
            battle.ResultView = result.transform;

            ChatController chat = Menu<ChatController>("Chat", ui);
            chat.MyChatMessagePrefab = ChatMessagePrefab("MyChatMessage");
            chat.OtherChatMessagePrefab = ChatMessagePrefab("OtherChatMessage");
            chat.InputField = Add<InputField>("InputField", chat.transform);
            Button("ButtonInvia", chat.transform, chat.ConfirmSendMessage);
            Button("ButtonChiudi", chat.transform, chat.MenuToggler.Hide);
            battle.Chat = chat;
            Button("ButtonChat", ui, chat.Open);

            foreach (Transform menu in new[] { battle.MenuAzioni, battle.MenuMosse, battle.MenuCambi, battle.MenuCambiScelta, battle.MenuInventario,
                battle.DialogFuga, battle.MenuTargetSelector, battle.MovePreviewBox.transform, battle.YesNoQuestionTransform, battle.ResultView, chat.transform })
            {
                Hidden(menu);
            }
        }

        // A fighter: its sprite (with the Animator its effects switch off and on) and its panel of
        // name, level, status and bars, which the battle fills from the server's state.
        private static Transform Fighter(string name, Transform parent)
        {
            BattleEntity entity = Add<BattleEntity>(name, parent);
            entity.Canvas = Add<UIToggler>("Canvas", entity.transform);
            Add<BarController>("HpBar", entity.Canvas.transform).LabelFormat = "{0}/{1}";
            BattleSprite sprite = Add<BattleSprite>("Sprite", entity.transform);
            sprite.gameObject.AddComponent<SpriteRenderer>();
            sprite.SpriteAnimator = sprite.gameObject.AddComponent<Animator>();
            sprite.informationCanvas = entity.Canvas;
            entity.Sprite = sprite.transform;
            return entity.transform;
        }

        // The six party slots; a touch on one hands its index to the menu's action.
        private static Transform PartyMenu(string name, Transform parent, System.Action<int> choose)
        {
            Transform menu = Node(name, parent);
            for (int i = 1; i <= 6; i++)
            {
                int slot = i - 1;
                Button("ButtonCambio" + i, menu, () => choose(slot)).gameObject.AddComponent<ButtonCambio>();
            }
            Button("Annulla", menu, () => menu.gameObject.SetActive(false));
            return menu;
        }

        // The animations the turn results name: the hit a fighter takes when its HP drops, and the
        // move "Azione", whose fighters take their new state between the source and target effects.
        private static AnimationDatabase Animations(Transform parent)
        {
            AnimationDatabase database = Add<AnimationDatabase>("AnimationDatabase", parent);
            database.Animations.Add(new AnimDescriptor { Name = "AfterHit", Source = Effect("Colpito", 0.5f) });
            database.Animations.Add(new AnimDescriptor
            {
                Name = "Azione",
                Order = AnimDescriptor.OrderEnum.SourceDestination,
                UpdateOrder = AnimDescriptor.UpdateMomentEnum.AfterSource,
                Source = Effect("AzioneSource", 3f),
                Destination = Effect("AzioneDestination", 1f),
                ZoomSource = true,
                WaitSource = true,
                WaitDestination = true
            });
            return database;
        }

        private static GameObject Effect(string name, float duration)
        {
            GameObject prefab = Player.Prefab(name);
            prefab.AddComponent<Animator>();
            BattleAnimation animation = prefab.AddComponent<BattleAnimation>();
            animation.Duration = duration;
            animation.SpriteRenderer = Add<SpriteRenderer>("Sprite", prefab.transform);
            return prefab;
        }

        private static Transform ChatMessagePrefab(string name)
        {
            UIChatMessage message = Player.Prefab(name).AddComponent<UIChatMessage>();
            message.UIName = Add<Text>("UIName", message.transform);
            message.UIWhen = Add<Text>("UIWhen", message.transform);
            message.UIMessage = Add<Text>("UIMessage", message.transform);
            message.UIImage = RemoteImage("UIImage", message.transform);
            return message.transform;
        }

        // The squad, box, bag, market, eggs, evolution, dex, quests, spawn level and secret gift.
        // The screens these open (MenuSquad, MenuMonster, MenuItemPreview, MenuShop, MenuEvolve, ...)
        // are one object each, which the wiring hands to every field of their type.
        private static void MonsterMenus(Transform root)
        {

            Transform squadRow = Prefab("SquadItemPrefab", typeof(UISquadElement), typeof(UIRemoteDragableMonster), typeof(Button));
            var dragMonster = squadRow.GetComponent<UIRemoteDragableMonster>();
            Button("Up", squadRow, dragMonster.StartRequestMoveUp);
            Button("Down", squadRow, dragMonster.StartRequestMoveDown);
            squadRow.GetComponent<UISquadElement>().UIHpBar = Add<BarController>("UIHpBar", squadRow);
            squadRow.GetComponent<UISquadElement>().UIHpBar.LabelFormat = "PS {0}/{1}";
            Opened<MenuSquadController>(root, "MenuSquad", "ButtonSquad").ListItemPrefab = squadRow;
            var box = Opened<MenuPCSquadController>(root, "MenuBox", "ButtonBox");
            box.ListItemPrefab = squadRow;
            box.ContainerSquad = Written("ContainerSquad", box.transform);
            box.ContainerBox = Written("ContainerBox", box.transform);

            var monster = Menu<MenuMonsterController>("MenuMonster", root, true);
            monster.MoveItemPrefab = Prefab("MoveItemPrefab", typeof(UIMoveButton), typeof(UIRemoteDragableMove));
            monster.MoveItemPrefab.GetComponent<UIMoveButton>().UITypes = new[] { Add<Text>("UIType", monster.MoveItemPrefab).transform };
            var dragMove = monster.MoveItemPrefab.GetComponent<UIRemoteDragableMove>();
            Button("Up", monster.MoveItemPrefab, dragMove.StartRequestMoveUp);
            Button("Down", monster.MoveItemPrefab, dragMove.StartRequestMoveDown);

            var panel = Menu<MonsterBoxPanel>("MonsterBoxPanel", root, true);
            panel.ButtonsSquad = Button("Deposit", panel.transform, panel.MoveToBox).transform;
            panel.ButtonsBox = Button("Withdraw", panel.transform, panel.MoveToSquad).transform;
            Button("Release", panel.transform, panel.RequestRelease);
            Button("Details", panel.transform, panel.OpenDetails);
            Question(panel);

            var bag = Opened<MenuBagController>(root, "MenuBag", "ButtonBag");
            bag.ListItemPrefab = Prefab("ItemPrefab", typeof(UIItemButton), typeof(Button));
            bag.ListItemPrefab.GetComponent<UIItemButton>().UIQuantity = Add<Text>("UIQuantity", bag.ListItemPrefab).transform;
            foreach (string category in new[] { "generic", "capture", "moves", "quests", "specials" })
            {
                Button(category, bag.transform, () => bag.SetFilter(category));
            }
            var item = Menu<MenuItemPreview>("MenuItemPreview", root, true);
            item.UIButtonUsa = Button("UIButtonUsa", item.transform, item.RequestUseItem);
            item.UIButtonPanel = Written("UIButtonPanel", item.transform);
            Button("Less", item.UIButtonPanel, () => item.AddQuantity(-1));
            Button("More", item.UIButtonPanel, () => item.AddQuantity(1));
            item.UIButtonSellAll = Button("UIButtonSellAll", item.UIButtonPanel, item.RequestSellAll);
            // The buy or sell button stands on the shop, since the preview labels it while hidden.
            var shop = Menu<MenuShopController>("MenuShop", root, true);
            shop.ListItemPrefab = bag.ListItemPrefab;
            item.UIButtonCompra = Button("UIButtonCompra", shop.transform, item.RequestBuyItem);
            Add<Text>("Text", item.UIButtonCompra.transform);
            var evolve = Menu<MenuEvolve>("MenuEvolve", root, true);
            evolve.Buttons = Button("Evolve", evolve.transform, evolve.RequestEvolve).transform;

            Opened<MenuEggsBagController>(root, "MenuEggs", "ButtonEggs").ListItemPrefab = Prefab("EggItemPrefab", typeof(UIEggButton), typeof(Button));
            var egg = Menu<MenuEggController>("MenuEgg", root, true);
            egg.UIButton = Button("UIButton", egg.transform, egg.HatchEgg);

            var dex = Opened<MenuDexController>(root, "MenuDex", "ButtonDex");
            dex.ListItemPrefab = Prefab("DexItemPrefab", typeof(UIDexEntry), typeof(Button));
            var entry = Add<UIDexMenu>("UIDexMenu", dex.transform);
            entry.UIToggler = entry.gameObject.AddComponent<UIToggler>();
            // The element badges stand beside the entry, since the entry labels them while hidden.
            entry.UITypesPanels = new[] { Add<Text>("Type1", dex.transform).transform, Add<Text>("Type2", dex.transform).transform };
            Button("Close", entry.transform, entry.UIToggler.Hide);
            entry.gameObject.SetActive(false);

            var quests = Opened<MenuQuestsListController>(root, "MenuQuests", "ButtonQuests");
            quests.ListItemPrefab = Prefab("QuestItemPrefab", typeof(Button));
            Add<Text>("UIName", quests.ListItemPrefab);
            var quest = Menu<MenuQuestController>("MenuQuest", root, true);
            quest.ListGoalsPrefab = Prefab("GoalItemPrefab", typeof(UIQuestGoalRow));
            quest.ListRewardsPrefab = Prefab("RewardItemPrefab", typeof(UIRewardRow));
            quest.AcceptQuestButton = Button("Accept", quest.transform, () => quest.MakeCommand(1));
            quest.LeaveQuestButton = Button("Leave", quest.transform, () => quest.MakeCommand(2));
            quest.TakeRewardButton = Button("TakeReward", quest.transform, () => quest.MakeCommand(3));

            var spawn = Opened<MenuSpawnController>(root, "MenuSpawn", "ButtonSpawn");
            spawn.Buttons = new[] { ("min", "Pochi"), ("mid", "Normale"), ("max", "Tanti") }.Select(level =>
            {
                Button button = Button(level.Item1, spawn.transform, () => spawn.SetSpawnLevel(level.Item1));
                Add<Text>("Text", button.transform).text = level.Item2;
                return button;
            }).ToArray();

            var gift = Opened<MenuDonoSegretoController>(root, "MenuDonoSegreto", "ButtonDonoSegreto");
            Button("Redeem", gift.transform, gift.PostDonoSegreto);
        }

        // The evolution and hatching animation, loaded over the map or the battle: the two pictures, the message,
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

        // The trainer's profile and the social screens. Each is one object, which the wiring hands
        // to every field of its type (the friend panel, the chat, the invites); the map's buttons
        // open them.
        private static void SocialMenus(Transform root)
        {
            var trainer = Menu<MenuTrainerController>("MenuTrainer", root, true);
            Button("ButtonProfile", root, () => { trainer.SetTrainerToShow("me"); trainer.Open(); });
            trainer.ExpBar = Add<BarController>("ExpBar", trainer.transform);
            trainer.ExpBar.LabelFormat = "{0}/{1}";
            Transform edit = new GameObject("Edit").transform;
            edit.SetParent(trainer.transform, false);
            trainer.TransformToEnableIfItsMe = new[] { edit };
            trainer.UIChangeNameField = Add<InputField>("UIChangeNameField", edit);
            Button("ChangeName", edit, trainer.ChangeName);
            Button("PickFromGallery", edit, trainer.PickFromGallery);
            var mastery = Prefab("MasteryBarPrefab", typeof(UIMasteryBar)).GetComponent<UIMasteryBar>();
            mastery.UIElement = Add<Image>("UIElement", mastery.transform).transform;
            Add<Text>("Text", mastery.UIElement);
            trainer.UIMasteryBarPrefab = mastery.transform;
            // The bonus list's three fixed layout children, above the class bonus rows.
            trainer.UIBonusContainer = Node("UIBonusContainer", trainer.transform);
            for (int i = 0; i < 3; i++)
            {
                Node("Layout", trainer.UIBonusContainer);
            }
            trainer.UIClassBox = new TrainerClassBox[2];
            for (int i = 0; i < trainer.UIClassBox.Length; i++)
            {
                int slot = i;
                trainer.UIClassBox[i] = Add<TrainerClassBox>("ClassBox", trainer.transform);
                trainer.UIClassBox[i].gameObject.AddComponent<Button>().onClick.AddListener(() => trainer.OpenChangeClass(slot));
            }
            Menu<BadgePreviewController>("BadgePreview", root, true);
            Menu<MenuClassSelectorController>("MenuClassSelector", root, true);

            var team = Opened<MenuSelectTeamController>(root, "MenuSelectTeam", "ButtonTeam");
            team.entryDialog = Add<TalkDialogue>("EntryDialog", team.transform);
            team.exitDialog = Add<TalkDialogue>("ExitDialog", team.transform);
            team.entryDialog.TalkSystem = team.exitDialog.TalkSystem = TalkSystemPrefab();
            team.entryDialog.Message = "@Name, scegli la squadra con cui conquistare la tua città!";
            team.exitDialog.Message = "Benvenuto nella squadra!";

            // Each friends list has its own friend panel, which refreshes that list; the search's
            // friends go to the general list.
            var friends = Opened<MenuFriendsListController>(root, "MenuFriends", "ButtonFriends");
            var party = Opened<MenuFriendsListController>(root, "MenuParty", "ButtonParty");
            party.FriendListName = "party";
            friends.MenuFriendActions = Menu<UIFriendsAction>("FriendsAction", root, true);
            friends.MenuFriendActions.MenuFriendsToUpdate = friends;
            party.MenuFriendActions = Menu<UIFriendsAction>("PartyAction", root, true);
            party.MenuFriendActions.MenuFriendsToUpdate = party;
            Opened<MenuSearchFriendsListController>(root, "MenuSearchFriends", "ButtonSearch").MenuFriendActions = friends.MenuFriendActions;
            // A trade's own slot is the button that picks the monster to offer.
            var trade = root.Find("TradeInvite").GetComponent<TradeMonsterInvitePreview>();
            trade.MyElement = Add<UITradeElement>("MyElement", trade.transform);
            trade.MyElement.gameObject.AddComponent<Button>().onClick.AddListener(trade.OpenSquad);
            trade.FriendsElement = Add<UITradeElement>("FriendsElement", trade.transform);
            Menu<ChatController>("MenuChat", root, true);
            Button("ButtonChats", root, root.Find("MenuChats").GetComponent<ChatsMenuController>().Open);

            var config = Opened<MenuConfig>(root, "MenuConfig", "ButtonConfig");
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
            Button("Feedback", config.transform, config.LeaveFeedback);
            Button("Logout", config.transform, config.Logout);
        }
    }
}
