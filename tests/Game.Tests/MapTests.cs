/*
 * Tests the map scene reached by signing in. It covers markers for the world's entities, real-time
 * pushes that add, remove or change markers, zone coverage, chat, battles, invites, place panels,
 * game events, preload and the position picker. Command builds each push, and Stub builds an
 * entity for a ZoneUpdate; BattleTests reuses both. OnTheMap signs in with optional settings and
 * waits for marker w1, so each test starts with the world already drawn.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Xunit;

namespace Game.Tests
{
    public class MapTests
    {
        /// <summary>
        /// Path prefix of the marker objects. Each marker is named by its entity id, so pushes for
        /// id x1 show up as Markers + "x1".
        /// </summary>
        private const string Markers = "RootMapScene/GameViewUpdater/Markers/";

        // A real-time command as the server pushes it; every value travels as a string.
        internal static string Command(string name, Dictionary<string, string> parameters)
        {
            // Number is fixed at 0, and the params dictionary serialises as a JSON object of
            // string values.
            return JsonSerializer.Serialize(new { Number = 0, Command = name, Params = parameters });
        }

        /// <summary>
        /// Serialises one entity for a ZoneUpdate push. The result is put into the params as a
        /// string, so the stub travels as JSON inside JSON.
        /// </summary>
        internal static string Stub(string id, string name, string type)
        {
            return JsonSerializer.Serialize(new
            {
                Stub = new { Id = id, Name = name, Latitudine = 41.903, Longitude = 12.497, OverworldSprite = "Buildings/x.png", BaseType = type },
                OnlineTill = "2099-01-01T00:00:00Z"
            });
        }

        private static GameRun OnTheMap(StandIn standIn, params (string Name, string Value)[] settings)
        {
            // The settings are passed to GameRun as name/value pairs, such as TZ in the night
            // test.
            var game = new GameRun(standIn, "Login", null, settings);
            game.SignIn();
            // w1 is part of the world from the sign-in, so its marker shows the map is drawn.
            game.WaitFor("\n" + Markers + "w1\n");
            return game;
        }

        [Fact]
        public void TheWorldShowsAMarkerPerEntityAndFollowsTheRealTimeUpdates()
        {
            using var standIn = new StandIn();
            // The poll's level is above the sign-in's 5.
            string view = StandIn.Stored("api", "GetGameStateView.json");
            standIn.Reply("api/GetGameStateView", view.Replace("\"Level\":5", "\"Level\":11"));
            using var game = OnTheMap(standIn);
            // Lv 11 shows that the polled view replaced the sign-in's level.
            string screen = game.WaitFor("RootMapScene/UserPlate/LevelText [Text \"Lv 11\"]");
            Assert.Contains("RootMapScene/TerritoryPreview/UIMapName [Text \"Colle Oppio\"]", screen);
            Assert.Contains("\n" + Markers + "g1\n", screen);
            // By day g1 has only its EnableOnDay child.
            Assert.Contains(Markers + "g1/EnableOnDay\n", screen);
            Assert.DoesNotContain("EnableOnNight", screen);
            Assert.Contains("\n" + Markers + "h1\n", screen);
            Assert.Contains("\n" + Markers + "p1\n", screen);
            Assert.DoesNotContain("MapWaiter", screen);
            // The first poll's body sends the position, whose Lat reads 41.9028 as text.
            Assert.Equal("41.9028", JsonDocument.Parse(standIn.Requests("/api/GetGameStateView")[0].GetProperty("Body").GetString())
                .RootElement.GetProperty("Position").GetProperty("Lat").ToString());

            // Pushes are sent only once this line reads empty, as in the other real-time tests.
            game.WaitFor("RootMapScene/TopBar/UIRTELine [Text \"\"]");
            // upd with a stub adds a marker named by the id; leave removes it again.
            standIn.Push(Command("ZoneUpdate", new Dictionary<string, string> { ["state"] = "upd", ["id"] = "x1", ["stub"] = Stub("x1", "Mercato", "Market") }));
            game.WaitFor("\n" + Markers + "x1\n");
            standIn.Push(Command("ZoneUpdate", new Dictionary<string, string> { ["state"] = "leave", ["id"] = "x1" }));
            game.WaitUntilGone(Markers + "x1");

            // ZoneUpdateAll carries a list of updates as its data string. They apply in order, so
            // z1 is added and then removed, and only y1 remains.
            string list = JsonSerializer.Serialize(new[]
            {
                new Dictionary<string, string> { ["state"] = "upd", ["id"] = "y1", ["stub"] = Stub("y1", "Torre", "BattleTower") },
                new Dictionary<string, string> { ["state"] = "upd", ["id"] = "z1", ["stub"] = Stub("z1", "Mercato", "Market") },
                new Dictionary<string, string> { ["state"] = "leave", ["id"] = "z1" }
            });
            standIn.Push(Command("ZoneUpdateAll", new Dictionary<string, string> { ["data"] = list }));
            screen = game.WaitFor("\n" + Markers + "y1\n");
            Assert.DoesNotContain(Markers + "z1", screen);

            // The zone's pushes alone: the polls fail from here on.
            standIn.Reply("api/GetGameStateView", "", 500);
            // coverage false shows NotCovered. The next push with coverage true and a territory
            // hides it and renames the preview.
            standIn.Push(Command("ZoneInformation", new Dictionary<string, string> { ["coverage"] = "false" }));
            game.WaitFor("RootMapScene/GameViewUpdater/NotCovered [Text \"Nessuna copertura in questa zona\"]");
            standIn.Push(Command("ZoneInformation", new Dictionary<string, string>
            {
                ["coverage"] = "true", ["territory"] = "{\"Name\":\"Trastevere\"}", ["magic"] = "8", ["battle"] = "", ["tid"] = "tile-2"
            }));
            game.WaitFor("RootMapScene/TerritoryPreview/UIMapName [Text \"Trastevere\"]");
            game.WaitUntilGone("NotCovered");
        }

        [Fact]
        public void ATouchOnAMarkerOpensItsPlaceAndItClosesWhenTheMarkerLeaves()
        {
            using var standIn = new StandIn();
            using (var game = OnTheMap(standIn))
            {
                // The hospital's panel opens with no details request, while p1 asks
                // GetEntityDetails with its id.
                game.Send("click " + Markers + "h1");
                string screen = game.WaitFor("RootMapScene/MenuEntityPreview/HospitalPanel/UIName [Text \"Ospedale del Colle\"]");
                Assert.Contains("HospitalPanel/UIDescriptions [Text \"Qui la tua squadra torna in forma\"]", screen);
                Assert.Empty(standIn.Requests("/api/GetEntityDetails"));

                game.Send("click RootMapScene/MenuEntityPreview/Close");
                game.Send("click " + Markers + "p1");
                game.WaitFor("PokestopPanel/UIName [Text \"Fontana dei Quattro Venti\"]");
                Assert.Contains("\"EntityId\":\"p1\"", standIn.Requests("/api/GetEntityDetails")[0].GetProperty("Body").GetString());

                // A details reply with an empty Name gives the not-found message instead of a
                // panel.
                standIn.Reply("api/GetEntityDetails", "{\"Name\":\"\"}");
                game.Send("click RootMapScene/MenuEntityPreview/Close");
                game.Send("click " + Markers + "p1");
                game.WaitForLog("Spiacente, non riesco a trovare quello che cerchi!");

                game.Send("click RootMapScene/MenuEntityPreview/Close");
                game.Send("click " + Markers + "w1");
                game.WaitFor("RootMapScene/MenuEntityPreview/MonsterPanel\n");
                // A leave push for the entity whose preview is open closes that preview.
                standIn.Push(Command("ZoneUpdate", new Dictionary<string, string> { ["state"] = "leave", ["id"] = "w1" }));
                game.WaitUntilGone("MenuEntityPreview");
            }

            // At night a place more than 20 units from the player shows its night look and refuses a touch;
            // the hospital stands within that range.
            using (var night = OnTheMap(standIn, ("TZ", GameRun.ZoneAt(2))))
            {
                // With TZ from GameRun.ZoneAt(2), g1 shows its night child and h1 keeps its day
                // one.
                string screen = night.WaitFor(Markers + "g1/EnableOnNight\n");
                Assert.DoesNotContain(Markers + "g1/EnableOnDay", screen);
                Assert.Contains(Markers + "h1/EnableOnDay\n", screen);
                // Touching g1 opens no preview, while h1 opens its hospital panel.
                night.Send("click " + Markers + "g1");
                Assert.DoesNotContain("MenuEntityPreview", night.Screen());
                night.Send("click " + Markers + "h1");
                night.WaitFor("RootMapScene/MenuEntityPreview/HospitalPanel\n");
            }
        }

        [Fact]
        public void TheMapSignsInOnTheRealTimeChannelAndActsOnItsPushes()
        {
            using var standIn = new StandIn();
            using var game = OnTheMap(standIn);
            game.WaitFor("RootMapScene/TopBar/UIRTELine [Text \"\"]");
            // The real-time Auth request carries the token from the sign-in.
            Assert.Contains("token-alex-2", standIn.Requests("Auth")[0].GetProperty("Body").GetString());

            standIn.Push(Command("Chat", new Dictionary<string, string>
            {
                ["Id"] = "c1", ["Name"] = "Bruno", ["Number"] = "1", ["ProfilePic"] = "", ["When"] = DateTime.UtcNow.ToBinary().ToString(),
                ["SenderId"] = "t2", ["SessionId"] = "room-1", ["Text"] = "Ci vediamo in palestra?"
            }));
            // A Chat push on the map shows as a flash badge with the sender's name and the text.
            string screen = game.WaitFor("FlashChatPrefab(Clone)/UIText [Text \"Ci vediamo in palestra?\"]");
            Assert.Contains("RootMapScene/FlashBadges/FlashChatPrefab(Clone)/UIName [Text \"Bruno\"]", screen);

            // The join push only logs, and the map stays. The Battle scene comes with the next
            // ZoneInformation push, and the map leaves the dump.
            standIn.Push(Command("BattleEvent", new Dictionary<string, string> { ["tag"] = "join", ["bid"] = "b1" }));
            game.WaitForLog("BattleEventCommand join for battle b1");
            Assert.Contains("\nRootMapScene\n", game.Screen());
            standIn.Push(Command("ZoneInformation", new Dictionary<string, string>
            {
                ["coverage"] = "true", ["territory"] = "{\"Name\":\"Colle Oppio\"}", ["magic"] = "8", ["battle"] = ""
            }));
            Assert.DoesNotContain("\nRootMapScene\n", game.WaitFor("\nBattle\n"));
            game.Quit();
            // The battle id is saved to the prefs, which are read after Quit.
            Assert.Contains("\"BattleId\":\"b1\"", File.ReadAllText(Path.Combine(game.DataPath, "playerprefs.json")));
        }

        [Fact]
        public void AnUnansweredOrFailedRealTimeSignInIsTriedAgain()
        {
            // The first stand-in leaves the sign-in unanswered, then goes away; the second answers.
            using var first = new StandIn();
            // An empty Auth reply leaves the sign-in unanswered, and the game asks again: two
            // requests.
            first.Reply("Auth", "");
            using var game = OnTheMap(first);
            first.WaitForRequests("Auth", 2);
            // Disposing the first StandIn makes the next try log Connection refused. The second
            // StandIn, started afterwards, still receives an Auth request.
            first.Dispose();
            game.WaitForLog("Connection refused");
            using var second = new StandIn();
            second.WaitForRequests("Auth");
        }

        [Fact]
        public void ARunningGameEventOpensItsPlace()
        {
            using var standIn = new StandIn();
            DateTime now = DateTime.UtcNow;
            // e2 is running, from a minute ago to two hours ahead, while e1 starts in two days.
            // Both point at gym g1.
            standIn.Reply("api/GetGameEvents", JsonSerializer.Serialize(new[]
            {
                new { Id = "e2", Name = "Torneo del Foro", Description = "Oggi", StartTime = now.AddMinutes(-1), FinishTime = now.AddHours(2),
                      Action = new { Action = 0, EntityType = "Gym", Id = "g1" } },
                new { Id = "e1", Name = "Raduno al Colosseo", Description = "Presto", StartTime = now.AddDays(2), FinishTime = now.AddDays(2).AddHours(2),
                      Action = new { Action = 0, EntityType = "Gym", Id = "g1" } }
            }));
            using var game = OnTheMap(standIn);
            game.Send("click RootMapScene/ButtonEvents");
            // The list keeps the reply's order: e2 first and e1 as #1.
            string screen = game.WaitFor("RootMapScene/MenuGameEvents/Container/EventItemPrefab(Clone)#1/UIName [Text \"Raduno al Colosseo\"]");
            Assert.Contains("RootMapScene/MenuGameEvents/Container/EventItemPrefab(Clone)/UIName [Text \"Torneo del Foro\"]", screen);

            // The future event opens nothing, while the running one opens g1's gym panel with a
            // details request.
            game.Send("click RootMapScene/MenuGameEvents/Container/EventItemPrefab(Clone)#1");
            game.Send("wait 1");
            Assert.DoesNotContain("MenuEntityPreview", game.Screen());
            game.Send("click RootMapScene/MenuGameEvents/Container/EventItemPrefab(Clone)");
            game.WaitFor("RootMapScene/MenuEntityPreview/GymPanel\n");
            Assert.Contains("\"EntityId\":\"g1\"", standIn.Requests("/api/GetEntityDetails")[0].GetProperty("Body").GetString());
        }

        [Fact]
        public void PendingInvitesAreListedAndOpenTheirScreen()
        {
            using var standIn = new StandIn();
            using var game = OnTheMap(standIn);
            game.Send("click RootMapScene/ButtonInvites");
            // The default reply lists one invite; there is no second item.
            string screen = game.WaitFor("RootMapScene/MenuPendingInvites/Container/InviteItemPrefab(Clone) [Button] [Text \"Sfida a una lotta\"]");
            Assert.DoesNotContain("InviteItemPrefab(Clone)#1", screen);

            // An InviteUpdate push makes the game fetch the list again, so there are two requests
            // in all.
            standIn.Push(Command("InviteUpdate", new Dictionary<string, string> { ["state"] = "upd", ["id"] = "inv1" }));
            Assert.Equal(2, standIn.WaitForRequests("/api/GetPendingInvites", 2).Length);

            game.Send("click RootMapScene/MenuPendingInvites/Container/InviteItemPrefab(Clone)");
            game.WaitFor("RootMapScene/BattleInvite/UIName [Text \"Bruno\"]");
            // Opening the invite asks GetInvitesFromRefId with its id inv1.
            Assert.Contains("\"RefId\":\"inv1\"", standIn.Requests("/api/GetInvitesFromRefId")[0].GetProperty("Body").GetString());
        }

        [Fact]
        public void PreloadShowsItsStateThenLoadsTheMap()
        {
            using var standIn = new StandIn();
            using var game = new GameRun(standIn, "Preload");
            // Each screen command adds a dump to Output, and the assertions search all of them for
            // both state texts.
            game.Send("screen");
            game.Send("screen");
            game.Send("screen");
            game.WaitForLog("\nRootMapScene\n");
            Assert.Contains("Preload/StateText [Text \"Attendere, ci vorrà solo un secondo!\"]", game.Output);
            Assert.Contains("Preload/StateText [Text \"Fatto!\"]", game.Output);
        }

        [Fact]
        public void WithoutLocationServiceTheMapStandsAtTheTrainerAndThePickerMovesIt()
        {
            using var standIn = new StandIn();
            using var game = OnTheMap(standIn);
            // Without a location service the map centres on the logged position, and the GPS state
            // image is tinted #FF0000.
            game.WaitForLog("Mappa centrata su 41.9028, 12.4964");
            Assert.Contains("RootMapScene/TopBar/UIGPSState [Image #FF0000]", game.Screen());

            game.Send("click RootMapScene/PositionPickerToggle");
            game.WaitFor("RootMapScene/PositionPickerToggle [Toggle on]");
            // The toggle turns on without any exception on the error output.
            Assert.DoesNotContain("Exception", game.Errors);
        }
    }
}
