/*
 * Tests the Login scene against StandIn: password sign-in, sign-in with a stored token, Google
 * sign-in, the server address setting, new player creation and each refusal. Body parses a
 * recorded request's JSON body. The Login requests show what each path sends: AccountType 0 for
 * username and password, 1 for Google and 2 for a stored token.
 */
using System.IO;
using System.Linq;
using System.Text.Json;
using Xunit;

namespace Game.Tests
{
    public class LoginTests
    {
        private static JsonElement Body(JsonElement request)
        {
            // The body is a JSON string inside the recorded request, so it is parsed a second
            // time.
            return JsonDocument.Parse(request.GetProperty("Body").GetString()).RootElement;
        }

        [Fact]
        public void SigningInWithUsernameAndPasswordStoresTheTokenAndOpensTheMap()
        {
            using var standIn = new StandIn();
            using var game = new GameRun(standIn, "Login");
            game.SignIn("alexrossi", "segreto1");

            game.WaitFor("\nRootMapScene\n");
            game.WaitForLog("Benvenuto Alex!");
            JsonElement login = Body(standIn.Requests("/api/Login").Single());
            Assert.Equal(0, login.GetProperty("AccountType").GetInt32());
            Assert.Equal("alexrossi", login.GetProperty("Email").GetString());
            Assert.Equal("segreto1", login.GetProperty("Password").GetString());
            // The prefs file is read only after Quit, and it then holds the token from the Login
            // reply.
            game.Quit();
            Assert.Contains("\"login_token\":\"token-alex-2\"", File.ReadAllText(Path.Combine(game.DataPath, "playerprefs.json")));
        }

        [Fact]
        public void TheNextStartSignsInWithTheStoredToken()
        {
            using var standIn = new StandIn();
            string dataPath;
            // The first run is disposed before the second starts on the same data path, so the
            // second run finds the stored token.
            using (var first = new GameRun(standIn, "Login"))
            {
                dataPath = first.DataPath;
                first.SignIn("alexrossi", "segreto1");
                first.WaitFor("\nRootMapScene\n");
                first.Quit();
            }

            using var again = new GameRun(standIn, "Login", dataPath);
            again.WaitFor("\nRootMapScene\n");
            // [1] is the second Login request; the first is the password sign-in of the earlier
            // run.
            JsonElement request = standIn.Requests("/api/Login")[1];
            Assert.Equal("token-alex-2", request.GetProperty("AuthToken").GetString());
            // The stored token is sent both as the request's AuthToken and as the body's Password,
            // with AccountType 2.
            Assert.Equal(2, Body(request).GetProperty("AccountType").GetInt32());
            Assert.Equal("token-alex-2", Body(request).GetProperty("Password").GetString());
        }

        [Fact]
        public void SigningInWithGoogleSendsTheAccountAndFailsWithoutOne()
        {
            using var standIn = new StandIn();
            // The four name/value settings give the Google sign-in its account; null is passed for
            // the data path.
            using (var game = new GameRun(standIn, "Login", null,
                ("GOOGLE_ACCOUNT_ID", "g-42"), ("GOOGLE_ACCOUNT_TOKEN", "gtok"), ("GOOGLE_ACCOUNT_EMAIL", "alex@example.org"), ("GOOGLE_ACCOUNT_NAME", "Alex")))
            {
                game.Send("call LoginController.StartLogin google");
                game.WaitFor("\nRootMapScene\n");
                JsonElement login = Body(standIn.Requests("/api/Login").Single());
                Assert.Equal(1, login.GetProperty("AccountType").GetInt32());
                Assert.Equal("g-42", login.GetProperty("GoogleUserID").GetString());
                Assert.Equal("gtok", login.GetProperty("GoogleToken").GetString());
                Assert.Equal("alex@example.org", login.GetProperty("Email").GetString());
                Assert.Equal("Alex", login.GetProperty("Name").GetString());
            }

            // Without those settings the sign-in fails before any request, so the Login count
            // stays at the one from the first run.
            using var noAccount = new GameRun(standIn, "Login");
            noAccount.Send("call LoginController.StartLogin google");
            noAccount.WaitForLog("Si è verificato un errore di autenticazione.");
            Assert.Single(standIn.Requests("/api/Login"));
        }

        [Fact]
        public void TheServerConfigPointsTheClientAtAnotherServer()
        {
            using var standIn = new StandIn();
            using var game = new GameRun(standIn, "Login");
            // The ServerConfig label starts as StandIn's URL.
            game.WaitFor("Login/ServerConfig [Text \"" + standIn.Url + "\"]");

            // The address is typed into the username field and confirmed from there. It is not
            // StandIn, so the sign-in fails with a connection error and StandIn records no Login
            // request.
            game.Send("type LoginController.txtUsername http://127.0.0.1:9");
            game.Send("call ServerConfig.ConfirmFromInput Login/txtUsername");
            game.WaitFor("Login/ServerConfig [Text \"http://127.0.0.1:9\"]");
            game.SignIn("alexrossi", "segreto1");
            game.WaitForLog("Si è verificato un errore di connessione.");
            Assert.Empty(standIn.Requests("/api/Login"));
        }

        [Fact]
        public void ANewPlayerPicksAGenderAndAStarterThenGoesToTheMap()
        {
            using var standIn = new StandIn();
            // This reply, State 1 with an empty Squad, sends the game to player creation.
            standIn.Reply("api/Login", "{\"State\":1,\"IdToken\":\"tok-new\",\"Trainer\":{\"Id\":\"t9\",\"Name\":\"Marina\",\"Squad\":[]}}");
            using var game = new GameRun(standIn, "Login");
            game.SignIn("marinablu", "stella12");

            // The expected text has no closing quote, so any greeting that starts this way
            // matches.
            string screen = game.WaitFor("TalkSystem(Clone)/Frame/TextParent/UIText [Text \"Ciao Marina!");
            game.Send("call TalkSystem.NextPage");
            screen = game.WaitFor("CreatePlayer/StarterContainer/StarterItemPrefab(Clone)#2/UIName [Text \"Fogliolo\"]");
            Assert.Contains("CreatePlayer/UIWelcome [Text \"Benvenuto Marina!\"]", screen);
            Assert.Contains("StarterItemPrefab(Clone)#1/UIName [Text \"Goccino\"]", screen);

            // Confirm and a starter click made before any sex is set post nothing. wait 1 gives
            // the game time, and Screen refreshes before the check.
            game.Send("call MenuStarterController.Confirm");
            game.Send("click CreatePlayer/StarterContainer/StarterItemPrefab(Clone)#1");
            game.Send("wait 1");
            game.Screen();
            Assert.Empty(standIn.Requests("/api/SelectStarter"));

            game.Send("call MenuStarterController.SetSex F");
            game.Send("call MenuStarterController.Confirm");
            game.WaitFor("\nRootMapScene\n");
            JsonElement choice = Body(standIn.Requests("/api/SelectStarter").Single());
            Assert.Equal("F", choice.GetProperty("Sex").GetString());
            // Id 7 belongs to the starter clicked as #1, and it is sent as a string.
            Assert.Equal("7", choice.GetProperty("Id").GetString());
        }

        [Fact]
        public void LoginChecksItsFieldsAndShowsEachRefusal()
        {
            using var standIn = new StandIn();
            using var game = new GameRun(standIn, "Login");
            // Three local checks (empty username, short username, short password). Each shows on
            // the loading panel and none reaches the server.
            game.SignIn("", "segreto1");
            game.WaitForLog("Il campo username deve essere compilato!");
            game.WaitFor("Login/LoadingPanel/Text [Text \"Il campo username deve essere compilato!\"]");
            // The next sign-in is sent only after the panel is gone.
            game.WaitUntilGone("Login/LoadingPanel");
            game.SignIn("alex", "segreto1");
            game.WaitForLog("Il campo username è troppo corto!");
            game.WaitUntilGone("Login/LoadingPanel");
            game.SignIn("alexrossi", "pika");
            game.WaitForLog("Il campo password è troppo corto!");
            game.WaitUntilGone("Login/LoadingPanel");
            Assert.Empty(standIn.Requests("/api/Login"));

            (string Reply, int Status, string Message)[] refusals =
            {
                ("{\"State\":2}", 200, "I dati inseriti non sono validi."),
                ("{\"State\":3}", 200, "Il tuo account non ha un profilo valido associato."),
                ("{\"State\":4}", 200, "Questo account è stato bloccato."),
                ("", 500, "Si è verificato un errore di connessione."),
                ("", 426, "E' necessario effettuare l'aggiornamento per procedere.")
            };
            // Three refused states and the statuses 500 and 426, each with its own message. The
            // status replies have empty bodies.
            foreach (var refusal in refusals)
            {
                // Each round replaces the Login reply; the game logs the message and stays at
                // Login.
                standIn.Reply("api/Login", refusal.Reply, refusal.Status);
                game.SignIn("alexrossi", "segreto1");
                game.WaitForLog(refusal.Message);
                game.WaitFor("\nLogin\n");
                game.Send("wait 5");
            }
            // Five Login requests in all, one per refusal and none from the local checks.
            Assert.Equal(5, standIn.Requests("/api/Login").Length);
            Assert.DoesNotContain("RootMapScene", game.Screen());
        }
    }
}
