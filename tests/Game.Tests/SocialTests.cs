/*
 * End-to-end tests that drive the game's social screens: profiles, badges, teams, friends, search,
 * trainer previews, battle, trade and rename invites, chat and settings. Each test creates a
 * StandIn, which records every request by route and answers from stored files or from bodies the
 * test sets with Reply. It also creates a GameRun, which takes text commands (click, call, type,
 * wait) and returns a text dump of the scene tree. The tests rely on a Reply standing for every
 * later request on its route until the next Reply replaces it, so a reply is always set before the
 * action that triggers the request. Screens are checked by matching object paths in the dump, and
 * sent bodies by their order on the route.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Each fact builds its own StandIn and GameRun in using declarations, so both are disposed at
    /// the end of the test and only the path constants below are shared between tests.
    /// </summary>
    public class SocialTests
    {
        /// <summary>
        /// Every object in a screen dump is named by its full path, so assertions join this prefix
        /// to a child path; an unindexed "(Clone)" is the first instance, "#1" the second, and so
        /// on.
        /// </summary>
        private const string Root = "RootMapScene/";
        /// <summary>
        /// The same profile menu shows both the player's own profile and other trainers' profiles,
        /// so tests of either one build paths from this prefix.
        /// </summary>
        private const string Trainer = "RootMapScene/MenuTrainer/";

        /// <summary>
        /// Starts the game at the Login scene with optional name/value settings, signs in, and
        /// returns once the map lists the marker t2; the caller owns the GameRun and must dispose
        /// it.
        /// </summary>
        private static GameRun OnTheMap(StandIn standIn, params (string Name, string Value)[] settings)
        {
            var game = new GameRun(standIn, "Login", null, settings);
            game.SignIn();
            // The surrounding newlines make the match a whole dump line with no annotation after
            // it, so a line such as the marker's path followed by a bracketed state would not
            // satisfy it.
            game.WaitFor("\n" + Root + "GameViewUpdater/Markers/t2\n");
            return game;
        }

        // Opens the first pending invite from the map, once its row shows (with the given text),
        // and waits for the invite's screen to show the text given.
        private static string OpenInvite(GameRun game, string shown, string row = "")
        {
            game.Send("click " + Root + "ButtonInvites");
            // Waiting for the row's [Button] line, plus the optional text suffix, keeps the click
            // from being sent before the row exists; for example, a suffix of the trade text holds
            // the click until the trade row has loaded.
            game.WaitFor(Root + "MenuPendingInvites/Container/InviteItemPrefab(Clone) [Button]" + row);
            game.Send("click " + Root + "MenuPendingInvites/Container/InviteItemPrefab(Clone)");
            // Returns the dump taken when the text appeared, so callers can assert more on that
            // same screen.
            return game.WaitFor(shown);
        }

        // What the game sent on one route, in order.
        private static string[] Bodies(StandIn standIn, string route)
        {
            // Route names here carry a leading slash, unlike Reply; each recorded request is a
            // JSON element whose Body property holds the sent body as a string, and index 0 is the
            // first request on that route in this test.
            return standIn.Requests(route).Select(r => r.GetProperty("Body").GetString()).ToArray();
        }

        // An invite session as the server keeps it: Bruno (t2) and the player (t1) with their answers.
        private static string Session(string id, string kind, int myState, object myPayload = null, object hisPayload = null)
        {
            // Recipient t1 gets myState, while t2 always has state 1, so only the player's answer
            // varies. In these tests 0 shows the answer buttons, 1 shows the accepted-and-waiting
            // text, and 4 ends the screen. Because Creator serializes as "TypeName":"Trainer"}
            // with nothing after it, a Replace on that text with the closing brace and comma hits
            // only the creator and never a recipient, which carries State after TypeName.
            return JsonSerializer.Serialize(new
            {
                IsValid = true,
                Trainers = new[] { new { Id = "t2", Name = "Bruno", ProfilePic = "Trainers/2.png", Squad = new string[0] } },
                Invite = new
                {
                    Id = id,
                    Kind = kind,
                    Creator = new { ID = "t2", TypeName = "Trainer" },
                    Recipients = new object[]
                    {
                        new { ID = "t1", TypeName = "Trainer", State = myState, Payload = myPayload },
                        new { ID = "t2", TypeName = "Trainer", State = 1, Payload = hisPayload }
                    },
                    IsCompleted = false
                }
            });
        }

        private static object Monster(string id, string name, int species, int level)
        {
            // SpriteIndex copies species, so Monster("m7", …, 7, 10) has species 7, sprite 7 and
            // level 10, and Sex is always 1.
            return new { Id = id, Name = name, Species = species, SpriteIndex = species, Level = level, Sex = 1 };
        }

        [Fact]
        public void TheProfileShowsTheTrainerAndOnlyTheOwnOneCanBeEdited()
        {
            using var standIn = new StandIn();
            using var game = OnTheMap(standIn);
            game.Send("click " + Root + "ButtonProfile");
            // Waits for the experience label, then checks the other profile fields on the same
            // dump, all of them coming from the stored profile reply.
            string screen = game.WaitFor(Trainer + "ExpBar/UILabel [Text \"200/500\"]");
            Assert.Contains(Trainer + "UIName [Text \"Alex\"]", screen);
            Assert.Contains(Trainer + "UIClassName [Text \"Asso\"]", screen);
            Assert.Contains(Trainer + "UILevel [Text \"Lv. Allenatore 5\"]", screen);
            Assert.Contains(Trainer + "UIBadgesContainer/BadgePrefab(Clone) [Button]", screen);
            Assert.Contains(Trainer + "UISquadContainer/UISquadPrefab(Clone)#1/UIName [Text \"Goccino\"]", screen);
            Assert.Contains(Trainer + "UIElementsMasteryContainer/MasteryBarPrefab(Clone)#1/UILevel [Text \"Lv 3\"]", screen);
            // The Edit group and an enabled class box are what the other trainer's profile, opened
            // below, must lack.
            Assert.Contains(Trainer + "Edit/ChangeName [Button]", screen);
            Assert.Contains(Trainer + "ClassBox#1 [Button]", screen);
            // The first profile request is made for the signed-in trainer t1.
            Assert.Contains("\"TrainerId\":\"t1\"", Bodies(standIn, "/api/GetTrainerProfileComplete")[0]);

            // Reuses the stored profile with only its Id and Name swapped, so any difference on
            // screen comes from whose profile it is.
            string bruno = StandIn.Stored("api", "GetTrainerProfileComplete.json")
                .Replace("\"Id\":\"t1\"", "\"Id\":\"t2\"").Replace("\"Name\":\"Alex\"", "\"Name\":\"Bruno\"");
            // Set before the marker click so that the second profile request gets this body.
            standIn.Reply("api/GetTrainerProfileComplete", bruno);
            game.Send("click " + Trainer + "Close");
            game.Send("click " + Root + "GameViewUpdater/Markers/t2");
            game.WaitFor(Root + "MenuEntityPreview/TrainerPanel/UIName [Text \"Bruno\"]");
            game.Send("call TrainerPreviewPanel.OpenDetails");
            screen = game.WaitFor(Trainer + "UIName [Text \"Bruno\"]");
            // On a profile that is not the player's, the class box is disabled and neither the
            // Edit group nor any costume entry is present.
            Assert.Contains(Trainer + "ClassBox#1 [Button disabled]", screen);
            Assert.DoesNotContain(Trainer + "Edit", screen);
            Assert.DoesNotContain("UICostumePrefab(Clone)", screen);
            // Index 1 is the second profile request, which was made for t2 after the preview was
            // opened.
            Assert.Contains("\"TrainerId\":\"t2\"", Bodies(standIn, "/api/GetTrainerProfileComplete")[1]);
        }

        [Fact]
        public void TheOwnProfileChangesNamePictureClassAndCostume()
        {
            using var standIn = new StandIn();
            // The GALLERY_IMAGE setting names the file that PickFromGallery reads; its bytes are
            // sent Base64-encoded as ProfilePicture, as the assertion at the end of this test
            // checks.
            string picture = Path.Combine(Directory.CreateTempSubdirectory("gallery").FullName, "foto.png");
            // The first pick uses a file holding plain text, which, like the punctuation-only name
            // typed next, leads to no update request.
            File.WriteAllText(picture, "questa non è una foto");
            using var game = OnTheMap(standIn, ("GALLERY_IMAGE", picture));
            game.Send("click " + Root + "ButtonProfile");
            game.WaitFor(Trainer + "UIName [Text \"Alex\"]");
            game.Send("type MenuTrainerController.UIChangeNameField !!");
            game.Send("click " + Trainer + "Edit/ChangeName");
            game.Send("click " + Trainer + "Edit/PickFromGallery");
            // Waiting a second and then taking a dump gives the game time to send anything it
            // would send, so the empty check that follows actually shows that nothing went out.
            game.Send("wait 1");
            game.Screen();
            Assert.Empty(standIn.Requests("/api/UpdateTrainerProfileComplete"));

            // The shown name and the sent Name both lack the typed trailing exclamation mark, so
            // the game drops it before saving.
            game.Send("type MenuTrainerController.UIChangeNameField Alex Rossi!");
            game.Send("click " + Trainer + "Edit/ChangeName");
            game.WaitFor(Trainer + "UIName [Text \"Alex Rossi\"]");
            Assert.Contains("\"Name\":\"Alex Rossi\"", Bodies(standIn, "/api/UpdateTrainerProfileComplete")[0]);

            byte[] png = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 0x0D, 0x49, 0x48, 0x44, 0x52, 0, 0, 0, 4, 0, 0, 0, 4, 8, 6, 0, 0, 0 };
            // Overwrites the same file before the second pick; the ProfilePicture assertion later
            // expects exactly these bytes in Base64.
            File.WriteAllBytes(picture, png);
            game.Send("click " + Trainer + "Edit/PickFromGallery");
            // Picking the second costume is what sends OverworldSprite Trainers/5.png.
            game.Send("click " + Trainer + "UICostumesContainer/UICostumePrefab(Clone)#1");
            game.Send("click " + Trainer + "ClassBox#1");
            game.WaitFor(Root + "MenuClassSelector/Container/ListItemPrefab(Clone)#1/UIName [Text \"Esploratore Lv. 1\"]");
            // Copying AvaiblesClass into Classes makes the class update reply carry both classes,
            // which is why the label afterwards joins them with a slash.
            JsonNode profile = JsonNode.Parse(StandIn.Stored("api", "UpdateTrainerProfileComplete.json"));
            profile["Classes"] = profile["AvaiblesClass"].DeepClone();
            standIn.Reply("api/UpdateTrainerProfileComplete", profile.ToJsonString());
            game.Send("click " + Root + "MenuClassSelector/Container/ListItemPrefab(Clone)#1");
            game.WaitFor(Trainer + "UIClassName [Text \"Asso/Esploratore\"]");
            string[] sent = Bodies(standIn, "/api/UpdateTrainerProfileComplete");
            // One update is sent per accepted change, in click order: name, picture, costume,
            // class; the rejected first attempts add none.
            Assert.Equal(4, sent.Length);
            Assert.Contains("\"ProfilePicture\":\"" + Convert.ToBase64String(png) + "\"", sent[1]);
            Assert.Contains("\"OverworldSprite\":\"Trainers/5.png\"", sent[2]);
            Assert.Contains("\"TrainerClass\":[\"ace\",\"ranger\"]", sent[3]);
        }

        [Fact]
        public void ABadgeOpensItsPreview()
        {
            using var standIn = new StandIn();
            using var game = OnTheMap(standIn);
            game.Send("click " + Root + "ButtonProfile");
            game.WaitFor(Trainer + "UIBadgesContainer/BadgePrefab(Clone) [Button]");
            game.Send("click " + Trainer + "UIBadgesContainer/BadgePrefab(Clone)");
            // The preview's description joins the badge's level, gym, place and date lines with
            // newlines.
            string screen = game.WaitFor(Root + "BadgePreview/UIName [Text \"Medaglia Roccia\"]");
            Assert.Contains(Root + "BadgePreview/UIDescription [Text \"Livello 1\\nPalestra Foro Romano di Bruno\\nRoma, Lazio, Italia\\nOttenuta il 04/05/2024\"]", screen);
        }

        [Fact]
        public void ChoosingATeamSendsItsGroup()
        {
            using var standIn = new StandIn();
            using var game = OnTheMap(standIn);
            game.Send("click " + Root + "ButtonTeam");
            game.WaitFor("UIText [Text \"Alex, scegli la squadra con cui conquistare la tua città!\"]");
            string good = StandIn.Stored("api", "SetTrainersGroupId.json");
            // A 500 with an empty body makes the first choice fail, with only an error log; the
            // request is still recorded, so it counts as sent[0].
            standIn.Reply("api/SetTrainersGroupId", "", 500);
            game.Send("call MenuSelectTeamController.SetGroup rossi");
            game.WaitForLog("Si è verificato un errore, riprova!");

            standIn.Reply("api/SetTrainersGroupId", good);
            game.Send("call MenuSelectTeamController.SetGroup blu");
            game.WaitFor("UIText [Text \"Benvenuto nella squadra!\"]");
            string[] sent = Bodies(standIn, "/api/SetTrainersGroupId");
            // Both attempts carry the literal TrainerId me, the failed group first and the
            // successful one second.
            Assert.Contains("\"TrainerId\":\"me\",\"GroupId\":\"rossi\"", sent[0]);
            Assert.Contains("\"TrainerId\":\"me\",\"GroupId\":\"blu\"", sent[1]);
        }

        [Fact]
        public void TheFriendsListShowsWhoIsOnlineAndAFriendOpensProfileAndChat()
        {
            using var standIn = new StandIn();
            using var game = OnTheMap(standIn);
            const string list = Root + "MenuFriends/Container/ListItemPrefab(Clone)";
            game.Send("click " + Root + "ButtonFriends");
            // Waiting for the second row ensures the whole list has loaded; the first row is then
            // checked on the same dump.
            string screen = game.WaitFor(list + "#1/UIName [Text \"Marina\"]");
            Assert.Contains(list + "/UIName [Text \"Bruno\"]", screen);
            // The first row's status image is #00FF00 and the second row's is #808080.
            Assert.Contains(list + "/UIStatus [Image #00FF00]", screen);
            Assert.Contains(list + "#1/UIStatus [Image #808080]", screen);
            Assert.Contains("\"ListName\":\"general\"", Bodies(standIn, "/api/GetFriendsList")[0]);

            // The unindexed path is the first row, whose actions then show that friend's name.
            game.Send("click " + list);
            game.WaitFor(Root + "FriendsAction/UIName [Text \"Bruno\"]");
            game.Send("call UIFriendsAction.OpenChat");
            game.WaitFor(Root + "MenuChat/Container/OtherChatMessagePrefab(Clone)/UIMessage [Text \"Ci sei?\"]");
            Assert.Contains(Root + "MenuChat/ChatTitle [Text \"Chat con Bruno\"]", game.Screen());
            Assert.Contains("\"ChatRoomId\":\"room-1\"", Bodies(standIn, "/api/ResumeChat")[0]);
            game.Send("call UIFriendsAction.OpenDetails");
            // The screen shows the stored profile's own name because that reply does not depend on
            // the requested id, so the request body is what proves the profile was asked for t2.
            game.WaitFor(Trainer + "UIName [Text \"Alex\"]");
            Assert.Contains("\"TrainerId\":\"t2\"", Bodies(standIn, "/api/GetTrainerProfileComplete")[0]);

            game.Send("click " + Root + "MenuFriends/Close");
            // A reply with Response 1 and a Message makes the party button log that message and
            // leave no party menu open.
            standIn.Reply("api/GetFriendsList", "{\"Response\":1,\"Message\":\"La squadra non è disponibile\",\"Friends\":[]}");
            game.Send("click " + Root + "ButtonParty");
            game.WaitForLog("La squadra non è disponibile");
            // The party list is requested on the same route, as its second call, with ListName
            // party.
            Assert.Contains("\"ListName\":\"party\"", Bodies(standIn, "/api/GetFriendsList")[1]);
            game.WaitUntilGone(Root + "MenuParty");
        }

        [Fact]
        public void SearchingTrainersListsAPageAndTheNextOneOnScroll()
        {
            using var standIn = new StandIn();
            using var game = OnTheMap(standIn);
            game.Send("click " + Root + "ButtonSearch");
            game.WaitFor(Root + "MenuSearchFriends/UISearchText [InputField \"\"]");
            // Searching with the empty field sends nothing, as the wait-and-dump below confirms.
            game.Send("call MenuSearchFriendsListController.Search");
            game.Send("wait 1");
            game.Screen();
            Assert.Empty(standIn.Requests("/api/SearchFriends"));

            // Twenty entries named by index, with Totals 40 and Pages 2, so exactly one more page
            // can be loaded.
            var page = Enumerable.Range(1, 20).Select(i => new { Id = "s" + i, ProfilePicture = "", Name = "Bruno " + i, Level = i, IsOnline = false, ChatSession = "" });
            standIn.Reply("api/SearchFriends", JsonSerializer.Serialize(new { Response = 0, Message = "", Totals = 40, Pages = 2, Friends = page }));
            game.Send("type MenuSearchFriendsListController.UISearchText Bruno");
            game.Send("call MenuSearchFriendsListController.Search");
            // Row #19 is the twentieth row, holding the last entry of page 0.
            game.WaitFor(Root + "MenuSearchFriends/Container/ListItemPrefab(Clone)#19/UIName [Text \"Bruno 20\"]");
            // The first OnScroll, sent at the starting position, must not load anything, since
            // exactly two searches are asserted; only after the position is moved to 0.1 does
            // OnScroll request page 1.
            game.Send("call MenuSearchFriendsListController.OnScroll");
            game.Send("call ScrollRect.set_verticalNormalizedPosition 0.1");
            game.Send("call MenuSearchFriendsListController.OnScroll");
            // The same stored page answers page 1, so the fortieth row (#39) again holds the
            // twentieth entry.
            game.WaitFor(Root + "MenuSearchFriends/Container/ListItemPrefab(Clone)#39/UIName [Text \"Bruno 20\"]");
            string[] sent = Bodies(standIn, "/api/SearchFriends");
            Assert.Equal(2, sent.Length);
            Assert.Contains("\"Name\":\"Bruno\",\"Page\":0,\"PerPage\":20", sent[0]);
            Assert.Contains("\"Page\":1", sent[1]);
        }

        [Fact]
        public void ATrainersPreviewChallengesAsksFriendshipAndRemovesAFriend()
        {
            using var standIn = new StandIn();
            using var game = OnTheMap(standIn);
            game.Send("click " + Root + "GameViewUpdater/Markers/t2");
            string screen = game.WaitFor(Root + "MenuEntityPreview/TrainerPanel/UIName [Text \"Bruno\"]");
            // The trailing newline requires the add-friend button line to have no annotation.
            Assert.Contains(Root + "MenuEntityPreview/TrainerPanel/AddToFriendButton\n", screen);

            // The replace makes t1 the creator, so the player is the one who sent this battle
            // invite and the screen shows the waiting text instead of answer buttons.
            standIn.Reply("api/GetInvitesFromRefId", Session("inv2", "Battle", 1).Replace("\"ID\":\"t2\",\"TypeName\":\"Trainer\"},", "\"ID\":\"t1\",\"TypeName\":\"Trainer\"},"));
            game.Send("call TrainerPreviewPanel.TryInviteToBattle");
            screen = game.WaitFor(Root + "BattleInvite/UIWhatToDoNext [Text \"Sei in attesa di una risposta\"]");
            Assert.Contains(Root + "BattleInvite/UIName [Text \"Bruno\"]", screen);
            // After inviting, the game looks the invite up by RefId inv2, and the battle invite
            // itself is addressed to t2.
            Assert.Contains("\"RefId\":\"inv2\"", Bodies(standIn, "/api/GetInvitesFromRefId")[0]);
            Assert.Contains("\"Destinations\":[{\"ID\":\"t2\",\"TypeName\":\"Trainer\"", Bodies(standIn, "/api/InviteToBattle")[0]);

            game.Send("click " + Root + "BattleInvite/Close");
            game.Send("call TrainerPreviewPanel.TryInviteToBePartyOfTheTeam true");
            game.WaitFor(Root + "BattleInvite/UIWhatToDoNext [Text \"Sei in attesa di una risposta\"]");
            Assert.Contains("\"FriendListName\":\"party\"", Bodies(standIn, "/api/InviteToBeFriend")[0]);
            // Set after the party invite has been sent, so only the next friend request gets a
            // failure reply, and its Message is logged.
            standIn.Reply("api/InviteToBeFriend", "{\"IsSuccess\":false,\"Message\":\"Bruno ha già una tua richiesta\"}");
            game.Send("click " + Root + "BattleInvite/Close");
            game.Send("call TrainerPreviewPanel.TryInviteToBeAFriend true");
            game.WaitForLog("Bruno ha già una tua richiesta");
            Assert.Contains("\"FriendListName\":\"general\"", Bodies(standIn, "/api/InviteToBeFriend")[1]);

            // Passing false removes the friend instead, and the RemoveFromFriends request carries
            // Action 2 for t2 on the general list.
            game.Send("call TrainerPreviewPanel.TryInviteToBeAFriend false");
            game.WaitForLog("Rimosso dagli amici con successo!");
            Assert.Contains("\"ListName\":\"general\",\"Request\":{\"Action\":2,\"TrainerId\":\"t2\"}", Bodies(standIn, "/api/RemoveFromFriends")[0]);

            game.Send("call TrainerPreviewPanel.TryInviteToTradeMonster");
            game.WaitFor(Root + "MenuSquad/Container/SquadItemPrefab(Clone)#1/UIName [Text \"Goccino\"]");
            // Choosing the second squad entry sends its MID m2 in the trade invite and opens the
            // trade screen.
            game.Send("click " + Root + "MenuSquad/Container/SquadItemPrefab(Clone)#1");
            game.WaitFor(Root + "TradeInvite\n");
            Assert.Contains("\"MID\":\"m2\"", Bodies(standIn, "/api/InviteToTradeMonster")[0]);
        }

        [Fact]
        public void AnInviteIsAnsweredOnceAndAnAcceptedBattleStarts()
        {
            using var standIn = new StandIn();
            using var game = OnTheMap(standIn);
            // With the stored pending invite unanswered, the screen shows the answer buttons.
            OpenInvite(game, Root + "BattleInvite/Buttons\n");

            standIn.Reply("api/GetInvitesFromRefId", Session("inv1", "Battle", 1));
            // The pushed InviteUpdate for inv1 makes the open screen fetch the invite again, and
            // the state-1 reply hides the buttons.
            standIn.Push(MapTests.Command("InviteUpdate", new Dictionary<string, string> { ["state"] = "upd", ["id"] = "inv1" }));
            string screen = game.WaitFor(Root + "BattleInvite/UIWhatToDoNext [Text \"Hai accettato, attendi gli altri.\"]");
            Assert.DoesNotContain(Root + "BattleInvite/Buttons\n", screen);
            // Waiting for the loading panel to go ensures the refresh has finished before the
            // second answer is tried.
            game.WaitUntilGone(Root + "BattleInvite/LoadingPanel");
            // A second answer to an invite already answered is refused with a log and sends no
            // request.
            game.Send("call BattleInvite1VS1Preview.SendResponseToInvite false");
            game.WaitForLog("Hai già dato una risposta a questo invito!");
            Assert.Empty(standIn.Requests("/api/SendResponseToInvite"));

            // Set to state 0 before reopening, so the buttons show again and accepting goes
            // through.
            standIn.Reply("api/GetInvitesFromRefId", Session("inv1", "Battle", 0));
            game.Send("click " + Root + "BattleInvite/Close");
            OpenInvite(game, Root + "BattleInvite/Buttons\n");
            game.Send("call BattleInvite1VS1Preview.SendResponseToInvite true");
            game.WaitForLog("Perfetto, lo scontro sta per cominciare!");
            // Accepting sends State 1 for inv1, and the game then requests the battle route.
            Assert.Contains("\"InviteId\":\"inv1\",\"Request\":{\"State\":1", Bodies(standIn, "/api/SendResponseToInvite")[0]);
            standIn.WaitForRequests("/mc/battle/b-9");
        }

        [Fact]
        public void AnAnsweredBattleInviteStartsWhenAPollFindsItCompleted()
        {
            using var standIn = new StandIn();
            // Set before the game starts: the stored answer reply is turned into state 1 and not
            // completed, so accepting only leaves the player waiting.
            standIn.Reply("api/SendResponseToInvite", StandIn.Stored("api", "SendResponseToInvite.json").Replace("\"State\":4", "\"State\":1").Replace("\"IsCompleted\":true", "\"IsCompleted\":false"));
            using var game = OnTheMap(standIn);
            OpenInvite(game, Root + "BattleInvite/Buttons\n");
            standIn.Reply("api/GetInvitesFromRefId", Session("inv1", "Battle", 1));
            game.Send("call BattleInvite1VS1Preview.SendResponseToInvite true");
            game.WaitFor(Root + "BattleInvite/UIWhatToDoNext [Text \"Hai accettato, attendi gli altri.\"]");

            // No action follows this reply; the screen's own poll of GetInvitesFromRefId finds
            // state 4 with IsCompleted true and starts the battle whose id is in the payload.
            standIn.Reply("api/GetInvitesFromRefId", Session("inv1", "Battle", 4, new { NewBattleId = "b-7" }).Replace("\"IsCompleted\":false", "\"IsCompleted\":true"));
            game.WaitForLog("Perfetto, lo scontro sta per cominciare!");
            standIn.WaitForRequests("/mc/battle/b-7");
        }

        [Fact]
        public void ATradeNeedsBothMonstersBeforeItIsAccepted()
        {
            using var standIn = new StandIn();
            // A single unanswered trade invite from t2, with no payload yet.
            standIn.Reply("api/GetPendingInvites", "[{\"Id\":\"tr1\",\"Kind\":\"Trade\",\"Creator\":{\"ID\":\"t2\",\"TypeName\":\"Trainer\"},"
                + "\"Recipients\":[{\"ID\":\"t1\",\"TypeName\":\"Trainer\",\"State\":0}],\"IsCompleted\":false}]");
            object goccino = new { MID = "m7", TradedMonster = Monster("m7", "Goccino", 7, 10) };
            object fiammino = new { MID = "m1", TradedMonster = Monster("m1", "Fiammino", 4, 12) };
            // Only the player's slot has a monster, so the other trainer's element shows the
            // placeholder text.
            standIn.Reply("api/GetInvitesFromRefId", Session("tr1", "Trade", 0, fiammino));
            using var game = OnTheMap(standIn);
            string screen = OpenInvite(game, Root + "TradeInvite/UIName [Text \"Bruno\"]", " [Text \"Proposta di scambio\"]");
            Assert.Contains(Root + "TradeInvite/MyElement/UIName [Text \"Fiammino\"]", screen);
            Assert.Contains(Root + "TradeInvite/FriendsElement/UIName [Text \"Seleziona\"]", screen);
            // Accepting with an empty slot is refused with a log and sends nothing.
            game.Send("call TradeMonsterInvitePreview.SendResponseToInvite true");
            game.WaitForLog("Prima di accettare attendi che entrambi gli slot siano riempiti!");
            Assert.Empty(standIn.Requests("/api/SendResponseToInvite"));

            standIn.Reply("api/GetInvitesFromRefId", Session("tr1", "Trade", 0, fiammino, goccino));
            // The pushed update refetches the invite, and both slots now hold a monster.
            standIn.Push(MapTests.Command("InviteUpdate", new Dictionary<string, string> { ["state"] = "upd", ["id"] = "tr1" }));
            screen = game.WaitFor(Root + "TradeInvite/FriendsElement/UIName [Text \"Goccino\"]");
            Assert.Contains(Root + "TradeInvite/MyElement/UIName [Text \"Fiammino\"]", screen);
            // Waiting for the loading panel to go ensures the refresh has finished before the next
            // click.
            game.WaitUntilGone(Root + "TradeInvite/LoadingPanel");

            // The server keeps the offer, so the screen's polls bring it back too.
            object offered = new { MID = "m2", TradedMonster = Monster("m2", "Goccino", 7, 10) };
            standIn.Reply("api/SendResponseToInvite", "{\"Id\":\"tr1\",\"Kind\":\"Trade\",\"IsCompleted\":false,\"Recipients\":[{\"ID\":\"t1\",\"TypeName\":\"Trainer\",\"State\":0,\"Payload\":"
                + JsonSerializer.Serialize(offered) + "}]}");
            game.Send("click " + Root + "TradeInvite/MyElement");
            game.WaitFor(Root + "MenuSquad/Container/SquadItemPrefab(Clone)#1/UIName [Text \"Goccino\"]");
            // Choosing a squad monster sends an answer with State 0 and MID m2, an offer that does
            // not yet accept the trade.
            game.Send("click " + Root + "MenuSquad/Container/SquadItemPrefab(Clone)#1");
            // WaitForRequests blocks until the route has a request and returns them, so the body
            // is read only after the offer has been sent.
            string offer = standIn.WaitForRequests("/api/SendResponseToInvite")[0].GetProperty("Body").GetString();
            standIn.Reply("api/GetInvitesFromRefId", Session("tr1", "Trade", 0, offered, goccino));
            game.WaitFor(Root + "TradeInvite/MyElement/UIName [Text \"Goccino\"]");
            Assert.Contains("\"State\":0", offer);
            Assert.Contains("\"MID\":\"m2\"", offer);

            // A completed reply, state 4, whose payload sets NewEvolutionsAfterTrade, makes the
            // game close the trade and ask GetEvolveState about monster m7.
            standIn.Reply("api/SendResponseToInvite", "{\"Id\":\"tr1\",\"Kind\":\"Trade\",\"IsCompleted\":true,"
                + "\"Recipients\":[{\"ID\":\"t1\",\"TypeName\":\"Trainer\",\"State\":4,\"Payload\":"
                + JsonSerializer.Serialize(new { MID = "m7", TradedMonster = Monster("m7", "Goccino", 7, 10), NewEvolutionsAfterTrade = true }) + "}]}");
            game.Send("call TradeMonsterInvitePreview.SendResponseToInvite true");
            game.WaitForLog("Perfetto, lo scambio è avvenuto con successo!");
            // Index 1: the offer was the first answer on this route and the acceptance is the
            // second.
            Assert.Contains("\"InviteId\":\"tr1\",\"Request\":{\"State\":1", Bodies(standIn, "/api/SendResponseToInvite")[1]);
            game.WaitUntilGone(Root + "TradeInvite");
            Assert.Contains("\"Id\":\"m7\"", standIn.WaitForRequests("/api/GetEvolveState")[0].GetProperty("Body").GetString());

            // Accepted and waiting: the other side completes the trade and a poll brings it in.
            standIn.Reply("api/GetInvitesFromRefId", Session("tr1", "Trade", 1, offered, goccino));
            OpenInvite(game, Root + "TradeInvite/UIWhatToDoNext [Text \"Hai accettato, attendi gli altri.\"]");
            standIn.Reply("api/GetInvitesFromRefId", Session("tr1", "Trade", 4, offered, goccino));
            game.WaitUntilGone(Root + "TradeInvite");
        }

        [Fact]
        public void AReceivedMonsterIsRenamedFromItsInviteOrItsReferenceId()
        {
            using var standIn = new StandIn();
            // A pending rename invite whose payload carries the monster id, sprite index and the
            // message the screen shows.
            standIn.Reply("api/GetPendingInvites", "[{\"Id\":\"cn1\",\"Kind\":\"ChangeName\",\"Creator\":{\"ID\":\"t2\",\"TypeName\":\"Trainer\"},"
                + "\"Recipients\":[{\"ID\":\"t1\",\"TypeName\":\"Trainer\",\"State\":0,\"Payload\":{\"MonstersId\":\"m7\",\"SpriteIndex\":\"7\","
                + "\"Message\":\"Hai ricevuto Goccino! Vuoi dargli un nome?\"}}],\"IsCompleted\":false}]");
            standIn.Reply("api/SendResponseToInvite", "{\"Id\":\"cn1\",\"Kind\":\"ChangeName\",\"IsCompleted\":true,"
                + "\"Recipients\":[{\"ID\":\"t1\",\"TypeName\":\"Trainer\",\"State\":4}]}");
            using var game = OnTheMap(standIn);
            OpenInvite(game, Root + "ChangeNameInvite/UIMessage [Text \"Hai ricevuto Goccino! Vuoi dargli un nome?\"]", " [Text \"Dai un nome al tuo nuovo mostro\"]");
            // Accepting with the name field empty is refused with a log and sends nothing.
            game.Send("call InviteChangeNameController.SendResponseToInvite true");
            game.WaitForLog("Devi inserire un nome valido!");
            Assert.Empty(standIn.Requests("/api/SendResponseToInvite"));
            game.Send("type InviteChangeNameController.NewName Spruzzo");
            game.Send("call InviteChangeNameController.SendResponseToInvite true");
            game.WaitForLog("adesso verrà chiamato con il suo nuovo nome:\n\nSpruzzo");
            // The sent payload has MonstersId null and the typed name.
            Assert.Contains("\"InviteId\":\"cn1\",\"Request\":{\"State\":1,\"Payload\":{\"MonstersId\":null,\"NewName\":\"Spruzzo\"",
                Bodies(standIn, "/api/SendResponseToInvite")[0]);

            // A second rename invite that is reachable only through its reference id.
            standIn.Reply("api/GetInvitesFromRefId", Session("cn2", "ChangeName", 0,
                new { MonstersId = "m8", SpriteIndex = "4", Message = "Hai ricevuto Fiammino! Vuoi dargli un nome?" }));
            game.Send("wait 4");
            // The unchanged pending-invites reply reopens the first invite, so the screen still
            // shows its message.
            OpenInvite(game, Root + "ChangeNameInvite/UIMessage [Text \"Hai ricevuto Goccino! Vuoi dargli un nome?\"]");
            // Set switches the controller to ref-cn2, and RequestFullUpdate then fetches that ref,
            // the only GetInvitesFromRefId request in this test, which replaces the message with
            // cn2's.
            game.Send("call InviteChangeNameController.Set ref-cn2");
            game.Send("call InviteChangeNameController.RequestFullUpdate");
            game.WaitFor(Root + "ChangeNameInvite/UIMessage [Text \"Hai ricevuto Fiammino! Vuoi dargli un nome?\"]");
            Assert.Contains("\"RefId\":\"ref-cn2\"", Bodies(standIn, "/api/GetInvitesFromRefId")[0]);
            game.Send("type InviteChangeNameController.NewName Brace");
            game.Send("call InviteChangeNameController.SendResponseToInvite true");
            game.WaitForLog("nuovo nome:\n\nBrace");
            // The second answer goes to cn2, the Id from the fetched session, and not to the
            // invite first opened.
            Assert.Contains("\"InviteId\":\"cn2\"", Bodies(standIn, "/api/SendResponseToInvite")[1]);
        }

        [Fact]
        public void ChatRoomsAreListedAndARoomReadsSendsAndReceivesMessages()
        {
            using var standIn = new StandIn();
            using var game = OnTheMap(standIn);
            const string chat = Root + "MenuChat/Container/";
            game.WaitFor(Root + "TopBar/UIRTELine [Text \"\"]");
            game.Send("click " + Root + "ButtonChats");
            // Waiting for the second room's last-message text ensures the room list has loaded,
            // and the section headers are checked on the same dump.
            string screen = game.WaitFor(Root + "MenuChats/Container/ListItemPrefab(Clone)#1/UILastMessageText [Text \"Bruno: Ci sei?\"]");
            Assert.Contains(Root + "MenuChats/Container/HeaderPrefab(Clone) [Text \"Zone locali\"]", screen);
            Assert.Contains(Root + "MenuChats/Container/ListItemPrefab(Clone)/UIName [Text \"Colle Oppio\"]", screen);
            Assert.Contains(Root + "MenuChats/Container/HeaderPrefab(Clone)#1 [Text \"Allenatori\"]", screen);

            // Opens the second room, whose history holds one message from each side.
            game.Send("click " + Root + "MenuChats/Container/ListItemPrefab(Clone)#1");
            screen = game.WaitFor(chat + "MyChatMessagePrefab(Clone)/UIMessage [Text \"Sì, arrivo!\"]");
            Assert.Contains(chat + "OtherChatMessagePrefab(Clone)/UIMessage [Text \"Ci sei?\"]", screen);
            Assert.Contains(Root + "MenuChat/ChatTitle [Text \"Bruno\"]", screen);
            Assert.Contains("\"ChatRoomId\":\"room-1\"", Bodies(standIn, "/api/ResumeChat")[0]);

            // A message of only spaces is confirmed first; Assert.Single below shows it sent
            // nothing.
            game.Send("type ChatController.InputField    ");
            game.Send("call ChatController.ConfirmSendMessage");
            game.Send("type ChatController.InputField Ci vediamo al Foro");
            game.Send("call ChatController.ConfirmSendMessage");
            // The time label is matched only by its opening characters, because its full text
            // includes the time the message was sent.
            game.WaitFor(chat + "MyChatMessagePrefab(Clone)#1/UIWhen [Text \"04/05/2024");
            Assert.Contains(chat + "MyChatMessagePrefab(Clone)#1/UIMessage [Text \"Ci vediamo al Foro\"]", game.Screen());
            string[] sent = Bodies(standIn, "/api/SendMessageToChatRoom");
            Assert.Single(sent);
            Assert.Contains("\"ChatRoomId\":\"room-1\"", sent[0]);
            Assert.Contains("\"SenderId\":\"t1\",\"Text\":\"Ci vediamo al Foro\"", sent[0]);

            // Pushes an incoming message for room-1 from t2, with When encoded by
            // DateTime.ToBinary, and it appears as the second message from the other side.
            standIn.Push(MapTests.Command("Chat", new Dictionary<string, string>
            {
                ["Id"] = "c10", ["Name"] = "Bruno", ["Number"] = "10", ["ProfilePic"] = "", ["When"] = DateTime.UtcNow.ToBinary().ToString(),
                ["SenderId"] = "t2", ["SessionId"] = "room-1", ["Text"] = "Arrivo anch'io"
            }));
            game.WaitFor(chat + "OtherChatMessagePrefab(Clone)#1/UIMessage [Text \"Arrivo anch'io\"]");
        }

        [Fact]
        public void SettingsAreKeptFeedbackIsAskedAndLogOutReturnsToLogin()
        {
            using var standIn = new StandIn();
            using var game = OnTheMap(standIn);
            const string config = Root + "MenuConfig/";
            game.Send("click " + Root + "ButtonConfig");
            // Starting values come from the stored settings: vibrate off, audio on, menu animation
            // off.
            string screen = game.WaitFor(config + "UIVibrateOnAppear [Toggle off]");
            Assert.Contains(config + "UIAudio [Toggle on]", screen);
            Assert.Contains(config + "UIMenuAnimation [Toggle off]", screen);
            game.Send("click " + config + "UIVibrateOnAppear");
            game.Send("click " + config + "UIPrefretchDetails");
            game.Send("click " + config + "UIAudio");
            game.Send("click " + config + "UIVSync");
            game.Send("click " + config + "UIMenuAnimation");
            // Closing and reopening the menu shows that each of the five toggles kept its flipped
            // value.
            game.Send("click " + config + "Close");
            game.Send("click " + Root + "ButtonConfig");
            screen = game.WaitFor(config + "UIVibrateOnAppear [Toggle on]");
            Assert.Contains(config + "UIPrefretchDetails [Toggle on]", screen);
            Assert.Contains(config + "UIAudio [Toggle off]", screen);
            Assert.Contains(config + "UIVSync [Toggle on]", screen);
            Assert.Contains(config + "UIMenuAnimation [Toggle on]", screen);

            game.Send("click " + config + "Feedback");
            game.WaitForLog("Feedback form requested");
            game.Send("click " + config + "Logout");
            game.WaitForLog("Attendere\nSto uscendo");
            // After logout the dump is back at the Login scene, with nothing left under the map
            // scene.
            screen = game.WaitFor("\nLogin\n");
            Assert.DoesNotContain("RootMapScene", screen);
            // Quitting first makes the game write playerprefs.json under DataPath, which is then
            // checked for an emptied login token and the stored toggle values.
            game.Quit();
            string prefs = File.ReadAllText(Path.Combine(game.DataPath, "playerprefs.json"));
            Assert.Contains("\"login_token\":\"\"", prefs);
            Assert.Contains("\"vibrate\":1", prefs);
            Assert.Contains("\"menu_anim\":0", prefs);
        }
    }
}
