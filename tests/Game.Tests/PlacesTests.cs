/*
 * Plays each kind of map place end to end as a player would. Every test signs in through GameRun
 * against a fresh StandIn, waits for the map's markers, opens a place, and sends clicks and calls.
 * It then checks two things: the text drawn on the screen dump, and the JSON bodies the game
 * posted on each route. Replies on the StandIn are swapped between steps, so each check depends on
 * the order of a Reply, the action that sends the request, and the wait that follows. Open, Bodies
 * and With are the shared steps: reach a preview, read posted bodies, and poll until enough bodies
 * match a field.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using Xunit;

namespace Game.Tests
{
    // The places of the map, each opened from its marker (or the map's own button) and used as a
    // player does, against the stand-in's replies.
    public class PlacesTests
    {
        /// <summary>
        /// Path prefix of every map marker on the screen dump; a place id such as rt1 or h1 is
        /// appended to it to click or await that marker.
        /// </summary>
        private const string Markers = "RootMapScene/GameViewUpdater/Markers/";
        /// <summary>
        /// Path prefix of the preview panel that a marker click opens; panel names such as
        /// HospitalPanel or MonsterPanel follow it.
        /// </summary>
        private const string Preview = "RootMapScene/MenuEntityPreview/";

        /// <summary>
        /// Builds a signed-in game on the given StandIn and returns it only once the map has drawn
        /// the rt1 marker. Settings are passed through as name/value pairs, as the gallery test
        /// does with GALLERY_IMAGE.
        /// </summary>
        private static GameRun OnTheMap(StandIn standIn, params (string Name, string Value)[] settings)
        {
            var game = new GameRun(standIn, "Login", null, settings);
            game.SignIn();
            // Wrapping the path in newlines makes the wait match a whole screen line. A child such
            // as Markers/rt1/Icon or an id such as rt10 will not satisfy it, only the marker
            // itself.
            game.WaitFor("\n" + Markers + "rt1\n");
            return game;
        }

        // Touches the place's marker and waits for its preview; "enter" then opens the place's menu.
        private static void Open(GameRun game, string id, string shown, string enter = null)
        {
            game.Send("click " + Markers + id);
            // "shown" is the text after the Preview prefix. Callers end it with "\n" to require
            // the exact object line, or leave a Text bracket unclosed so that a trailing colour
            // tag still matches.
            game.WaitFor(Preview + shown);
            // With no "enter" the test stays on the preview, as the hospital and pokestop tests
            // do.
            if (enter != null)
            {
                // "enter" names the preview controller. For example, "GymPreviewPanel" becomes
                // "call GymPreviewPanel.Enter", which opens the gym's full menu.
                game.Send("call " + enter + ".Enter");
            }
        }

        // The bodies the game sent on a route, oldest first; waits until there are at least n.
        private static JsonElement[] Bodies(StandIn standIn, string route, int n = 1)
        {
            // Each recorded request holds its body as a JSON string under "Body", so it is parsed
            // a second time. A body of null comes back as a Null element, which the hospital test
            // checks. With passes n = 0 so that it can do its own counting.
            return standIn.WaitForRequests(route, n).Select(r => JsonDocument.Parse(r.GetProperty("Body").GetString()).RootElement).ToArray();
        }

        // The bodies on a route whose field holds the value, oldest first; waits until there are at
        // least n.
        private static JsonElement[] With(StandIn standIn, string route, string field, int value, int n = 1)
        {
            // Starts the 20-second limit that the loop below enforces.
            var clock = Stopwatch.StartNew();
            JsonElement[] found;
            // Re-reads every body on the route on each pass and keeps those whose integer field
            // equals the value. GetInt32 throws if a body lacks the field, so every body on the
            // route must carry it. For example, With(route, "Action", 3, stops + 1) returns only
            // after one more stop than was counted before.
            while ((found = Bodies(standIn, route, 0).Where(b => b.GetProperty(field).GetInt32() == value).ToArray()).Length < n)
            {
                // Fails with a readable message after 20 seconds rather than letting the test
                // hang.
                Assert.True(clock.Elapsed.TotalSeconds < 20, "fewer than " + n + " requests with " + field + " " + value + " on " + route);
                // Waits 100 ms between reads of the recorded requests.
                Thread.Sleep(100);
            }
            return found;
        }

        /// <summary>
        /// Curing shows a dialogue and posts a null body to the hospital; a failing server turns
        /// the next cure into an error in the panel.
        /// </summary>
        [Fact]
        public void TheHospitalHealsTheTeam()
        {
            using var standIn = new StandIn();
            using var game = OnTheMap(standIn);
            Open(game, "h1", "HospitalPanel/UIName [Text \"Ospedale del Colle\"]");
            game.Send("call HospitalPreviewPanel.TryCure");
            game.WaitFor("TalkSystem(Clone)/Frame/TextParent/UIText [Text \"La tua squadra è di nuovo in forma!\"]");
            // The dialogue is expected to close only after two page advances.
            game.Send("call TalkSystem.NextPage");
            game.Send("call TalkSystem.NextPage");
            game.WaitUntilGone("TalkSystem(Clone)");
            Assert.Equal(JsonValueKind.Null, Bodies(standIn, "/api/EntityRPC/Hospital/h1")[0].ValueKind);

            // An empty body with status 500 on the hospital route must show the retry error in the
            // panel's loading text, not a dialogue.
            standIn.Reply("api/EntityRPC/Hospital", "", 500);
            game.Send("call HospitalPreviewPanel.TryCure");
            game.WaitFor("HospitalPanel/LoadingPanel/Text [Text \"Si è verificato un errore, riprova.\"]");
        }

        /// <summary>
        /// Taking a reward draws one flashing badge per returned item; an empty item list shows the
        /// not-available text.
        /// </summary>
        [Fact]
        public void APokestopGivesABadgePerItemOrIsNotAvailable()
        {
            using var standIn = new StandIn();
            using var game = OnTheMap(standIn);
            Open(game, "p1", "PokestopPanel/ButtonTake\n");
            game.Send("call PokestopPreviewPanel.TryTakeReward");
            // Sibling badges with the same name are told apart by the #1 and #2 suffixes. Three
            // badges are expected: two of one item and one of another.
            string screen = game.WaitFor("RootMapScene/FlashBadges/FlashBadgePrefab(Clone)#2/UIText [Text \"Pozione\"]");
            Assert.Contains("RootMapScene/FlashBadges/FlashBadgePrefab(Clone)/UIText [Text \"Sfera\"]", screen);
            Assert.Contains("RootMapScene/FlashBadges/FlashBadgePrefab(Clone)#1/UIText [Text \"Sfera\"]", screen);
            // No fourth badge means exactly one badge per item, with none left over or duplicated.
            Assert.DoesNotContain("FlashBadgePrefab(Clone)#3", screen);
            // A take-reward request carries Action 1.
            Assert.Equal(1, Bodies(standIn, "/api/EntityRPC/Pokestop/p1")[0].GetProperty("Action").GetInt32());

            // An empty Items array is what makes the panel say the pokestop is not available yet.
            standIn.Reply("api/EntityRPC/Pokestop", "{\"Items\":[]}");
            game.Send("call PokestopPreviewPanel.TryTakeReward");
            game.WaitFor("PokestopPanel/LoadingPanel/Text [Text \"Pokestop non ancora disponibile!\"]");
        }

        /// <summary>
        /// Covers the engage button being hidden by species control, a refused engage, and a
        /// successful engage that opens the battle route.
        /// </summary>
        [Fact]
        public void EngagingAWildMonsterStartsTheBattleOrSaysWhyNot()
        {
            using var standIn = new StandIn();
            // Set before sign-in, so the first engage receives OperationResult 2 with the
            // "cantfight" state.
            standIn.Reply("api/EntityRPC/Monster", "{\"OperationResult\":2,\"StateDescription\":\"cantfight\"}");
            using var game = OnTheMap(standIn);
            // A species not open to the player hides the engage button; the next monster shows it again.
            string Details(string payload) => JsonSerializer.Serialize(new { Name = "Goccino", Description = "", Picture = "7", HexName = "#FFFFFF", HexDescription = "#FFFFFF", JSONPayload = payload });
            // A ZoneUpdate push adds marker w2 through the MapTests helpers, so the next details
            // reply can be tried on it.
            standIn.Push(MapTests.Command("ZoneUpdate", new Dictionary<string, string> { ["state"] = "upd", ["id"] = "w2", ["stub"] = MapTests.Stub("w2", "Goccino", "Monster") }));
            game.WaitFor(Markers + "w2\n");
            // A payload with control "2" is the case in which the panel swaps the engage button
            // for the not-available text.
            standIn.Reply("api/GetEntityDetails", Details("{\"control\":\"2\"}"));
            Open(game, "w2", "MonsterPanel/UICanBeControllerText [Text \"Questa specie non è ancora disponibile per te.\"]");
            Assert.DoesNotContain("UIEngageButton", game.Screen());
            standIn.Reply("api/GetEntityDetails", Details("{}"));
            // Closing and reopening makes the game ask for details again, so the empty payload set
            // just above is used.
            game.Send("click " + Preview + "Close");
            Open(game, "w2", "MonsterPanel/UIName [Text \"Goccino\"]");
            Assert.Contains(Preview + "MonsterPanel/UIEngageButton\n", game.Screen());
            game.Send("click " + Preview + "Close");

            Open(game, "w1", "MonsterPanel/UIName [Text \"Fiammino\"]");
            game.Send("call MonsterPreviewPanel.TryEngage");
            // The refusal text has the monster's name in its middle. The wait matches its start
            // and the Contains check below matches its end.
            string screen = game.WaitFor("MonsterPanel/LoadingPanel/Text [Text \"Non puoi ingaggiare questo");
            Assert.Contains("perchè la tua squadra è esausta!\"]", screen);

            // OperationResult 1 treats StateDescription as the battle reference. The game is then
            // expected to request /mc/battle/ followed by that reference.
            standIn.Reply("api/EntityRPC/Monster", "{\"OperationResult\":1,\"StateDescription\":\"b-w1\"}");
            game.Send("call MonsterPreviewPanel.TryEngage");
            standIn.WaitForRequests("/mc/battle/b-w1");
            // Both engage attempts, the refused one and the accepted one, post Operation 1.
            Assert.All(Bodies(standIn, "/api/EntityRPC/Monster/w1", 2), b => Assert.Equal(1, b.GetProperty("Operation").GetInt32()));
        }

        [Fact]
        public void AFriendOnTheMapIsInvitedToFightAWildMonster()
        {
            using var standIn = new StandIn();
            using var game = OnTheMap(standIn);
            // The exact-line match waits for the group-engage button itself.
            Open(game, "w1", "MonsterPanel/UIEngageWithGroupButton\n");
            game.Send("call MonsterPreviewPanel.TryEngageWithGroup");
            // The friends list must hold exactly one entry; the next line rules out a second.
            string screen = game.WaitFor("RootMapScene/MenuOnMap/Container/OnMapItemPrefab(Clone)/UIName [Text \"Bruno\"]");
            Assert.DoesNotContain("OnMapItemPrefab(Clone)#1", screen);
            game.Send("click RootMapScene/MenuOnMap/Close");
            game.WaitUntilGone("RootMapScene/MenuOnMap\n");
            // Closing the list without choosing anyone must post nothing to the monster.
            Assert.Empty(standIn.Requests("/api/EntityRPC/Monster/w1"));

            game.Send("call MonsterPreviewPanel.TryEngageWithGroup");
            // Waiting for the [Button] tag ensures the list item is clickable before it is
            // clicked.
            game.WaitFor("RootMapScene/MenuOnMap/Container/OnMapItemPrefab(Clone) [Button]");
            game.Send("click RootMapScene/MenuOnMap/Container/OnMapItemPrefab(Clone)");
            game.WaitFor("MonsterPanel/LoadingPanel/Text [Text \"Attendere\\nI giocatori non hanno ancora risposto ...\"]");
            JsonElement invite = Bodies(standIn, "/api/EntityRPC/Monster/w1").Single();
            // An invite is Operation 2, and the first element of Datas names the invited trainer,
            // t2.
            Assert.Equal(2, invite.GetProperty("Operation").GetInt32());
            Assert.Equal("t2", invite.GetProperty("Datas")[0].GetString());

            // The invite is asked for every 5 seconds while nobody has answered, until the friend refuses.
            game.WaitFor("MonsterPanel/LoadingPanel/Text [Text \"Attendere\\nSei ancora in attesa ...\"]");
            // The invite poll refers to the battle by its RefId, b-w1.
            Assert.Contains("\"RefId\":\"b-w1\"", standIn.Requests("/api/GetInvitesFromRefId")[0].GetProperty("Body").GetString());
            string session = StandIn.Stored("api", "GetInvitesFromRefId.json");
            // Changing the stored invite's State from 0 to 5 produces the "accepted but cannot
            // join" message.
            standIn.Reply("api/GetInvitesFromRefId", session.Replace("\"State\":0", "\"State\":5"));
            game.WaitFor("MonsterPanel/LoadingPanel/Text [Text \"Qualcuno ha accettato lo scontro ma non può entrare in battaglia");

            // A session no longer valid ends the wait and gives the close control back.
            game.WaitUntilGone(Preview + "MonsterPanel\n");
            // An invalid session reply ends the wait at once on the next invite.
            standIn.Reply("api/GetInvitesFromRefId", "{\"IsValid\":false}");
            // The panel has to be closed and reopened to start a fresh group engage.
            game.Send("click " + Preview + "Close");
            Open(game, "w1", "MonsterPanel/UIEngageWithGroupButton\n");
            game.Send("call MonsterPreviewPanel.TryEngageWithGroup");
            game.WaitFor("RootMapScene/MenuOnMap/Container/OnMapItemPrefab(Clone) [Button]");
            game.Send("click RootMapScene/MenuOnMap/Container/OnMapItemPrefab(Clone)");
            game.WaitFor("MonsterPanel/LoadingPanel/Text [Text \"Sessione non valida. Riprova!\"]");
            // WaitUntilGone returns the screen after the loading panel goes, and the close control
            // must be back on it.
            Assert.Contains(Preview + "MonsterPanel/UICloser\n", game.WaitUntilGone("MonsterPanel/LoadingPanel\n"));
        }

        /// <summary>
        /// Lists nearby places, asks before flying to the chosen one, and opens its preview; with
        /// no flights left, the menu shows why and closes.
        /// </summary>
        [Fact]
        public void FlyingListsNearbyPlacesAndOpensTheChosenOne()
        {
            using var standIn = new StandIn();
            using var game = OnTheMap(standIn);
            game.Send("click RootMapScene/ButtonFly");
            string screen = game.WaitFor("RootMapScene/MenuSearchAt/Container/FlyItemPrefab(Clone)/UIName [Text \"Palestra di Trastevere\"]");
            Assert.Contains("RootMapScene/MenuSearchAt/Container/FlyItemPrefab(Clone)#1/UIName [Text \"Ospedale del Gianicolo\"]", screen);
            JsonElement search = Bodies(standIn, "/api/SearchAt")[0];
            // The search is posted with the map's centre and a 3000 distance, and both are checked
            // exactly as sent.
            Assert.Equal(41.9028, search.GetProperty("Position").GetProperty("Lat").GetDouble());
            Assert.Equal(3000, search.GetProperty("Distance").GetDouble());
            // The same stored reply is fed straight into the menu with its newlines removed, so
            // the JSON travels in one command. The list must be rebuilt, not appended to, since no
            // third item appears.
            game.Send("call MenuSearchAtController.SetDataForUI " + StandIn.Stored("api", "SearchAt.json").Replace("\n", ""));
            Assert.DoesNotContain("FlyItemPrefab(Clone)#2", game.Screen());

            game.Send("click RootMapScene/MenuSearchAt/Container/FlyItemPrefab(Clone)");
            // The question names the place and the number of flights left after the one being
            // asked about.
            game.WaitFor("RootMapScene/MenuSearchAt/QuestionController/UIText [Text \"Vuoi volare verso Palestra di Trastevere? Avrai a disposizione ancora 2 voli\"]");
            game.Send("click RootMapScene/MenuSearchAt/QuestionController/ButtonsContainer/Sì");
            // Accepting closes the fly menu and opens the chosen place's preview, which is a gym
            // here.
            screen = game.WaitFor(Preview + "GymPanel\n");
            Assert.DoesNotContain("MenuSearchAt", screen);
            Bodies(standIn, "/api/TryFly");
            // The details request names g9, the place chosen in the list.
            Assert.Equal("g9", Bodies(standIn, "/api/GetEntityDetails")[0].GetProperty("EntityId").GetString());

            // AvaibleFlights 0 with no entities must show the no-flights text, and then the menu
            // closes on its own.
            standIn.Reply("api/SearchAt", "{\"AvaibleFlights\":0,\"Entities\":[]}");
            game.Send("click RootMapScene/ButtonFly");
            game.WaitFor("RootMapScene/MenuSearchAt/LoadingPanel/Text [Text \"Non hai più voli disponibili.\"]");
            game.WaitUntilGone("RootMapScene/MenuSearchAt\n");
        }

        /// <summary>
        /// The territory menu lists group points and redraws without duplicates; the open-world tag
        /// shows both scores; a failing territory reply shows an error and closes.
        /// </summary>
        [Fact]
        public void TheTerritoryShowsItsPointsAndTheOpenWorldTagItsScore()
        {
            using var standIn = new StandIn();
            using var game = OnTheMap(standIn);
            game.Send("click RootMapScene/ButtonTerritory");
            string screen = game.WaitFor("RootMapScene/MenuTerritoryInformation/Container/TerritoryItemPrefab(Clone)/UIPoints [Text \"120\"]");
            Assert.Contains("TerritoryItemPrefab(Clone)#1/UIGroupName [Text \"Squadra Blu\"]", screen);
            // Opening the territory menu asks for tile-1 exactly once.
            Assert.Single(standIn.Requests("/api/EntityRPC/Territory/tile-1"));
            // Applying the stored territory data again must leave two items, not add more.
            game.Send("call MenuTerritoryInformation.SetDataForUI " + StandIn.Stored("api", "EntityRPC", "Territory.json"));
            Assert.DoesNotContain("TerritoryItemPrefab(Clone)#2", game.Screen());

            game.Send("click RootMapScene/OpenWorldTag");
            screen = game.WaitFor("RootMapScene/MenuOpenWorldAttack/Content/UIEnemyPoints [Text \"340\"]");
            Assert.Contains("RootMapScene/MenuOpenWorldAttack/Content/UIPlayersPoints [Text \"125\"]", screen);
            Assert.Contains("RootMapScene/MenuOpenWorldAttack/Content/UIEnemyName [Text \"Golemone\"]", screen);
            // Only checks that the open-world tag posted to ow1.
            Bodies(standIn, "/api/EntityRPC/OpenWorldAttack/ow1");

            // With a 500 on the territory route, reopening the menu must show the error and then
            // close it.
            standIn.Reply("api/EntityRPC/Territory", "", 500);
            game.Send("click RootMapScene/MenuTerritoryInformation/Close");
            game.Send("click RootMapScene/ButtonTerritory");
            game.WaitFor("RootMapScene/MenuTerritoryInformation/LoadingPanel/Text [Text \"Si è verificato un errore.\"]");
            game.WaitUntilGone("RootMapScene/MenuTerritoryInformation\n");
        }

        /// <summary>
        /// The photo chosen from the gallery is uploaded for the place only after confirming;
        /// cancelling posts nothing.
        /// </summary>
        [Fact]
        public void APhotoFromTheGalleryIsSentForThePlaceUnlessCancelled()
        {
            // A fresh temporary directory holds the gallery image, so each run has its own file.
            string photo = Path.Combine(Directory.CreateTempSubdirectory("gallery").FullName, "photo.png");
            // These bytes are written to the gallery file and later compared byte for byte with
            // the upload.
            byte[] png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==");
            File.WriteAllBytes(photo, png);
            using var standIn = new StandIn();
            // GALLERY_IMAGE points the game at the file written above.
            using var game = OnTheMap(standIn, ("GALLERY_IMAGE", photo));
            Open(game, "h1", "HospitalPanel/UIName [Text \"Ospedale del Colle\"]");
            game.Send("click " + Preview + "PhotoTakerButton");
            game.WaitFor("RootMapScene/PhotoCamera/RequestText [Text \"Scatta una foto per Ospedale del Colle\"]");
            game.Send("wait 1");
            game.Send("call WebCamPhotoCamera.PickFromGallery");
            game.WaitFor("RootMapScene/PhotoCamera/ConfirmPhotoPanel\n");
            // Cancelling returns to the take-photo panel rather than closing the camera.
            game.Send("call WebCamPhotoCamera.CancelPhoto");
            game.WaitFor("RootMapScene/PhotoCamera/TakePhotoPanel\n");
            game.Send("click RootMapScene/PhotoCamera/Close");
            game.WaitUntilGone("RootMapScene/PhotoCamera");
            // Nothing is uploaded after a cancelled pick.
            Assert.Empty(standIn.Requests("/api/UploadPhotoForEntity"));

            game.Send("click " + Preview + "PhotoTakerButton");
            game.Send("wait 1");
            game.Send("call WebCamPhotoCamera.PickFromGallery");
            game.WaitFor("RootMapScene/PhotoCamera/ConfirmPhotoPanel\n");
            // Confirming sends the upload and shows the thank-you text in the hospital panel.
            game.Send("call WebCamPhotoCamera.ConfirmPhoto");
            game.WaitFor("HospitalPanel/LoadingPanel/Text [Text \"Foto inviata, grazie della collaborazione!");
            JsonElement upload = Bodies(standIn, "/api/UploadPhotoForEntity").Single();
            Assert.Equal("Hospital", upload.GetProperty("EntityType").GetString());
            Assert.Equal("h1", upload.GetProperty("EntityId").GetString());
            // The uploaded image must equal the file's bytes exactly once decoded from base64.
            Assert.Equal(png, upload.GetProperty("Image").GetBytesFromBase64());
        }

        /// <summary>
        /// The gym lists bosses and trainers, asks a fee at level 3 until it is paid, refuses a
        /// challenge for each reason code, and finally starts a battle.
        /// </summary>
        [Fact]
        public void AGymListsItsTrainersTakesItsFeeAndStartsAChallenge()
        {
            using var standIn = new StandIn();
            using var game = OnTheMap(standIn);
            // The Text bracket is left unclosed so the name still matches whatever follows it on
            // that line.
            Open(game, "g1", "GymPanel/UIName [Text \"Palestra del Foro\"", "GymPreviewPanel");
            string screen = game.WaitFor("RootMapScene/MenuGym/BossesContainer/TrainerItemPrefab(Clone)/UIName [Text \"Capopalestra Marina\"]");
            // A trainer drawn with #00FF00 and a disabled second trainer button are both read from
            // the stored gym reply.
            Assert.Contains("RootMapScene/MenuGym/Container/TrainerItemPrefab(Clone)/UIName [Text \"Nuotatore Leo\" #00FF00]", screen);
            Assert.Contains("RootMapScene/MenuGym/Container/TrainerItemPrefab(Clone)#1 [Button disabled]", screen);
            Assert.Contains("RootMapScene/MenuGym/UILevel [Text \"Livello 2\"]", screen);

            // The gym asks a fee at level 3: an error, then a refusal, then the payment goes through.
            string gym = StandIn.Stored("api", "EntityRPC", "Gym.json");
            // Replacing the null PayoutInformationRequest with a 500-gold request makes the gym
            // ask a fee before level 3 can be used.
            standIn.Reply("api/EntityRPC/Gym", gym.Replace("\"PayoutInformationRequest\":null",
                "\"PayoutInformationRequest\":{\"Id\":\"pay-1\",\"State\":0,\"Kind\":\"GoldPaymentRequest\",\"Text\":\"Paga l'ingresso\",\"Params\":{\"MoneyRequest\":\"500\"}}"));
            // The first payment attempt fails with 500, so the retry alert must show.
            standIn.Reply("api/MakePaymentToPaymentRequest", "", 500);
            game.Send("call MenuGymController.SetRequestedLevel 3");
            game.WaitFor("RootMapScene/MenuGym/UIPayment/UIGold [Text \"500\"]");
            // Requesting level 3 posts a second gym request, which carries Level 3.
            Assert.Equal(3, Bodies(standIn, "/api/EntityRPC/Gym/g1", 2)[1].GetProperty("Level").GetInt32());
            game.Send("call UIPaymentController.AcceptPayment");
            game.WaitFor("UIPayment/Alert/UIText [Text \"Si è verificato un errore, riprova!\"]");
            // The alert goes away on its own before the next payment attempt.
            game.WaitUntilGone("UIPayment/Alert\n");
            // Payment state 2 is the not-enough-money case.
            standIn.Reply("api/MakePaymentToPaymentRequest", "{\"Id\":\"pay-1\",\"State\":2,\"Kind\":\"GoldPaymentRequest\"}");
            game.Send("call UIPaymentController.AcceptPayment");
            game.WaitFor("UIPayment/Alert/UIText [Text \"Non possiedi quella somma di denaro!\"]");
            game.WaitUntilGone("UIPayment/Alert\n");
            // State 1 accepts the payment. The gym reply goes back to the stored one with no fee,
            // so the boss list becomes clickable again.
            standIn.Reply("api/MakePaymentToPaymentRequest", "{\"Id\":\"pay-1\",\"State\":1,\"Kind\":\"GoldPaymentRequest\"}");
            standIn.Reply("api/EntityRPC/Gym", gym);
            game.Send("call UIPaymentController.AcceptPayment");
            game.WaitFor("UIPayment/Alert/UIText [Text \"Grazie del tuo pagamento, solo un momento!\"]");
            game.WaitUntilGone("RootMapScene/MenuGym/UIPayment\n");
            game.WaitFor("RootMapScene/MenuGym/BossesContainer/TrainerItemPrefab(Clone) [Button]");
            // All three payment attempts name the same request, pay-1.
            Assert.All(Bodies(standIn, "/api/MakePaymentToPaymentRequest", 3), b => Assert.Equal("pay-1", b.GetProperty("Id").GetString()));

            game.Send("click RootMapScene/MenuGym/BossesContainer/TrainerItemPrefab(Clone)");
            game.WaitFor("RootMapScene/GymTrainerPanel/UIName [Text \"Capopalestra Marina\"]");
            // Each Result code maps to its own reason after the shared refusal text: 5 for a
            // worn-out team, 3 for a trainer who must recover, 2 for other trainers still to beat.
            foreach (var (result, message) in new[] { (5, "la tua squadra è esausta!"), (3, "deve riprendersi!"), (2, "devi sconfiggere gli altri allenatori prima!") })
            {
                standIn.Reply("api/EntityRPC/Gym", "{\"Result\":" + result + "}");
                game.Send("call GymTrainerPreviewPanel.TryEngage");
                game.WaitFor("RootMapScene/GymTrainerPanel/AlertController/UIText [Text \"Non puoi lottare con questo allenatore in questo momento, " + message);
            }

            // Leaving the gym menu does not stop the trainer panel from engaging in the next step.
            game.Send("call MenuGymController.TryExit");
            game.WaitUntilGone("RootMapScene/MenuGym\n");
            standIn.Reply("api/EntityRPC/Gym", gym);
            game.Send("call GymTrainerPreviewPanel.TryEngage");
            standIn.WaitForRequests("/mc/battle/b-g1");
            JsonElement[] bodies = Bodies(standIn, "/api/EntityRPC/Gym/g1");
            // A Request 3 body is among those posted; one is sent when the menu is left.
            Assert.Contains(bodies, b => b.GetProperty("Request").GetInt32() == 3);
            Assert.Equal("gt1", bodies.Last().GetProperty("Target").GetString());
            // The last gym body is the engage: Request 1 aimed at trainer gt1.
            Assert.Equal(1, bodies.Last().GetProperty("Request").GetInt32());
        }

        /// <summary>
        /// Cycles the hall of fame through its tiers, walks the league's rooms in turn with the
        /// last one closed, and shows why a challenge is refused.
        /// </summary>
        [Fact]
        public void ALeagueShowsItsHallOfFameByTierAndItsRoomsInTurn()
        {
            using var standIn = new StandIn();
            using var game = OnTheMap(standIn);
            Open(game, "l1", "LeaguePanel/UIName [Text \"Lega del Palatino\"]", "LeaguePreviewPanel");
            string screen = game.WaitFor("RootMapScene/MenuHallOfFame/Container/HallOfFameItemPrefab(Clone)/UIName [Text \"Leone\"]");
            Assert.Contains("RootMapScene/MenuHallOfFame/UILevel [Text \"Categoria Leggera\"]", screen);
            // ChangeLevel moves to the next tier. Two calls reach a tier with no entries, which
            // shows the empty-list item.
            game.Send("call MenuHallOfFameController.ChangeLevel");
            game.WaitFor("RootMapScene/MenuHallOfFame/Container/HallOfFameItemPrefab(Clone)/UIName [Text \"Carla\"]");
            game.Send("call MenuHallOfFameController.ChangeLevel");
            screen = game.WaitFor("RootMapScene/MenuHallOfFame/Container/NoItemsPrefab(Clone) [Text \"Nessun allenatore in classifica\"]");
            Assert.Contains("RootMapScene/MenuHallOfFame/UILevel [Text \"Categoria Finale\"]", screen);
            // Tier changes post nothing new: a single League request, with Request 2.
            Assert.Equal(2, Bodies(standIn, "/api/EntityRPC/League/l1").Single().GetProperty("Request").GetInt32());

            // Two rooms: the first enemy is already beaten and still waiting, and the champion is
            // not beaten, so only the first step forward is open.
            standIn.Reply("api/EntityRPC/League", """
                {"Result":4,"Name":"Lega del Palatino","Level":2,"Battlefield":"League","Enemies":[
                 {"Id":"lt1","Name":"Superquattro Bruno","ProfilePic":"Trainers/11.png","WinnedAgaints":true,"WaitFor":"00:05:00"},
                 {"Id":"ch-t9-sin-1","Name":"Campione Leone","ProfilePic":"Trainers/6.png","WinnedAgaints":false,"WaitFor":"00:00:00"}]}
                """);
            game.Send("call MenuHallOfFameController.Challenge");
            screen = game.WaitFor("RootMapScene/MenuLeague/UIRoom [Text \"Stanza 1/2\"]");
            Assert.Contains("RootMapScene/MenuLeague/Container/TrainerItemPrefab(Clone)/UIName [Text \"Superquattro Bruno\" #00FF00]", screen);
            // ButtonNext is active because the first room's enemy is beaten.
            Assert.Contains("RootMapScene/MenuLeague/ButtonNext [Button]\n", screen);
            JsonElement info = Bodies(standIn, "/api/EntityRPC/League/l1", 2)[1];
            Assert.Equal(2, info.GetProperty("Level").GetInt32());
            // The challenge posts Level 2 and Room 1 for the room being shown.
            Assert.Equal(1, info.GetProperty("Room").GetInt32());

            game.Send("call MenuLeagueController.GotoNextRoom");
            screen = game.WaitFor("RootMapScene/MenuLeague/UIRoom [Text \"Stanza 2/2\"]");
            Assert.Contains("RootMapScene/MenuLeague/UIRequestText [Text \"Sconfiggi il campione!\"]", screen);
            game.Send("call MenuLeagueController.GotoNextRoom");
            // The champion is not beaten, so moving past the last room is refused with an alert.
            game.WaitFor("RootMapScene/MenuLeague/AlertController/UIText [Text \"Non puoi andare avanti in questo momento.\"]");

            game.Send("call MenuLeagueController.TryExit");
            game.WaitUntilGone("RootMapScene/MenuLeague\n");
            // Leaving posts a third League body with Request 3.
            Assert.Equal(3, Bodies(standIn, "/api/EntityRPC/League/l1", 3)[2].GetProperty("Request").GetInt32());

            // Without the medals the reply names no room: the reason shows and the league closes.
            standIn.Reply("api/EntityRPC/League", "{\"Result\":2}");
            game.Send("call MenuHallOfFameController.Challenge");
            game.WaitFor("RootMapScene/MenuLeague/LoadingPanel/Text [Text \"Non possiedi ancora le medaglie necessarie");
            game.WaitUntilGone("RootMapScene/MenuLeague\n");
        }

        /// <summary>
        /// Walks a dungeon: picks up an item, is held back by a trainer who can still fight, draws
        /// an empty room, moves on, fetches a remote picture, and engages a trainer.
        /// </summary>
        [Fact]
        public void ADungeonIsWalkedRoomByRoom()
        {
            using var standIn = new StandIn();
            using var game = OnTheMap(standIn);
            Open(game, "d1", "DungeonPanel/UIName [Text \"Grotta di Nerone\"]", "DungeonPreviewPanel");
            string screen = game.WaitFor("RootMapScene/MenuDungeon/Container/DungeonItemPrefab(Clone)/UIName [Text \"Pozione\"]");
            Assert.Contains("RootMapScene/MenuDungeon/UILevel [Text \"Stanza 1/2\"]", screen);
            Assert.Contains("RootMapScene/MenuDungeon/Container/TrainerItemPrefab(Clone)/UIName [Text \"Montanaro Rino\" #00FF00]", screen);
            // Clicking an item takes it, so its row disappears from the room.
            game.Send("click RootMapScene/MenuDungeon/Container/DungeonItemPrefab(Clone)");
            game.WaitUntilGone("DungeonItemPrefab(Clone)");
            // Taking an item posts Request 2 aimed at item i1. With is needed because Request
            // values differ across the route's bodies.
            Assert.Equal("i1", With(standIn, "/api/EntityRPC/Dungeon/d1", "Request", 2).Single().GetProperty("Target").GetString());

            // A trainer still able to fight keeps the room closed.
            game.Send("call MenuDungeonController.GotoNextRoom");
            game.WaitFor("RootMapScene/MenuDungeon/AlertController/UIText [Text \"Devi ripulire questa stanza prima di poter procedere!\"]");
            game.Send("call MenuDungeonController.TryExit");
            game.WaitUntilGone("RootMapScene/MenuDungeon\n");
            // Leaving the dungeon posts Request 4.
            With(standIn, "/api/EntityRPC/Dungeon/d1", "Request", 4);

            // A room with no trainers is drawn all the same.
            standIn.Reply("api/EntityRPC/Dungeon", "{\"Result\":4,\"Name\":\"Grotta vuota\",\"Level\":1,\"TotalRooms\":2,\"Enemies\":[],\"Items\":[]}");
            game.Send("call DungeonPreviewPanel.Enter");
            game.WaitFor("RootMapScene/MenuDungeon/UITitle [Text \"Grotta vuota\"]");
            game.Send("call MenuDungeonController.TryExit");
            game.WaitUntilGone("RootMapScene/MenuDungeon\n");

            string dungeon = StandIn.Stored("api", "EntityRPC", "Dungeon.json");
            // Every 00:00:00 wait becomes 00:05:00, so no trainer counts as able to fight and the
            // step to the next room is let through.
            standIn.Reply("api/EntityRPC/Dungeon", dungeon.Replace("\"00:00:00\"", "\"00:05:00\""));
            game.Send("call DungeonPreviewPanel.Enter");
            game.WaitFor("RootMapScene/MenuDungeon/Container/DungeonItemPrefab(Clone)");
            // The picture is served by the StandIn itself, so its download can be seen in the log
            // and the route.
            string picture = standIn.Url + "/pics/9.png";
            standIn.Reply("pics/9.png", "png");
            // The next-room reply raises Level to 2, renames the trainer and points the picture at
            // the StandIn's address.
            standIn.Reply("api/EntityRPC/Dungeon", dungeon.Replace("\"Level\":1", "\"Level\":2").Replace("Montanaro Rino", "Guardiano Ezio").Replace("Trainers/9.png", picture));
            game.Send("call MenuDungeonController.GotoNextRoom");
            game.WaitFor("RootMapScene/MenuDungeon/UILevel [Text \"Stanza 2/2\"]");
            // The fourth Request 0 body is the move to the next room, and it carries Room 2.
            Assert.Equal(2, With(standIn, "/api/EntityRPC/Dungeon/d1", "Request", 0, 4)[3].GetProperty("Room").GetInt32());

            // The panel downloads a picture the list has not kept yet (its copy is cleared) and shows it again when opened anew.
            game.WaitForLog("SetImage " + picture);
            game.Screen();
            // Deleting the images folder under DataPath removes the copy already kept, so the
            // trainer panel has to download the picture again.
            Directory.Delete(Path.Combine(game.DataPath, "images"), true);
            // #1 is the second trainer row in the room.
            game.Send("click RootMapScene/MenuDungeon/Container/TrainerItemPrefab(Clone)#1");
            game.WaitFor("RootMapScene/DungeonTrainerPanel/UIImage\n");
            game.Send("click RootMapScene/DungeonTrainerPanel/Close");
            game.WaitUntilGone("RootMapScene/DungeonTrainerPanel\n");
            game.Send("click RootMapScene/MenuDungeon/Container/TrainerItemPrefab(Clone)#1");
            game.WaitFor("RootMapScene/DungeonTrainerPanel/UIImage\n");
            game.WaitFor("RootMapScene/DungeonTrainerPanel/UIName [Text \"Scienziato Pio\"]");
            game.Send("call DungeonTrainerPreviewPanel.TryEngage");
            standIn.WaitForRequests("/mc/battle/b-d1");
            // The engage posts Request 1 aimed at dt2, the second trainer.
            Assert.Equal("dt2", With(standIn, "/api/EntityRPC/Dungeon/d1", "Request", 1).Single().GetProperty("Target").GetString());
        }

        /// <summary>
        /// A multi-room dungeon draws doors beside each room, wraps the room's own requests in a
        /// RoomsPacket, cuts through a locked door, and leaves through the exit after a failed
        /// rewarded ad.
        /// </summary>
        [Fact]
        public void AMultiRoomDungeonOpensDoorsPassesRoomActionsAndLeavesAfterTheAd()
        {
            using var standIn = new StandIn();
            using var game = OnTheMap(standIn);
            // Doors are addressed with #1 and #2 suffixes for the second and third door.
            const string Doors = "RootMapScene/MenuMultiRoomDungeon/DoorContainer/DoorItemPrefab(Clone)";
            const string Question = "RootMapScene/MenuMultiRoomDungeon/QuestionController/";
            // A first room of another kind shows only its doors; the room's screen opens past the first door.
            string stored = StandIn.Stored("api", "EntityRPC", "MultiRoomDungeon.json");
            // With RoomsType set to something other than Dungeon, entering shows only the doors
            // and no room list.
            standIn.Reply("api/EntityRPC/MultiRoomDungeon", stored.Replace("\"RoomsType\": \"Dungeon\"", "\"RoomsType\": \"Sala\""));
            Open(game, "md1", "MultiRoomDungeonPanel/UIName [Text \"Catacombe\"]", "MultiRoomDungeonPreviewPanel");
            game.WaitFor(Doors + "#2/Text [Text \"Uscita\"]");
            // The stored reply is restored for the move, so the room past the first door is a
            // dungeon room.
            standIn.Reply("api/EntityRPC/MultiRoomDungeon", stored);
            game.Send("click " + Doors);
            game.WaitFor(Question + "ButtonsContainer/Entra [Button]");
            game.Send("click " + Question + "ButtonsContainer/Entra");
            string screen = game.WaitFor("RootMapScene/MenuDungeon/Container/DungeonItemPrefab(Clone)/UIName [Text \"Torcia\"]");
            Assert.Contains(Doors + "/Text [Text \"Porta di legno\"]", screen);
            Assert.Contains(Doors + "#1/Text [Text \"Cancello di ferro\"]", screen);
            Assert.Contains(Doors + "#2/Text [Text \"Uscita\"]", screen);
            Assert.Contains("RootMapScene/MenuDungeon/UITitle [Text \"Catacombe: sala delle ossa\"]", screen);
            // The next-room button is absent here, because rooms are left through the doors.
            Assert.DoesNotContain("RootMapScene/MenuDungeon/ButtonNext", screen);

            // The room's own requests go to the dungeon as actions.
            game.Send("click RootMapScene/MenuDungeon/Container/DungeonItemPrefab(Clone)");
            game.WaitUntilGone("DungeonItemPrefab(Clone)");
            // The second Request 2 body is the item pick-up, since the first one belongs to
            // opening the dungeon.
            JsonElement action = With(standIn, "/api/EntityRPC/MultiRoomDungeon/md1", "Request", 2, 2)[1];
            // The room's request travels as a JSON string inside RoomsPacket and is parsed again
            // here: Request 2 aimed at item i9.
            JsonElement room = JsonDocument.Parse(action.GetProperty("RoomsPacket").GetString()).RootElement;
            Assert.Equal(2, room.GetProperty("Request").GetInt32());
            Assert.Equal("i9", room.GetProperty("Target").GetString());

            game.Send("click " + Doors + "#1");
            game.WaitFor(Question + "UIText [Text \"Il cancello è chiuso da rovi.\"]");
            game.Send("click " + Question + "ButtonsContainer/Annulla");
            game.WaitUntilGone(Question);
            // Cancelling the question must not post another door move; only the earlier one stays.
            Assert.Single(Bodies(standIn, "/api/EntityRPC/MultiRoomDungeon/md1", 0).Where(b => b.GetProperty("Request").GetInt32() == 1));
            game.Send("click " + Doors + "#1");
            game.WaitFor(Question + "ButtonsContainer/Taglia [Button]");
            // The move brings back the locked door with no action, which moves on and redraws all the same.
            string rooms = stored.Replace("\"Action\": \"{", "\"Action\": null, \"Was\": \"{");
            standIn.Reply("api/EntityRPC/MultiRoomDungeon", rooms.Replace("Porta di legno", "Porta di pietra"));
            game.Send("click " + Question + "ButtonsContainer/Taglia");
            game.WaitFor("RootMapScene/MenuMultiRoomDungeon/AlertController/UIText [Text \"Fiammino usa taglio e libera il passaggio\"]");
            // The second Request 1 body is the cut through door2.
            Assert.Equal("door2", With(standIn, "/api/EntityRPC/MultiRoomDungeon/md1", "Request", 1, 2)[1].GetProperty("DoorId").GetString());
            game.WaitFor(Doors + "/Text [Text \"Porta di pietra\"]");
            // A second cut with a fresh reply must redraw the doors again.
            standIn.Reply("api/EntityRPC/MultiRoomDungeon", rooms.Replace("Porta di legno", "Porta di ferro"));
            game.Send("click " + Doors + "#1");
            game.WaitFor(Question + "ButtonsContainer/Taglia [Button]");
            game.Send("click " + Question + "ButtonsContainer/Taglia");
            game.WaitFor(Doors + "/Text [Text \"Porta di ferro\"]");

            game.Send("click " + Doors + "#2");
            game.WaitFor(Question + "ButtonsContainer/Entra [Button]");
            game.Send("click " + Question + "ButtonsContainer/Entra");
            // Entering the exit plays a rewarded ad, which fails in this run, and the dungeon menu
            // still closes.
            game.WaitForLog("[AD] rewardedVideo: Failed");
            game.WaitUntilGone("RootMapScene/MenuMultiRoomDungeon\n");
            Assert.DoesNotContain("RootMapScene/MenuDungeon\n", game.Screen());
            With(standIn, "/api/EntityRPC/MultiRoomDungeon/md1", "Request", 3);
            // No request may be sent to the fake/fake route.
            Assert.Empty(standIn.Requests("/api/EntityRPC/fake/fake"));
        }

        /// <summary>
        /// Ranks the tower's trainers, gives up a search nobody answers, offers a real opponent,
        /// stops the search, toggles subscription, and accepts a battle.
        /// </summary>
        [Fact]
        public void ABattleTowerRanksSearchesAMatchAndStartsIt()
        {
            using var standIn = new StandIn();
            using var game = OnTheMap(standIn);
            const string Tower = "RootMapScene/MenuBattleTower/";
            string tower = StandIn.Stored("api", "EntityRPC", "BattleTower.json");
            Open(game, "bt1", "BattleTowerPanel/UIName [Text \"Torre Lotta\"]", "BattleTowerPreviewPanel");
            // Rows are named by trainer id; t1 is the player, shown second.
            string screen = game.WaitFor(Tower + "Container/t1/UIPole [Text \"#2\"]");
            Assert.Contains(Tower + "Container/t3/UIName [Text \"Leone\"]", screen);
            Assert.Contains("<color=red>Non sottoscritto</color>", screen);

            // Ten trainers with more points push Leone out of the top ten; the player keeps the real rank.
            string ten = string.Concat(Enumerable.Range(0, 10).Select(i => "{\"TrainerId\":\"x" + i + "\",\"Name\":\"Nuovo\",\"Level\":9,\"Points\":" + (1000 + i) + ",\"ProfilePic\":\"\",\"Squad\":[]},"));
            standIn.Reply("api/EntityRPC/BattleTower", tower.Replace("\"Trainers\":[", "\"Trainers\":[" + ten));
            game.Send("call MenuBattleTowerController.ToggleSubscription");
            // The player's rank becomes #12 while the shown list keeps ten other trainers, so t3
            // drops out.
            screen = game.WaitFor(Tower + "Container/t1/UIPole [Text \"#12\"]");
            Assert.DoesNotContain(Tower + "Container/t3", screen);

            // Nobody answers: after four polls 5 seconds apart (20 s of game time, 5 s here) the search stops by itself.
            standIn.Reply("api/EntityRPC/BattleTower", tower.Replace("\"IsMatchmaking\":0", "\"IsMatchmaking\":1"));
            var clock = Stopwatch.StartNew();
            game.Send("call MenuBattleTowerController.StartSearching");
            // The wait is raised to 40 seconds to cover the polls.
            game.WaitFor(Tower + "SearchingOpponentUIText [Text \"Non ci sono avversarsi disponibili in questo momento!\"]", 40);
            Assert.True(clock.Elapsed.TotalSeconds > 4.5, "the search gave up after " + clock.Elapsed.TotalSeconds + " s");
            // Restored so that the stop which follows sees a tower that is not matchmaking.
            standIn.Reply("api/EntityRPC/BattleTower", tower);
            const string Route = "/api/EntityRPC/BattleTower/bt1";
            // Waits for five Action 2 bodies.
            With(standIn, Route, "Action", 2, 5);
            game.WaitUntilGone(Tower + "SearchingOpponentUI\n");
            // Stop requests are counted so the next stop can be told apart from these.
            int stops = With(standIn, Route, "Action", 3).Length;

            // A matchmaking id together with IsRealPlayer true is the case that shows an available
            // player and the opponent button.
            standIn.Reply("api/EntityRPC/BattleTower", tower.Replace("\"IsMatchmaking\":0", "\"IsMatchmaking\":1")
                .Replace("\"MatchmakingId\":\"\"", "\"MatchmakingId\":\"mm-1\"").Replace("\"IsRealPlayer\":false", "\"IsRealPlayer\":true"));
            game.Send("call MenuBattleTowerController.StartSearching");
            game.WaitFor(Tower + "SearchingOpponentUIText [Text \"Giocatore disponibile!\"]");
            Assert.Contains(Tower + "OnNewOpponentButton [Button]", game.Screen());
            standIn.Reply("api/EntityRPC/BattleTower", tower.Replace("\"IsSubscriber\":0", "\"IsSubscriber\":1"));
            game.Send("call MenuBattleTowerController.StopMatchmaking");
            game.WaitUntilGone(Tower + "SearchingOpponentUI\n");
            // Stopping posts exactly one more Action 3 than before.
            With(standIn, Route, "Action", 3, stops + 1);
            game.Send("call MenuBattleTowerController.ToggleSubscription");
            // The status text switches to the subscribed form once the reply says IsSubscriber 1.
            game.WaitFor("<color=green>Sottoscritto</color>");
            With(standIn, Route, "Action", 6);

            game.Send("call MenuBattleTowerController.TryExit");
            game.WaitUntilGone("RootMapScene/MenuBattleTower\n");
            // Leaving the tower posts Action 0.
            With(standIn, Route, "Action", 0);
            game.Send("call BattleTowerPreviewPanel.Enter");
            game.WaitFor(Tower + "Container/t1/UIPole [Text \"#2\"]");
            // A MatchmakingBattleRefId gives the battle reference, so accepting requests
            // /mc/battle/b-bt1.
            standIn.Reply("api/EntityRPC/BattleTower", tower.Replace("\"MatchmakingBattleRefId\":\"\"", "\"MatchmakingBattleRefId\":\"b-bt1\""));
            game.Send("call MenuBattleTowerController.AcceptBattle");
            standIn.WaitForRequests("/mc/battle/b-bt1");
            // Accepting posts Action 4.
            With(standIn, Route, "Action", 4);
        }

        /// <summary>
        /// A raid tower lobby polls the server, refreshes at once on a push, answers a team
        /// request, and keeps the asked code after the request is withdrawn.
        /// </summary>
        [Fact]
        public void ARaidTowerLobbyPollsAnswersTheTeamRequestAndRefreshesOnAPush()
        {
            using var standIn = new StandIn();
            using var game = OnTheMap(standIn);
            const string Raid = "RootMapScene/MenuRaidTower/";
            string raid = StandIn.Stored("api", "EntityRPC", "RaidTower.json");
            // The preview shows players over capacity, 2/10.
            Open(game, "rt1", "RaidTowerPanel/UIMaxPlayers [Text \"2/10\"]", "RaidTowerPreviewPanel");
            string screen = game.WaitFor(Raid + "TrainersContainer/Rowt2/UIName [Text \"Bruno\"]");
            // Team rows are named Row plus the trainer id, and each has an invite button.
            Assert.Contains(Raid + "TeamContainer/Rowt2/UIMainButton/Text [Text \"Invita\"]", screen);
            Assert.Contains(Raid + "UIEnemyName [Text \"Golemone\"]", screen);
            const string Route = "/api/EntityRPC/RaidTower/rt1";
            game.Send("call MenuRaidTowerController.ToggleSubscription");
            // Subscribing posts Action 2 with empty Data.
            Assert.Equal("", With(standIn, Route, "Action", 2).Single().GetProperty("Data").GetString());

            // Right after a poll, a push for this tower brings the team request long before the next poll.
            int polls = With(standIn, Route, "Action", 1).Length;
            // Waiting for one more poll than counted starts the timing just after a poll, so the
            // next poll is as far off as it can be.
            With(standIn, Route, "Action", 1, polls + 1);
            var clock = Stopwatch.StartNew();
            // PendingRequest carries code 4242, which the answer must send back.
            standIn.Reply("api/EntityRPC/RaidTower", raid.Replace("\"PendingRequest\":null", "\"PendingRequest\":{\"Code\":4242,\"FromId\":\"t2\",\"FromName\":\"Bruno\"}"));
            // A RoomUpdate push naming rt1 is what makes the lobby refresh before its next poll.
            standIn.Push(JsonSerializer.Serialize(new { Number = 0, Command = "RoomUpdate", Params = new Dictionary<string, string> { ["id"] = "rt1" } }));
            game.WaitFor(Raid + "QuestionController/UIText [Text \"Bruno vuole aggiungerti al suo team. Accetti?\"]");
            // An answer within 2 seconds can only have come from the push, not from the next poll.
            Assert.True(clock.Elapsed.TotalSeconds < 2, "the push did not refresh the lobby");

            game.Send("click " + Raid + "QuestionController/ButtonsContainer/No");
            // Refusing posts Action 3 with Data "refuse".
            Assert.Equal("refuse", With(standIn, Route, "Action", 3).Single().GetProperty("Data").GetString());
            // The reply still carries the request, so the question comes back.
            game.WaitFor(Raid + "QuestionController/ButtonsContainer/Sì [Button]");
            // A poll that finds the request withdrawn leaves the open question with the code it asked about.
            standIn.Reply("api/EntityRPC/RaidTower", raid.Replace("Torre Raid", "Torre Raid piena"));
            standIn.Push(JsonSerializer.Serialize(new { Number = 0, Command = "RoomUpdate", Params = new Dictionary<string, string> { ["id"] = "rt1" } }));
            game.WaitFor(Raid + "UIName [Text \"Torre Raid piena\"]");
            game.Send("click " + Raid + "QuestionController/ButtonsContainer/Sì");
            // Accepting the question still open sends its code, 4242, even though the latest reply
            // had no request.
            Assert.Equal("4242", With(standIn, Route, "Action", 3, 2)[1].GetProperty("Data").GetString());

            game.Send("call MenuRaidTowerController.TryExit");
            game.WaitUntilGone("RootMapScene/MenuRaidTower\n");
            // Leaving the lobby posts Action 0.
            With(standIn, Route, "Action", 0);
        }
    }
}
