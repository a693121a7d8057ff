/*
 * Tests the boot scene. On a first run it shows a disclaimer and makes no version check. Closing
 * the disclaimer checks the version, fetches four resource bundles and opens Login, and the
 * acceptance is saved so that a run on the same data path skips the disclaimer. A version reply
 * the boot refuses, or no server at all, keeps the game out of Login with an error message.
 */
using System.IO;
using Xunit;

namespace Game.Tests
{
    public class BootTests
    {
        [Fact]
        public void FirstRunAsksForTheDisclaimerThenChecksTheVersionDownloadsTheBundlesAndOpensLogin()
        {
            using var standIn = new StandIn();
            string dataPath;
            using (var game = new GameRun(standIn, "Boot"))
            {
                dataPath = game.DataPath;
                game.WaitFor("\nBoot/DisclaimerUI\n");
                // No version check is made while the disclaimer is open.
                Assert.Empty(standIn.Requests("/contents/game_assets/version.php"));

                game.Send("call GameResources.CloseDisclaimer");
                string screen = game.WaitFor("\nLogin\n");
                Assert.Contains("Boot/UIStatus [Text \"Aggiornamento degli eventi di gioco\\nFatto!\"]", screen);
                Assert.DoesNotContain("DisclaimerUI", screen);
                // The version check sends the query v=100.
                Assert.Equal("v=100", standIn.Requests("/contents/game_assets/version.php")[0].GetProperty("Query").GetString());
                // Each bundle is fetched exactly once from the v1 directory.
                foreach (string bundle in new[] { "scenes", "resources", "battle_sprite", "game_events" })
                {
                    Assert.Single(standIn.Requests("/contents/game_assets/v1/pkmn_resources_" + bundle));
                }
            }
            // The prefs file is read after the run is disposed and holds disclaimer set to 1.
            Assert.Contains("\"disclaimer\":1", File.ReadAllText(Path.Combine(dataPath, "playerprefs.json")));

            // Passing the first run's data path keeps its prefs, so Login opens with no
            // disclaimer.
            using (var again = new GameRun(standIn, "Boot", dataPath))
            {
                Assert.DoesNotContain("DisclaimerUI", again.WaitFor("\nLogin\n"));
            }
        }

        [Fact]
        public void AFailedVersionCheckShowsTheErrorAndStaysOutOfLogin()
        {
            using var standIn = new StandIn();
            // This version reply leads to the error message below instead of Login.
            standIn.Reply("contents/game_assets/version.php", "{\"dir\":\"v1\",\"files_scenes\":\"new\"}");
            using (var game = new GameRun(standIn, "Boot"))
            {
                game.Send("call GameResources.CloseDisclaimer");
                string screen = game.WaitFor("Si è verificato un errore!\\nRiavvia l'applicazione e riprova.");
                Assert.DoesNotContain("\nLogin\n", screen);
            }

            // Disposing StandIn before the next run leaves no server, so the check fails with the
            // connection message.
            standIn.Dispose();
            using (var offline = new GameRun(standIn, "Boot"))
            {
                offline.Send("call GameResources.CloseDisclaimer");
                Assert.DoesNotContain("\nLogin\n", offline.WaitFor("Sei connesso ad internet?"));
            }
        }
    }
}
