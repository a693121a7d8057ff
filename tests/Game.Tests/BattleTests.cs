/*
 * End-to-end tests of the battle screen. Each test starts a StandIn, queues the replies the battle
 * routes under mc/battle should give, launches the game through GameRun and drives it with text
 * commands such as click, call, type and tap. It then checks the screen dumps that WaitFor returns
 * and the requests StandIn recorded. A route's reply is always queued before the action that makes
 * the game call it, because the game reads it as soon as that action lands. Data loads and edits a
 * stored reply, Posted waits for and decodes the form posts, and AssertChoice checks one decoded
 * choice.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using Xunit;

namespace Game.Tests
{
    public class BattleTests
    {
        /// <summary>
        /// Dump line shown while the game waits for the player's action. Tests wait on it as the
        /// sync point before sending any choice, and again to know a refused choice is being asked
        /// once more.
        /// </summary>
        private const string Asked = "Battle/Canvas/ActionText [Text \"Cosa farà Goccino?\"]";
        /// <summary>
        /// A turn result with Processed true and nothing to play, asked or switched. Tests queue it
        /// where a turn or phase must simply finish.
        /// </summary>
        private const string NoResults = "{\"Processed\":true,\"Results\":[],\"Questions\":[],\"NeedChanges\":[]}";

        // A starting reply of the stand-in (data/mc/battle/...), changed as a test needs.
        private static string Data(string file, Action<JsonNode> change = null)
        {
            // Parses into a mutable JsonNode so the optional change can rewrite fields in place
            // before the node is serialised back to text for Reply.
            JsonNode node = JsonNode.Parse(StandIn.Stored("mc", "battle", file));
            // A null change leaves the node as parsed, so Data(file) alone returns the stored
            // reply unchanged in content.
            change?.Invoke(node);
            return node.ToJsonString();
        }

        // The choices (the form field "data") the game posted to a route, once there are that many.
        private static JsonElement[] Posted(StandIn standIn, string route, int count)
        {
            // Polls every 100 ms for up to 20 seconds. The assertion fails the test as soon as the
            // time runs out, so a missing post reports its route and count here rather than as an
            // index error later.
            var clock = Stopwatch.StartNew();
            JsonElement[] posted;
            // Re-reads all requests of the route on each pass and keeps only POSTs, so GET polls
            // of the same route never count. The loop stops once at least count posts exist, so
            // the array can hold more than count.
            while ((posted = standIn.Requests(route).Where(r => r.GetProperty("Method").GetString() == "POST").ToArray()).Length < count)
            {
                Assert.True(clock.Elapsed.TotalSeconds < 20, "fewer than " + count + " posts to " + route);
                Thread.Sleep(100);
            }
            // Each body must start with the form prefix data=. That prefix is cut off by its
            // length, and the rest is URL-decoded and parsed as JSON. The results keep the order
            // Requests returns them in, which is why callers index [1] for a second post.
            return posted.Select(r => JsonDocument.Parse(WebUtility.UrlDecode(r.GetProperty("Body").GetString().Substring("data=".Length))).RootElement).ToArray();
        }

        /// <summary>
        /// Waits until the target list offers the enemy's button before clicking, because a click
        /// sent earlier would find no button to press.
        /// </summary>
        private static void ChooseTarget(GameRun game)
        {
            game.WaitFor("ContainerTarget/TargetButton(Clone)/Text [Text \"Pennuto\"]");
            game.Send("click Battle/Canvas/MenuTargetSelector/ContainerTarget/TargetButton(Clone)");
        }

        /// <summary>
        /// Compares Type, Value and the ordered Targets of one posted choice. Assert.Equal compares
        /// the two sequences element by element. With no targets passed, params yields an empty
        /// array, so the posted Targets must then be empty too, as for the timeout choice.
        /// </summary>
        private static void AssertChoice(JsonElement choice, int type, int value, params string[] targets)
        {
            Assert.Equal(type, choice.GetProperty("Type").GetInt32());
            Assert.Equal(value, choice.GetProperty("Value").GetInt32());
            Assert.Equal(targets, choice.GetProperty("Targets").EnumerateArray().Select(t => t.GetString()));
        }

        [Fact]
        public void LaunchedByAnotherAppOffAPhoneTheBattleRunsWithTheDesktopValues()
        {
            using var standIn = new StandIn();
            using var game = new GameRun(standIn, "Playground");
            // No Reply is set here, so the run uses the default replies and still reaches the
            // action prompt.
            string screen = game.WaitFor(Asked);
            // The doubled backslash makes the expected text hold a backslash followed by n, the
            // way the dump writes a newline inside a text.
            Assert.Contains("SetupFromOtherApp/Info [Text \"Server: " + standIn.Url + "\\nMyEmail t1\\nTokenId YOUR_AUTH_TOKEN\\nBattleId b1\"]", screen);
            game.WaitForLog("No identity");
            // The first request to the battle route carries t1, the value shown after MyEmail, as
            // its AuthToken.
            Assert.Equal("t1", standIn.Requests("/mc/battle/b1").First().GetProperty("AuthToken").GetString());
            // Assert.Single: the turn-0 results are fetched exactly once by the time the prompt
            // and the log line have appeared.
            Assert.Single(standIn.Requests("/mc/battle/b1/turn/0/0"));
        }

        [Fact]
        public void TheTurnShowsTheFightersAndPostsEachChoiceInTheCodesForm()
        {
            using var standIn = new StandIn();
            // The player is in TeamB: its fighter still goes on the player's side. After the first
            // turn's results, its Azione hits all enemies.
            standIn.Reply("mc/battle/b1", Data("b1.GET.json", s =>
            {
                // A JsonNode can belong to only one parent, so assigning TeamB's node to TeamA
                // directly would throw. Both sides are cloned before the swap.
                JsonNode teamA = s["TeamA"].DeepClone();
                s["TeamA"] = s["TeamB"].DeepClone();
                s["TeamB"] = teamA;
            }), 200, "GET");
            standIn.Reply("mc/battle/b1/turn/0/0", Data("b1/turn/0/0.GET.json", r =>
            {
                // Flattens the Entities of every result and edits each Goccino entry, since the
                // fighter can appear in several results. TargetType 2 on the first move is what
                // makes the group button appear in the target menu later.
                foreach (JsonNode entity in r["Results"].AsArray().SelectMany(result => result["Entities"].AsArray()).Where(e => e["DisplayName"].GetValue<string>() == "Goccino"))
                {
                    entity["Moves"][0]["TargetType"] = 2;
                }
            }), 200, "GET");
            using var game = new GameRun(standIn, "Playground");
            string screen = game.WaitFor(Asked);
            // Goccino is listed under Players even though the swap moved it to TeamB.
            Assert.Contains("Battle/Players/Goccino/Canvas/Level [Text \"Lv. 12\"]", screen);
            Assert.Contains("Battle/Players/Goccino/Canvas/HpBar/UILabel [Text \"30/30\"]", screen);
            Assert.Contains("Battle/Enemies/Pennuto/Canvas/HpBar/UILabel [Text \"20/20\"]", screen);
            Assert.Contains("Battle/Enemies/Pennuto/Canvas/StatusPanel/Text [Text \"PAR\"]", screen);

            // A fainted member is refused at once; the Sfera goes to the chosen enemy, and the
            // server's refusal is shown and the choice asked again.
            game.Send("call BattleLogic.SetBattleChoiceAsChange 1");
            // Queued before the item is picked, so this text is the server's answer to the Sfera
            // post and is what the ActionText then shows.
            standIn.Reply("mc/battle/b1/turn", "Non puoi catturarlo adesso!", 200, "POST");
            game.Send("click Battle/Canvas/MenuAzioni/ButtonBorsa");
            // The item's text joins the name with its count and description across an escaped
            // newline. ItemButton(Clone)#1 is how the dump names this clone among others with the
            // same name.
            game.WaitFor("Content/ItemButton(Clone)#1/Text [Text \"Sfera x5\\nCattura un mostro selvatico.\"]");
            game.Send("click Battle/Canvas/MenuInventario/Scroll View/Viewport/Content/ItemButton(Clone)#1");
            ChooseTarget(game);
            game.WaitFor("ActionText [Text \"Non puoi catturarlo adesso!\"]");
            // The refusal message waits for a tap before the action prompt comes back.
            game.Send("tap");
            game.WaitFor(Asked);
            // The item choice is posted to turn/1/0 with type 2, value 2 and the chosen enemy's id
            // as its only target.
            AssertChoice(Posted(standIn, "/mc/battle/b1/turn/1/0", 1).Single(), 2, 2, "wild-w1");

            // The move Azione at all enemies; the next turn's deadline has passed, so the code sends
            // its timeout choice.
            standIn.Reply("mc/battle/b1/turn", "OK", 200, "POST");
            standIn.Reply("mc/battle/b1/turn/1/0", NoResults, 200, "GET");
            standIn.Reply("mc/battle/b1", Data("b1.GET.json", s =>
            {
                s["Turn"] = 2;
                s["TurnEndsAt"] = "2000-01-01T00:00:00Z";
            }), 200, "GET");
            // Lotta opens the move menu and MoveButton1 picks the move. The group button only
            // appears because of the TargetType edit made above.
            game.Send("click Battle/Canvas/MenuAzioni/ButtonLotta");
            game.Send("click Battle/Canvas/MenuMosse/MoveButton1");
            game.WaitFor("ContainerTarget/GroupButton(Clone)/Text [Text \"Tutti i nemici\"]");
            game.Send("click Battle/Canvas/MenuTargetSelector/ContainerTarget/GroupButton(Clone)");
            // [1] is the second post to turn/1/0, after the Sfera post. Type 1 with value 1 is the
            // move, and the group target is sent as the list of enemy ids, here just wild-w1.
            AssertChoice(Posted(standIn, "/mc/battle/b1/turn/1/0", 2)[1], 1, 1, "wild-w1");
            // The timeout choice is type 4 with value 0 and no targets. It is posted to turn/2/0
            // without any input from the test.
            AssertChoice(Posted(standIn, "/mc/battle/b1/turn/2/0", 1).Single(), 4, 0);
        }

        [Fact]
        public void TurnResultsPlayTheirAnimationsAskTheQuestionAndTheForcedSwitch()
        {
            using var standIn = new StandIn();
            // Adds to the turn-1 results a question addressed to t1, whose Response stays empty
            // until the player answers.
            standIn.Reply("mc/battle/b1/turn/1/0", Data("b1/turn/1/0.GET.json", r => r["Questions"] =
                JsonNode.Parse("[{\"Index\":0,\"For\":\"t1\",\"Message\":\"Goccino vuole imparare Morso, accetti?\",\"Response\":\"\"}]")), 200, "GET");
            // Phase 1 of turn 1 is not processed and lists t1 in NeedChanges, which brings up the
            // forced switch. It is replaced with NoResults just before the switch is clicked, so
            // the phase can finish.
            standIn.Reply("mc/battle/b1/turn/1/1", "{\"Processed\":false,\"Results\":[],\"Questions\":[],\"NeedChanges\":[\"t1\"]}", 200, "GET");
            using var game = new GameRun(standIn, "Playground");
            game.WaitFor(Asked);
            // call sets the move choice directly, skipping the menus; the target is still picked
            // on screen.
            game.Send("call BattleLogic.SetBattleChoiceAsMove 1");
            ChooseTarget(game);

            // Azione plays on Goccino first; the fighters take their new HP after it, and the
            // message with no newline at its end waits for a tap.
            string screen = game.WaitFor("Battle/Players/Goccino/AzioneSource(Clone)\n");
            // While the animation starts, the enemy still shows its full 20/20.
            Assert.Contains("Battle/Enemies/Pennuto/Canvas/HpBar/UILabel [Text \"20/20\"]", screen);
            // Newlines on both sides match the WaitButton line alone, which is present while a
            // message waits for a tap.
            screen = game.WaitFor("\nBattle/Canvas/WaitButton\n");
            Assert.Contains("ActionText [Text \"Pennuto usa Azione!\"]", screen);
            Assert.Contains("Battle/Enemies/Pennuto/Canvas/HpBar/UILabel [Text \"12/20\"]", screen);
            Assert.Contains("Battle/Players/Goccino/Canvas/HpBar/UILabel [Text \"25/30\"]", screen);
            game.Send("tap");

            game.WaitFor("ActionText [Text \"Goccino vuole imparare Morso, accetti?\"]");
            game.Send("click Battle/Canvas/YesNoQuestion/ButtonSi");
            // The answer goes to the question sub-route of turn/1/0. ButtonSi is posted as the
            // string "1" together with the player it was asked of.
            JsonElement answer = Posted(standIn, "/mc/battle/b1/turn/1/0/question", 1).Single();
            Assert.Equal("t1", answer.GetProperty("For").GetString());
            Assert.Equal("1", answer.GetProperty("Response").GetString());

            // Phase 1 needs a switch: it cannot be cancelled, and Fogliolo goes in.
            screen = game.WaitFor("ActionText [Text \"Chi vuoi mandare in campo?\"]");
            // Fogliolo sits on ButtonCambio3, while the posted Value below is 2, so the button
            // number is not the value sent.
            Assert.Contains("MenuCambi/ButtonCambio3/Text [Text \"Fogliolo\"]", screen);
            Assert.DoesNotContain("MenuCambi/Annulla", screen);
            standIn.Reply("mc/battle/b1/turn/1/1", NoResults, 200, "GET");
            game.Send("click Battle/Canvas/MenuCambi/ButtonCambio3");
            // The switch is the second post to turn/1/0, after the move, with type 3, value 2 and
            // no targets.
            AssertChoice(Posted(standIn, "/mc/battle/b1/turn/1/0", 2)[1], 3, 2);
        }

        [Fact]
        public void AFinishedBattleShowsTheResultAndThePlayersRewards()
        {
            using var standIn = new StandIn();
            // b2 is a finished battle; the game shows its result without fetching any turn, as the
            // last assertion checks.
            standIn.Reply("mc/battle/b1", Data("b2.GET.json"), 200, "GET");
            // The first run is disposed at the end of this block before the tie run starts on the
            // same StandIn.
            using (var game = new GameRun(standIn, "Playground"))
            {
                string screen = game.WaitFor("ResultView/YouWinMessage [Text \"VITTORIA!\"]");
                Assert.Contains("ActionText [Text \"Battaglia terminata, hai vinto lo scontro!\"]", screen);
                Assert.Contains("RewardRow(Clone)/Description [Text \"Goccino ha guadagnato 120 punti esperienza\"]", screen);
                Assert.Contains("RewardRow(Clone)#1/Description [Text \"Hai ricevuto 300 monete\"", screen);
            }

            // The same finished battle with IsTied true. Its message waits for a tap before the
            // result view shows the tie text.
            standIn.Reply("mc/battle/b1", Data("b2.GET.json", s => s["IsTied"] = true), 200, "GET");
            using var tie = new GameRun(standIn, "Playground");
            tie.WaitFor("ActionText [Text \"Lo scontro è finito in parità.\"]");
            tie.Send("tap");
            tie.WaitFor("ResultView/YouWinMessage [Text \"CONTESA!\"]");
            // Requests accumulate on the one StandIn, so this covers both runs: neither ever
            // fetched the turn-0 results.
            Assert.Empty(standIn.Requests("/mc/battle/b1/turn/0/0"));
        }

        [Fact]
        public void AnEvolutionInBattleShowsTheEvolveSceneAndReturnsToTheBattle()
        {
            using var standIn = new StandIn();
            // Starts from TeamA's first fighter in the stored state, so the evolved entity keeps
            // every other field and only its name and sprite change.
            JsonNode evolved = JsonNode.Parse(Data("b1.GET.json"))["TeamA"][0].DeepClone();
            evolved["DisplayName"] = "Goccione";
            evolved["SpriteIndex"] = 8;
            // Replaces the results with one result whose Animation is Evolution with IntValue 8,
            // the same number as the new SpriteIndex. Its Message holds the two lines the evolve
            // scene shows one after the other.
            standIn.Reply("mc/battle/b1/turn/1/0", Data("b1/turn/1/0.GET.json", r => r["Results"] = new JsonArray(new JsonObject
            {
                ["Message"] = "Goccino si sta evolvendo!\nGoccino si è evoluto in Goccione!",
                ["Animation"] = JsonNode.Parse("{\"Source\":\"m2\",\"Destination\":[],\"AnimationName\":\"Evolution\",\"IntValue\":8}"),
                ["Entities"] = new JsonArray(evolved)
            })), 200, "GET");
            using var game = new GameRun(standIn, "Playground");
            game.WaitFor(Asked);
            game.Send("call BattleLogic.SetBattleChoiceAsMove 1");
            ChooseTarget(game);

            // While the evolve scene shows its first line, the battle canvas is absent from the
            // dump.
            string screen = game.WaitFor("EvolveScene/UIMessage [Text \"Goccino si sta evolvendo!\"]");
            Assert.DoesNotContain("Battle/Canvas", screen);
            // The second line comes with the push button, which waits for a tap.
            screen = game.WaitFor("EvolveScene/UIMessage [Text \"Goccino si è evoluto in Goccione!\"]");
            Assert.Contains("EvolveScene/PushButton", screen);
            game.Send("tap");
            // After the tap the fighter's object itself is named Goccione, so the entity from the
            // result replaced the one on screen. The evolve scene is gone, and the battle is back
            // at a waiting point.
            screen = game.WaitFor("Battle/Players/Goccione/Canvas/Name [Text \"Goccione\"]");
            Assert.DoesNotContain("EvolveScene", screen);
            Assert.Contains("\nBattle/Canvas/WaitButton\n", screen);
        }

        private static GameRun InBattleFromTheMap(StandIn standIn)
        {
            // This state view carries BattleId b1, so signing in from Login leads straight into
            // that battle instead of the map.
            standIn.Reply("api/GetGameStateView", "{\"Covered\":true,\"BattleId\":\"b1\"}");
            var game = new GameRun(standIn, "Login");
            game.SignIn();
            return game;
        }

        [Fact]
        public void AnOpenBattleOfTheMapStartsOverTheHiddenMapAndLeavingShowsTheMapAgain()
        {
            using var standIn = new StandIn();
            using var game = InBattleFromTheMap(standIn);
            string screen = game.WaitFor(Asked);
            // The map scene's own line is absent while the battle is shown.
            Assert.DoesNotContain("\nRootMapScene\n", screen);
            // The battle request made after the sign-in still carries t1 as its AuthToken.
            Assert.Equal("t1", standIn.Requests("/mc/battle/b1")[0].GetProperty("AuthToken").GetString());

            // Replaced before closing, so the polls after leaving no longer carry a BattleId.
            standIn.Reply("api/GetGameStateView", "{\"Covered\":true}");
            // Counts the real-time sign-ins so far. The wait below needs one more than this, which
            // shows the map signed in again after the battle.
            int auths = standIn.Requests("Auth").Length;
            game.Send("call BattleLogic.CloseBattle");
            // Once the map is back, the Battle object is gone from the dump.
            Assert.DoesNotContain("\nBattle\n", game.WaitFor("\nRootMapScene\n"));

            // The map signs in on the real-time channel again, and a second battle starts on its join push.
            standIn.WaitForRequests("Auth", auths + 1);
            // As in the map tests, the join push alone does not open the battle. The
            // ZoneInformation push that follows lets it start, and the request for b2's state
            // shows that it did.
            standIn.Push(MapTests.Command("BattleEvent", new System.Collections.Generic.Dictionary<string, string> { ["tag"] = "join", ["bid"] = "b2" }));
            standIn.Push(MapTests.Command("ZoneInformation", new System.Collections.Generic.Dictionary<string, string>
            {
                ["coverage"] = "true", ["territory"] = "{\"Name\":\"Colle Oppio\"}", ["magic"] = "8", ["battle"] = ""
            }));
            standIn.WaitForRequests("/mc/battle/b2");
        }

        [Fact]
        public void TheBattleChatShowsItsRoomAndSendsToIt()
        {
            using var standIn = new StandIn();
            // ResumeChat returns the room's history. Its SessionId battle-b1 is the room the
            // battle chat uses.
            standIn.Reply("api/ResumeChat", "[{\"Id\":\"c1\",\"SessionId\":\"battle-b1\",\"Name\":\"Bruno\",\"SenderId\":\"t2\",\"ProfilePic\":\"\",\"Text\":\"Buona fortuna!\"}]");
            // The send route answers with the sent message, which is then shown in the chat.
            standIn.Reply("api/SendMessageToChatRoom", "{\"Id\":\"c3\",\"SessionId\":\"battle-b1\",\"Name\":\"Alex\",\"SenderId\":\"t1\",\"ProfilePic\":\"\",\"Text\":\"Grazie!\"}");
            using var game = InBattleFromTheMap(standIn);
            game.WaitFor(Asked);
            game.Send("click Battle/Canvas/ButtonChat");
            game.WaitFor("[Text \"Buona fortuna!\"]");
            // The history request names the room battle-b1 in its JSON body.
            Assert.Contains("\"ChatRoomId\":\"battle-b1\"", standIn.Requests("/api/ResumeChat")[0].GetProperty("Body").GetString());

            // A Chat push for the same room adds its message to the open chat. When travels as
            // DateTime.ToBinary text, because every push value is a string.
            standIn.Push(MapTests.Command("Chat", new System.Collections.Generic.Dictionary<string, string>
            {
                ["Id"] = "c2", ["Name"] = "Bruno", ["Number"] = "2", ["ProfilePic"] = "", ["When"] = DateTime.UtcNow.ToBinary().ToString(),
                ["SenderId"] = "t2", ["SessionId"] = "battle-b1", ["Text"] = "Attento!"
            }));
            game.WaitFor("[Text \"Attento!\"]");

            // type fills the chat input field, and ConfirmSendMessage then sends its text to the
            // battle room.
            game.Send("type ChatController.InputField Grazie!");
            game.Send("call ChatController.ConfirmSendMessage");
            game.WaitFor("[Text \"Grazie!\"]");
            Assert.Contains("\"ChatRoomId\":\"battle-b1\"", standIn.Requests("/api/SendMessageToChatRoom")[0].GetProperty("Body").GetString());
        }
    }
}
