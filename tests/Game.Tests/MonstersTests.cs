/*
 * End-to-end tests drive the running game through GameRun text commands (click, call, type, tap,
 * wait) while a StandIn answers the game's API calls and records every request it gets. Each test
 * signs in, waits for the map, opens a menu and then checks the screen dump that WaitFor,
 * WaitUntilGone or Screen return. In that dump each line is an element path followed by bracketed
 * text, an image colour or a button state. A reply set with Reply before an action shapes what
 * later calls on that route get back, so each Reply must come before the Send that triggers the
 * call. Request bodies are checked afterwards through Body, by route and by index. Sibling clones
 * are told apart by a suffix: the unnumbered one comes first, "#1" second and "#2" third.
 */
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using Xunit;

namespace Game.Tests
{
    public class MonstersTests
    {
        /// <summary>
        /// Every test starts here. The marker line is wrapped in newlines so that only the marker's
        /// own path line matches and none of its child paths do. Waiting on it means the map has
        /// drawn its markers before any menu is clicked.
        /// </summary>
        private static GameRun OnTheMap(StandIn standIn)
        {
            var game = new GameRun(standIn, "Login");
            game.SignIn();
            game.WaitFor("\nRootMapScene/GameViewUpdater/Markers/w1\n");
            return game;
        }

        private static string Body(StandIn standIn, string route, int index = 0)
        {
            // Routes here carry a leading slash, while Reply takes them without one. The index
            // picks the nth request recorded on that route, counting from 0, so index 1 is the
            // second call.
            return standIn.Requests(route)[index].GetProperty("Body").GetString();
        }

        // The routes the stand-in received, in order.
        private static string[] Routes(StandIn standIn)
        {
            // The call blocks on Result, so the tests stay synchronous.
            using var http = new HttpClient();
            string json = http.GetStringAsync(standIn.Url + "/standin/requests").Result;
            // This list covers every route in the order the requests arrived, unlike Requests,
            // which filters to one route. Tests use SkipWhile on it to check what was called after
            // a given request.
            return JsonDocument.Parse(json).RootElement.EnumerateArray().Select(r => r.GetProperty("Route").GetString()).ToArray();
        }

        /// <summary>
        /// The path of the squad list items. The unnumbered item is the first monster and "#1" is
        /// the second.
        /// </summary>
        private const string Squad = "RootMapScene/MenuSquad/Container/SquadItemPrefab(Clone)";

        [Fact]
        public void TheSquadListsItsMonstersAndOpensOneAndAFailedLoadCloses()
        {
            using var standIn = new StandIn();
            using var game = OnTheMap(standIn);
            game.Send("click RootMapScene/ButtonSquad");
            // The wait is on the second item's HP label. Once that line is in the dump, the first
            // item's lines are too, so the asserts that follow search the same screen.
            string screen = game.WaitFor(Squad + "#1/UIHpBar/UILabel [Text \"PS 12/31\"]");
            Assert.Contains(Squad + "/UIName [Text \"Fiammino\"]", screen);
            Assert.Contains(Squad + "/UILevel [Text \"Livello 12\"]", screen);
            Assert.Contains(Squad + "#1/UIStatus [Text \"Avvelenato\"]", screen);
            Assert.Contains(Squad + "#1/UIStatusBackground [Image #A040A0]", screen);
            Assert.Contains("\"TrainerId\":\"t1\"", Body(standIn, "/api/GetSquad"));

            // Clicking the first squad item, whose id is m1, opens the monster menu and fetches
            // that monster's profile.
            game.Send("click " + Squad);
            game.WaitFor("RootMapScene/MenuMonster/UIName [Text \"Fiammino\"]");
            Assert.Contains("\"MonsterId\":\"m1\"", Body(standIn, "/api/GetMonsterProfile"));

            // From here on, GetSquad answers with an empty body and 500. Both menus are closed
            // first so that pressing the squad button sends a fresh request. That request fails,
            // the error is logged and the squad menu is removed rather than left open and empty.
            standIn.Reply("api/GetSquad", "", 500);
            game.Send("click RootMapScene/MenuMonster/Close");
            game.Send("click RootMapScene/MenuSquad/Close");
            game.Send("click RootMapScene/ButtonSquad");
            game.WaitForLog("Si è verificato un errore.");
            game.WaitUntilGone("\nRootMapScene/MenuSquad\n");
        }

        [Fact]
        public void AMonsterShowsItsProfileAndItsMovesMoveUpUnlessRefused()
        {
            using var standIn = new StandIn();
            // One element's colour comes without its '#'.
            standIn.Reply("api/GetMonsterProfile", StandIn.Stored("api", "GetMonsterProfile.json").Replace("\"#F08030\"", "\"F08030\""));
            using var game = OnTheMap(standIn);
            game.Send("click RootMapScene/ButtonSquad");
            game.WaitFor(Squad + "/UIName [Text \"Fiammino\"]");
            game.Send("click " + Squad);
            // The wait is on the second move. The first move's lines appear unnumbered in the same
            // dump.
            string screen = game.WaitFor("RootMapScene/MenuMonster/MovesContainer/MoveItemPrefab(Clone)#1/UIName [Text \"Braciere\"]");
            // The colour still shows as #F08030, even though the reply sent it without its '#'.
            Assert.Contains("MoveItemPrefab(Clone)#1/UIType [Text \"Fuoco\"] [Image #F08030]", screen);
            Assert.Contains("MoveItemPrefab(Clone)/UIType [Text \"Normale\"] [Image #A8A878]", screen);
            Assert.Contains("RootMapScene/MenuMonster/UILevel [Text \"Livello 12\"]", screen);
            Assert.Contains("RootMapScene/MenuMonster/UIStats [Text \"PS 30/34\\nAttacco 20\\nDifesa 18\\nAttacco Sp. 24\\nDifesa Sp. 19\\nVelocità 26\"]", screen);
            Assert.Contains("RootMapScene/MenuMonster/UIStatus [Text \"OK\"]", screen);
            Assert.Contains("RootMapScene/MenuMonster/HistoryContainer/HistoryItemPrefab(Clone)/UIName [Text \"Alex\"]", screen);
            Assert.Contains("RootMapScene/MenuMonster/MovesContainer/MoveItemPrefab(Clone)/UIPP [Text \"PP 30/35\"]", screen);

            // Up on the second move asks to move it from position 1 to position 0, counting from
            // 0. Braciere then becomes the unnumbered, first item and Graffio becomes "#1".
            game.Send("click RootMapScene/MenuMonster/MovesContainer/MoveItemPrefab(Clone)#1/Up");
            screen = game.WaitFor("RootMapScene/MenuMonster/MovesContainer/MoveItemPrefab(Clone)/UIName [Text \"Braciere\"]");
            Assert.Contains("MoveItemPrefab(Clone)#1/UIName [Text \"Graffio\"]", screen);
            Assert.Contains("\"MonsterId\":\"m1\",\"From\":1,\"To\":0", Body(standIn, "/api/OrderMonstersMove"));

            // A plain "false" reply refuses the move. The refusal is logged, and the screen read
            // after the log still shows Graffio second, so the list was not reordered locally.
            standIn.Reply("api/OrderMonstersMove", "false");
            game.Send("click RootMapScene/MenuMonster/MovesContainer/MoveItemPrefab(Clone)#1/Up");
            game.WaitForLog("Non ti è permesso spostare questa mossa");
            Assert.Contains("MoveItemPrefab(Clone)#1/UIName [Text \"Graffio\"]", game.Screen());
        }

        [Fact]
        public void TheBoxWithdrawsDepositsReleasesAndReordersWithItsChecks()
        {
            const string Box = "RootMapScene/MenuBox/";
            const string Panel = "RootMapScene/MonsterBoxPanel/";
            using var standIn = new StandIn();
            // A squad of three beside a box of two.
            string squad = StandIn.Stored("api", "GetSquad.json").TrimEnd().TrimEnd(']');
            // TrimEnd() drops trailing whitespace so that ']' is the last character, and trimming
            // it leaves the list open so one more monster object can be appended. The string then
            // closes with "]". m5 goes in as the third squad member.
            standIn.Reply("api/GetSquad", squad + ",{\"Id\":\"m5\",\"Name\":\"Sassone\",\"Species\":75,\"Level\":20,\"Status\":{\"Name\":\"OK\",\"Background\":\"44AA44\"},\"Stats\":{\"Hp\":40,\"Maxhp\":40}}]");
            using var game = OnTheMap(standIn);
            game.Send("click RootMapScene/ButtonBox");
            // Box and squad items are named by monster id. The wait on m4 is for the box list to
            // be drawn.
            string screen = game.WaitFor(Box + "ContainerBox/m4/UIName [Text \"Sassolino\"]");
            Assert.Contains(Box + "ContainerBox/m3/UIName [Text \"Foglino\"]", screen);
            Assert.Contains(Box + "ContainerSquad/m2/UIName [Text \"Goccino\"]", screen);

            game.Send("click " + Box + "ContainerBox/m3");
            game.WaitFor(Panel + "Withdraw [Button]");
            game.Send("click " + Panel + "Withdraw");
            game.WaitUntilGone("\n" + Panel.TrimEnd('/') + "\n");
            // The squad is not full, so the withdraw names no monster to replace and sends an
            // empty ReplaceMonsterId. The panel path is trimmed of its slash and wrapped in
            // newlines so that only the panel's own line is matched as gone.
            Assert.Contains("\"MonsterId\":\"m3\",\"ReplaceMonsterId\":\"\"", Body(standIn, "/api/WithdrawMonster"));

            // Both Up clicks are sent before any wait. m4 is second in the box (index 1) and goes
            // to slot 0. m5, appended third (index 2), goes to slot 1. Each WaitFor joins two
            // lines with "\n", so it matches only when m4's line comes directly after
            // ContainerBox, and when m2's line comes directly after m5's last child line.
            game.Send("click " + Box + "ContainerBox/m4/Up");
            game.Send("click " + Box + "ContainerSquad/m5/Up");
            game.WaitFor(Box + "ContainerBox\n" + Box + "ContainerBox/m4 [Button]");
            game.WaitFor(Box + "ContainerSquad/m5/UIStatus [Text \"OK\"]\n" + Box + "ContainerSquad/m2 [Button]");
            Assert.Contains("\"MonsterId\":\"m4\",\"Slot\":0", Body(standIn, "/api/OrderBox"));
            Assert.Contains("\"MonsterId\":\"m5\",\"Slot\":1", Body(standIn, "/api/OrderSquad"));

            // The box reply is unchanged, so m3 is still listed in the box and can be clicked
            // again to release it.
            game.Send("click " + Box + "ContainerBox/m3");
            game.WaitFor(Panel + "Release [Button]");
            game.Send("click " + Panel + "Release");
            game.WaitFor(Panel + "QuestionController/UIText [Text \"Vuoi davvero rilasciare questo ");
            // Release asks a question first. Only confirming with the "Sì" button sends
            // ReleaseMonster, and the farewell message is logged after that.
            game.Send("click " + Panel + "QuestionController/ButtonsContainer/Sì");
            game.WaitForLog("Addio Foglino!");
            Assert.Contains("\"MonsterId\":\"m3\"", Body(standIn, "/api/ReleaseMonster"));
            game.WaitUntilGone("\n" + Panel.TrimEnd('/') + "\n");

            game.Send("click " + Box + "ContainerSquad/m1");
            game.WaitFor(Panel + "Deposit [Button]");
            game.Send("click " + Panel + "Deposit");
            game.WaitUntilGone("\n" + Panel.TrimEnd('/') + "\n");
            Assert.Contains("\"MonsterId\":\"m1\"", Body(standIn, "/api/DepositMonster"));

            // With one monster in the squad, depositing it is refused here; with six, a withdraw
            // asks which squad monster leaves, and closing that choice gives up.
            const string Foglino = "{\"Id\":\"m3\",\"Name\":\"Foglino\",\"Species\":1,\"Level\":8,\"Status\":{\"Name\":\"OK\",\"Background\":\"44AA44\"},\"Stats\":{\"Hp\":25,\"Maxhp\":25}}";
            // The box now reports SquadCounter 1 and holds only Foglino. GetSquad goes back to the
            // stored list, with its bracket restored and level 12 turned into 13.
            standIn.Reply("api/GetMonstersInBox", "{\"SquadCounter\":1,\"Monsters\":[" + Foglino + "]}");
            standIn.Reply("api/GetSquad", squad.Replace("\"Level\":12", "\"Level\":13") + "]");
            game.Send("click " + Box + "Close");
            game.Send("click RootMapScene/ButtonBox");
            // Waiting for m4 to go and for "Livello 13" to appear confirms that both new replies
            // are on screen before m1 is clicked.
            game.WaitUntilGone(Box + "ContainerBox/m4");
            game.WaitFor(Box + "ContainerSquad/m1/UILevel [Text \"Livello 13\"]");
            game.Send("click " + Box + "ContainerSquad/m1");
            game.WaitFor(Panel + "Deposit [Button]");
            game.Send("click " + Panel + "Deposit");
            // This deposit is refused by the game itself. The only DepositMonster request is still
            // the one from earlier.
            game.WaitForLog("perchè è il tuo unico elemento in squadra!");
            Assert.Single(standIn.Requests("/api/DepositMonster"));

            // The monster in the box is renamed m6 so that the wait on m6 can tell this list apart
            // from the previous one. SquadCounter 6 makes the withdraw open the squad list so a
            // squad monster can be chosen.
            standIn.Reply("api/GetMonstersInBox", "{\"SquadCounter\":6,\"Monsters\":[" + Foglino.Replace("m3", "m6") + "]}");
            game.Send("click " + Panel + "Close");
            game.Send("click " + Box + "Close");
            game.Send("click RootMapScene/ButtonBox");
            game.WaitFor(Box + "ContainerBox/m6 [Button]");
            game.Send("click " + Box + "ContainerBox/m6");
            game.WaitFor(Panel + "Withdraw [Button]");
            game.Send("click " + Panel + "Withdraw");
            game.WaitFor(Squad + "/UIName [Text \"Fiammino\"]");
            // Closing the squad choice gives up the withdraw. WithdrawMonster therefore still has
            // one request, and no ArgumentOutOfRangeException has been recorded in the game's
            // errors.
            game.Send("click RootMapScene/MenuSquad/Close");
            game.WaitUntilGone("RootMapScene/MenuSquad\n");
            Assert.Single(standIn.Requests("/api/WithdrawMonster"));
            Assert.DoesNotContain("ArgumentOutOfRangeException", game.Errors);
        }

        [Fact]
        public void TheBagListsItsItemsByCategory()
        {
            using var standIn = new StandIn();
            using var game = OnTheMap(standIn);
            game.Send("click RootMapScene/ButtonBag");
            // The bag opens on the base category, and the wait is on its second item.
            string screen = game.WaitFor("RootMapScene/MenuBag/Container/ItemPrefab(Clone)#1/UIName [Text \"Repellente\"]");
            Assert.Contains("RootMapScene/MenuBag/UIGold [Text \"1500 Monete\"]", screen);
            Assert.Contains("RootMapScene/MenuBag/UICategory [Text \"Strumenti base\"]", screen);
            Assert.Contains("RootMapScene/MenuBag/Container/ItemPrefab(Clone)/UIName [Text \"Pozione\"]", screen);
            Assert.Contains("RootMapScene/MenuBag/Container/ItemPrefab(Clone)/UIQuantity [Text \"3\"]", screen);

            // The capture category holds only one item, so no "#1" clone exists on its screen.
            game.Send("click RootMapScene/MenuBag/capture");
            screen = game.WaitFor("RootMapScene/MenuBag/UICategory [Text \"Strumenti per la cattura\"]");
            Assert.Contains("RootMapScene/MenuBag/Container/ItemPrefab(Clone)/UIName [Text \"Sfera\"]", screen);
            Assert.DoesNotContain("ItemPrefab(Clone)#1", screen);
            // The "quests" tab lists the items of the generic category.
            game.Send("click RootMapScene/MenuBag/quests");
            screen = game.WaitFor("RootMapScene/MenuBag/UICategory [Text \"Oggetti generici\"]");
            Assert.Contains("RootMapScene/MenuBag/Container/ItemPrefab(Clone)/UIName [Text \"Chiave del faro\"]", screen);
        }

        [Fact]
        public void UsingAnItemTargetsWhatItsTypeNamesAndActsOnEachReload()
        {
            const string Item = "RootMapScene/MenuItemPreview/";
            using var standIn = new StandIn();
            using var game = OnTheMap(standIn);
            game.Send("click RootMapScene/ButtonBag");
            game.WaitFor("RootMapScene/MenuBag/Container/ItemPrefab(Clone)#1/UIName [Text \"Repellente\"]");
            // Sfera sits in the capture category and cannot be used on the map. An alert shows and
            // no UseItem request is sent.
            game.Send("click RootMapScene/MenuBag/capture");
            game.Send("click RootMapScene/MenuBag/Container/ItemPrefab(Clone)");
            game.WaitFor(Item + "UIName [Text \"Sfera\"]");
            game.Send("click " + Item + "UIButtonUsa");
            game.WaitFor(Item + "AlertController/UIText [Text \"Non puoi usare questo oggetto adesso!\"]");
            Assert.Empty(standIn.Requests("/api/UseItem"));

            // The reply carries three reloads. The third reload's Options holds a JSON text inside
            // a JSON string, escaped once for the C# literal and once for JSON, which decodes to
            // Name, Sprite and Nexts.
            standIn.Reply("api/UseItem", "{\"Result\":true,\"Message\":\"Goccino ha recuperato 20 PS!\",\"Reloads\":[{\"Motivation\":6},{\"Motivation\":4},"
                + "{\"Motivation\":1,\"ID\":\"m2\",\"Options\":[\"{\\\"Name\\\":\\\"Goccino\\\",\\\"Sprite\\\":7,\\\"Nexts\\\":[{\\\"Name\\\":\\\"Goccione\\\",\\\"Sprite\\\":8}]}\"]}]}");
            game.Send("click " + Item + "Close");
            game.Send("click RootMapScene/MenuBag/generic");
            // Using Pozione opens the squad list to pick a target. The second item, Goccino (m2),
            // is picked.
            game.Send("click RootMapScene/MenuBag/Container/ItemPrefab(Clone)");
            game.WaitFor(Item + "UIName [Text \"Pozione\"]");
            game.Send("click " + Item + "UIButtonUsa");
            game.WaitFor(Squad + "#1/UIName [Text \"Goccino\"]");
            game.Send("click " + Squad + "#1");
            string screen = game.WaitFor("RootMapScene/MenuEvolve/UIMessage [Text \"Può evolversi in Goccione\"]");
            Assert.Contains(Item + "AlertController/UIText [Text \"Goccino ha recuperato 20 PS!\"]", screen);
            // The target goes inside a Request wrapper, with TargetType 2 and the single id m2.
            Assert.Contains("\"Request\":{\"ItemId\":\"i1\",\"TargetType\":2,\"Targets\":[\"m2\"]}", Body(standIn, "/api/UseItem"));
            // The evolve menu is filled from the Nexts inside that reload's Options, which is
            // where Goccione comes from. That is why no GetEvolveState request is made.
            Assert.Empty(standIn.Requests("/api/GetEvolveState"));
            game.WaitFor("RootMapScene/MenuBag/Container/ItemPrefab(Clone)/UIQuantity [Text \"3\"]");
            // Both GetBag and GetGameStateView are requested after the first UseItem, so this
            // reply reloads both the bag and the game state.
            string[] after = Routes(standIn).SkipWhile(r => r != "/api/UseItem").ToArray();
            Assert.Contains("/api/GetBag", after);
            Assert.Contains("/api/GetGameStateView", after);

            // A reload with Motivation 5 and the option "b-9" leads the game to request
            // /mc/battle/b-9, and WaitForRequests blocks until that request arrives.
            standIn.Reply("api/UseItem", "{\"Result\":true,\"Reloads\":[{\"Motivation\":5,\"Options\":[\"b-9\"]}]}");
            game.Send("click RootMapScene/MenuEvolve/Close");
            game.Send("click " + Item + "Close");
            game.Send("click RootMapScene/MenuBag/Container/ItemPrefab(Clone)#1");
            game.WaitFor(Item + "UIName [Text \"Repellente\"]");
            game.Send("click " + Item + "UIButtonUsa");
            standIn.WaitForRequests("/mc/battle/b-9");
            // The second UseItem request (index 1) is for Repellente. It targets t1, the same id
            // that GetSquad sends as TrainerId.
            Assert.Contains("\"Targets\":[\"t1\"]", Body(standIn, "/api/UseItem", 1));
        }

        [Fact]
        public void AMarketSellsAndBuysWithinItsBounds()
        {
            const string Shop = "RootMapScene/MenuShop/";
            const string Item = "RootMapScene/MenuItemPreview/";
            using var standIn = new StandIn();
            using var game = OnTheMap(standIn);
            // Clicking marker k1 opens the market preview. OpenBuy is then called directly rather
            // than clicked.
            game.Send("click RootMapScene/GameViewUpdater/Markers/k1");
            game.WaitFor("RootMapScene/MenuEntityPreview/MarketPanel/UIName [Text \"Bottega di Trastevere\"]");
            game.Send("call MarketPreviewPanel.OpenBuy");
            // "Container" lists the shop's stock and "ContainerZaino" lists the player's own
            // items.
            string screen = game.WaitFor(Shop + "ContainerZaino/ItemPrefab(Clone)#1/UIName [Text \"Mappa antica\"]");
            Assert.Contains(Shop + "Container/ItemPrefab(Clone)#1/UIName [Text \"Sfera\"]", screen);
            Assert.Contains(Shop + "UIGold [Text \"1500 Monete\"]", screen);
            Assert.Contains(Shop + "UITitle [Text \"Bottega di Trastevere\"]", screen);

            // This one reply answers both the purchase and the later sale. It sets money to 900
            // and marks Mappa antica as not sellable.
            standIn.Reply("api/EntityRPC/Market", "{\"OperationResult\":1,\"Message\":\"Grazie e arrivederci!\",\"Bag\":{\"Money\":900,\"Items\":[]},"
                + "\"YourBag\":{\"Money\":900,\"Items\":[{\"Id\":\"i1\",\"Name\":\"Pozione\",\"Icon\":\"potion\",\"MaxQuantity\":5,\"Category\":0},"
                + "{\"Id\":\"i5\",\"Name\":\"Mappa antica\",\"Icon\":\"map\",\"MaxQuantity\":1,\"Category\":0,\"Sellable\":false}]}}");
            game.Send("click " + Shop + "Container/ItemPrefab(Clone)");
            game.WaitFor(Item + "UIName [Text \"Pozione\"]");
            // Less followed by two More clicks ends at a quantity of 3. That quantity is sent in
            // the BuyRequest, with SellRequest null.
            game.Send("click " + Item + "UIButtonPanel/Less");
            game.Send("click " + Item + "UIButtonPanel/More");
            game.Send("click " + Item + "UIButtonPanel/More");
            game.WaitFor(Shop + "UIButtonCompra/Text [Text \"Compra 3\"]");
            game.Send("click " + Shop + "UIButtonCompra");
            screen = game.WaitFor(Shop + "UIGold [Text \"900 Monete\"]");
            Assert.Contains(Shop + "ContainerZaino/ItemPrefab(Clone)/UIQuantity [Text \"5\"]", screen);
            Assert.Contains(Item + "AlertController/UIText [Text \"Grazie e arrivederci!\"]", screen);
            // An earlier request on this route comes before the purchase, so the purchase is at
            // index 1.
            Assert.Contains("{\"BuyRequest\":{\"ItemId\":\"i1\",\"Quantity\":3},\"SellRequest\":null}", Body(standIn, "/api/EntityRPC/Market/k1", 1));

            // Mappa antica is the second item in the pack, and its Sellable false brings up the
            // alert instead of a sale.
            game.Send("click " + Shop + "ContainerZaino/ItemPrefab(Clone)#1");
            game.WaitFor(Shop + "AlertController/UIText [Text \"Questo oggetto non può essere venduto\"]");
            game.Send("click " + Shop + "ContainerZaino/ItemPrefab(Clone)");
            // From any starting quantity of one or more, seven More clicks would pass 5. The label
            // reads 5, so the count is held at the 5 Pozione shown in the pack.
            for (int i = 0; i < 7; i++)
            {
                game.Send("click " + Item + "UIButtonPanel/More");
            }
            game.WaitFor(Shop + "UIButtonCompra/Text [Text \"Vendi 5\"]");
            game.Send("click " + Shop + "UIButtonCompra");
            // WaitForRequests waits for 3 requests on the route and returns them. The third one
            // (index 2) is the sale.
            Assert.Equal(3, standIn.WaitForRequests("/api/EntityRPC/Market/k1", 3).Length);
            Assert.Contains("{\"BuyRequest\":null,\"SellRequest\":{\"ItemId\":\"i1\",\"Quantity\":5}}", Body(standIn, "/api/EntityRPC/Market/k1", 2));
        }

        [Fact]
        public void EggsShowTheDistanceLeftAndOnlyAReadyOneHatches()
        {
            const string Egg = "RootMapScene/MenuEgg/";
            using var standIn = new StandIn();
            using var game = OnTheMap(standIn);
            game.Send("click RootMapScene/ButtonEggs");
            // e2 is ready and shows "OK!". e1 shows the distance it still has to walk.
            string screen = game.WaitFor("RootMapScene/MenuEggs/Container/EggItemPrefab(Clone)#1/UIDescription [Text \"OK!\"]");
            Assert.Contains("RootMapScene/MenuEggs/Container/EggItemPrefab(Clone)/UIDescription [Text \"1.5Km\"]", screen);

            game.Send("click RootMapScene/MenuEggs/Container/EggItemPrefab(Clone)#1");
            game.WaitFor(Egg + "UIDescription [Text \"Questo uovo può essere schiuso!\\nClicca sull'uovo per procedere!\"]");
            Assert.Contains(Egg + "UIButton [Button]", game.Screen());
            // Hatching sends EggOperation twice for e2, first with Action 0 and then with Action
            // 1. It then loads the profile of m5, the monster that hatched.
            game.Send("click " + Egg + "UIButton");
            game.WaitFor("EvolveScene/UIMessage [Text \"L'uovo si sta schiudendo\"]");
            game.WaitFor("EvolveScene/UIMessage [Text \"Congratulazioni!\\nE' uscito Uovino!\"]");
            Assert.Contains("{\"ID\":\"e2\",\"Action\":0}", Body(standIn, "/api/EggOperation"));
            Assert.Contains("{\"ID\":\"e2\",\"Action\":1}", Body(standIn, "/api/EggOperation", 1));
            Assert.Contains("\"MonsterId\":\"m5\"", Body(standIn, "/api/GetMonsterProfile"));
            // The tap leaves EvolveScene and lands on the hatched monster's menu.
            game.Send("tap");
            screen = game.WaitUntilGone("\nEvolveScene\n");
            Assert.Contains("\nRootMapScene/MenuMonster\n", screen);

            // For e1 this reply gives 5 required and 3.5 done, so 5 - 3.5 = 1.5 km is left. The
            // hatch button is then shown disabled.
            standIn.Reply("api/EggOperation", "{\"Result\":0,\"Egg\":{\"Id\":\"e1\",\"RequiredDistance\":5,\"DoneDistance\":3.5,\"Incubated\":true}}");
            game.Send("click RootMapScene/MenuEggs/Container/EggItemPrefab(Clone)");
            screen = game.WaitFor(Egg + "UIDescription [Text \"Passeggia ancora per 1.5 Km per schiudere questo uovo.\"]");
            Assert.Contains(Egg + "UIButton [Button disabled]", screen);
        }

        [Fact]
        public void EggsPushedWhileTheFirstListLoadsAreShown()
        {
            using var standIn = new StandIn();
            using var game = OnTheMap(standIn);
            game.Send("click RootMapScene/ButtonEggs");
            // This push arrives while the first list is still loading. The wait for a "#2" item
            // shows that three eggs are on screen, and e3, which is not incubated, reads "--".
            game.Send("call MenuEggsBagController.SetDataForUI [{\"Id\":\"e3\",\"RequiredDistance\":2,\"Incubated\":false}]");
            game.WaitFor("RootMapScene/MenuEggs/Container/EggItemPrefab(Clone)#2/UIDescription [Text \"OK!\"]");
            Assert.Contains("RootMapScene/MenuEggs/Container/EggItemPrefab(Clone)/UIDescription [Text \"--\"]", game.Screen());

            // A later push replaces the list.
            game.Send("call MenuEggsBagController.SetDataForUI [{\"Id\":\"e3\",\"RequiredDistance\":2,\"Incubated\":false}]");
            // Once "#1" is gone, only one egg is left on screen.
            game.WaitUntilGone("EggItemPrefab(Clone)#1");
        }

        [Fact]
        public void AnEvolutionShowsItsNextFormAndARefusalIsShown()
        {
            const string Evolve = "RootMapScene/MenuEvolve/";
            using var standIn = new StandIn();
            // Both replies are set before sign-in. UseItem's single reload names m1 and carries no
            // Options, so the evolve menu has to fetch GetEvolveState for m1.
            standIn.Reply("api/UseItem", "{\"Result\":true,\"Reloads\":[{\"Motivation\":1,\"ID\":\"m1\"}]}");
            standIn.Reply("api/RequestEvolution", "{\"Result\":false}");
            using var game = OnTheMap(standIn);
            game.Send("click RootMapScene/ButtonBag");
            game.WaitFor("RootMapScene/MenuBag/Container/ItemPrefab(Clone)#1/UIName [Text \"Repellente\"]");
            game.Send("click RootMapScene/MenuBag/Container/ItemPrefab(Clone)#1");
            game.WaitFor("RootMapScene/MenuItemPreview/UIButtonUsa [Button]");
            game.Send("click RootMapScene/MenuItemPreview/UIButtonUsa");
            string screen = game.WaitFor(Evolve + "UIMessage [Text \"Può evolversi in Fiammone\"]");
            Assert.Contains(Evolve + "UIName [Text \"Fiammino\"]", screen);
            Assert.Contains("\"Id\":\"m1\"", Body(standIn, "/api/GetEvolveState"));

            // The first evolve request gets Result false and shows an alert. The second gets
            // Result true and starts EvolveScene.
            game.Send("click " + Evolve + "Evolve");
            game.WaitFor(Evolve + "AlertController/UIText [Text \"Evoluzione fallita! Al momento il ");
            standIn.Reply("api/RequestEvolution", "{\"Result\":true}");
            game.Send("click " + Evolve + "Evolve");
            game.WaitFor("EvolveScene/UIMessage [Text \"Fiammino si sta evolvendo!\"]");
            // The second request (index 1) sends the next form's id as the string "5".
            Assert.Contains("{\"Id\":\"m1\",\"NextId\":\"5\"}", Body(standIn, "/api/RequestEvolution", 1));
            game.WaitFor("EvolveScene/UIMessage [Text \"Congratulazioni! Fiammino si è evoluto in Fiammone!\"]");
            game.Send("tap");
            screen = game.WaitUntilGone("\nEvolveScene\n");
            // After the tap, the evolve menu is gone as well as EvolveScene.
            Assert.DoesNotContain(Evolve, screen);
        }

        [Fact]
        public void TheDexCountsItsEntriesAndOpensOnlyOwnedOnes()
        {
            const string Dex = "RootMapScene/MenuDex/";
            using var standIn = new StandIn();
            using var game = OnTheMap(standIn);
            game.Send("click RootMapScene/ButtonDex");
            // 50% matches 3 of 6, the seen count. It does not match 2 of 6 caught, which would be
            // 33%.
            string screen = game.WaitFor(Dex + "UICompletamento [Text \"50%\"]");
            Assert.Contains(Dex + "UIVisti [Text \"3/6\"]", screen);
            Assert.Contains(Dex + "UICatturati [Text \"2/6\"]", screen);
            Assert.Contains(Dex + "Container/DexItemPrefab(Clone)#1/UIName [Text \"#2  Foglione\"]", screen);
            Assert.Contains(Dex + "Container/DexItemPrefab(Clone)#2/UIName [Text \"#3  ???\"]", screen);

            // The second entry, Foglione, is clicked first. Even after "wait 1" no detail menu has
            // opened. Only the first entry, Foglino, opens one.
            game.Send("click " + Dex + "Container/DexItemPrefab(Clone)#1");
            game.Send("wait 1");
            Assert.DoesNotContain(Dex + "UIDexMenu", game.Screen());
            game.Send("click " + Dex + "Container/DexItemPrefab(Clone)");
            screen = game.WaitFor(Dex + "UIDexMenu/UIName [Text \"Foglino\"]");
            Assert.Contains(Dex + "UIDexMenu/UINumber [Text \"#001\"]", screen);
            Assert.Contains(Dex + "UIDexMenu/UIDescription [Text \"Ha un seme sulla schiena\"]", screen);
            Assert.Contains(Dex + "Type1 [Text \"Erba\"] [Image #78C850]", screen);
            Assert.Contains(Dex + "Type2 [Text \"Veleno\"] [Image #A040A0]", screen);
        }

        [Fact]
        public void QuestsAreAcceptedLeftAndRewardedAndAFailureShowsItsMessage()
        {
            const string Quest = "RootMapScene/MenuQuest/";
            using var standIn = new StandIn();
            using var game = OnTheMap(standIn);
            game.Send("click RootMapScene/ButtonQuests");
            game.WaitFor("RootMapScene/MenuQuests/Container/QuestItemPrefab(Clone)#1/UIName [Text \"La lettera\"]");
            game.Send("click RootMapScene/MenuQuests/Container/QuestItemPrefab(Clone)");
            string screen = game.WaitFor(Quest + "UILevel [Text \"Richiede il livello 3\"]");
            Assert.Contains(Quest + "GoalsContainer/GoalItemPrefab(Clone)/UIState [Text \"0/3\" #FFCC00]", screen);
            Assert.Contains(Quest + "RewardsContainer/RewardItemPrefab(Clone)/UIDescription [Text \"Pozione x2\"]", screen);
            Assert.Contains(Quest + "Accept [Button]", screen);

            // Accept sends Action 1 and hides the Accept button. Leave sends Action 2 for the same
            // quest and closes the menu.
            game.Send("click " + Quest + "Accept");
            game.WaitUntilGone(Quest + "Accept");
            Assert.Contains("{\"Action\":1,\"ID\":\"q1\"}", Body(standIn, "/api/UpdateQuest"));
            game.Send("click " + Quest + "Leave");
            game.WaitUntilGone("\n" + Quest.TrimEnd('/') + "\n");
            Assert.Contains("{\"Action\":2,\"ID\":\"q1\"}", Body(standIn, "/api/UpdateQuest", 1));

            // A Result 1 reply shows its Message in an alert.
            standIn.Reply("api/UpdateQuest", "{\"Result\":1,\"Message\":\"La lettera non è ancora arrivata\"}");
            game.Send("click RootMapScene/MenuQuests/Container/QuestItemPrefab(Clone)#1");
            game.WaitFor(Quest + "UILevel [Text \"Missione completata\"]");
            game.Send("click " + Quest + "TakeReward");
            game.WaitFor(Quest + "AlertController/UIText [Text \"La lettera non è ancora arrivata\"]");
            // A Result 0 reply with a List shows the thanks alert. The listed quest has
            // CanTakeReward false, so TakeReward disappears. This is the fourth UpdateQuest
            // request, at index 3, after accept, leave and the refused reward.
            standIn.Reply("api/UpdateQuest", "{\"Result\":0,\"List\":[{\"Id\":\"q2\",\"Name\":\"La lettera\",\"State\":2,\"CanTakeReward\":false,\"Goals\":[],\"Rewards\":[]}]}");
            game.Send("click " + Quest + "TakeReward");
            game.WaitFor(Quest + "AlertController/UIText [Text \"Grazie per l'aiuto!\\nLa ricompensa ti è stata consegnata con successo!\"]");
            Assert.Contains("{\"Action\":3,\"ID\":\"q2\"}", Body(standIn, "/api/UpdateQuest", 3));
            Assert.DoesNotContain(Quest + "TakeReward", game.Screen());
        }

        [Fact]
        public void TheSpawnLevelShowsAndChanges()
        {
            const string Spawn = "RootMapScene/MenuSpawn/";
            using var standIn = new StandIn();
            using var game = OnTheMap(standIn);
            game.Send("click RootMapScene/ButtonSpawn");
            string screen = game.WaitFor(Spawn + "mid/Text [Text \"Normale\" #FFEB04]");
            Assert.Contains(Spawn + "min/Text [Text \"Pochi\"]", screen);
            // Choosing max moves the #FFEB04 highlight from mid to max and sends the level as the
            // string "max".
            game.Send("click " + Spawn + "max");
            screen = game.WaitFor(Spawn + "max/Text [Text \"Tanti\" #FFEB04]");
            Assert.Contains(Spawn + "mid/Text [Text \"Normale\"]", screen);
            Assert.Contains("{\"TrainerId\":\"me\",\"Level\":\"max\"}", Body(standIn, "/api/SetSpawnConfig"));
        }

        [Fact]
        public void TheSecretGiftRedeemsAFriendsCodeOnlyAndShowsEachReply()
        {
            const string Gift = "RootMapScene/MenuDonoSegreto/";
            using var standIn = new StandIn();
            using var game = OnTheMap(standIn);
            game.Send("click RootMapScene/ButtonDonoSegreto");
            string screen = game.WaitFor(Gift + "UIYourCode [Text \"ALEX-1234\"]");
            Assert.Contains(Gift + "UITimes [Text \"Riscattabile ancora 2 volte\"]", screen);
            // Redeem is tried with an empty field and then with the player's own code plus a
            // trailing space. After the pause and a screen read, no PostDonoSegreto request has
            // been sent.
            game.Send("click " + Gift + "Redeem");
            game.Send("type MenuDonoSegretoController.UIFriendsCode ALEX-1234 ");
            game.Send("click " + Gift + "Redeem");
            game.Send("wait 1");
            game.Screen();
            Assert.Empty(standIn.Requests("/api/PostDonoSegreto"));

            // Each Result code is paired with the message logged for it.
            var replies = new[]
            {
                (3, "Ben fatto! Il tuo amico riceverà a breve il tuo dono segreto!"),
                (0, "Il codice da te inserito non è valido"),
                (1, "Hai già riscattato questo codice, riprova domani!"),
                (2, "Questo codice è stato già riscattato troppe volte, riprova domani!")
            };
            foreach (var (result, message) in replies)
            {
                // Every pass reopens the menu, types a friend's code and redeems. The menu closes
                // after each reply.
                standIn.Reply("api/PostDonoSegreto", "{\"YourCode\":\"ALEX-1234\",\"Remaining\":1,\"Result\":" + result + "}");
                game.Send("click RootMapScene/ButtonDonoSegreto");
                game.WaitFor(Gift + "UIYourCode [Text \"ALEX-1234\"]");
                game.Send("type MenuDonoSegretoController.UIFriendsCode MARINA-77");
                game.Send("click " + Gift + "Redeem");
                game.WaitForLog(message);
                game.WaitUntilGone("\n" + Gift.TrimEnd('/') + "\n");
            }
            // The first request (index 0) carries only the friend's code.
            Assert.Equal("{\"FriendsCode\":\"MARINA-77\"}", Body(standIn, "/api/PostDonoSegreto"));
            string[] after = Routes(standIn).SkipWhile(r => r != "/api/PostDonoSegreto").ToArray();
            // GetGameStateView is requested after a redeem, so the game reloads its state
            // afterwards.
            Assert.Contains("/api/GetGameStateView", after);
        }
    }
}
