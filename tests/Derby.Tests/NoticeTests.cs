/*
 * Checks the notices shown on coming back to the main menu: the disconnect reason, the mandatory
 * update prompt read from a remote settings file, the box after pausing mid-match, and the
 * one-shot quick-match flag. ReturnToMainMenu reloads the MainMenu scene after clearing the
 * captured log, so log checks see only that reload. Process-wide settings the tests change, such
 * as the environment variable and the matchmaker store path, are put back in finally blocks.
 */
using System;
using System.IO;
using AlvoLor.Networking;
using AlvoLor.UI.Menus;
using Derby.Gameplay.GameModes.Lobby;
using Derby.UI;
using Derby.UI.Menus;
using UnityEngine;
using UnityEngine.Networking.Match;
using UnityEngine.SceneManagement;
using Xunit;

namespace Derby.Tests
{
    [Collection("Game")]
    public class NoticeTests
    {
        private readonly Game game;

        public NoticeTests(Game game)
        {
            this.game = game;
        }

        /// <summary>Comes back to the main menu as after a match: the main-menu scene loads again.</summary>
        private void ReturnToMainMenu()
        {
            // Clearing first keeps log lines from earlier tests out of the ad assertion. The
            // one-second run lets the reloaded scene bring up its menus before anything is
            // checked.
            game.Log.Clear();
            SceneManager.LoadScene("MainMenu");
            game.Run(1);
        }

        [Fact]
        public void ReturnAsksForTheAdAndShowsTheDisconnectOnce()
        {
            game.Show<MainMenu>();
            // The reason is set before the reload, so the returning main menu has something to
            // report.
            Client.DisconnectReason = DisconnectReason.Host;
            ReturnToMainMenu();

            // A return goes straight to the main menu, with no title screen.
            Assert.Empty(UnityEngine.Object.FindObjectsOfType<TitleScreenMenu>());
            // The ad is still requested; with no ad network here, the request logs this failure.
            Assert.Contains(game.Log, l => l.StartsWith("Could not show ad: No ad network"));
            var box = Assert.IsType<MessageBox>(game.ActiveMenu);
            Assert.Equal(("Disconnected", "The host disconnected."), (box.Title, box.Text));
            game.Click("OK");
            Assert.IsType<MainMenu>(game.ActiveMenu);

            // A second return with no new reason shows no box, so the reason is shown only once.
            ReturnToMainMenu();
            Assert.IsType<MainMenu>(game.ActiveMenu);
        }

        [Fact]
        public void MandatoryUpdateFromTheRemoteSettingsFileShowsThePromptAndBlocksOnlinePlay()
        {
            var data = Directory.CreateTempSubdirectory("derby-update").FullName;
            var file = Path.Combine(data, "remote.json");
            File.WriteAllText(file, "{\"update_available\": true, \"update_mandatory\": true, \"update_version\": \"1.1\"}");
            // The variable points the game at the JSON file above, which marks version 1.1 as a
            // mandatory update.
            Environment.SetEnvironmentVariable("DERBY_REMOTE_SETTINGS", file);
            try
            {
                var output = Host.Run(data, "click StartButton", "type NameInputField Tester", "click ConfirmButton", "wait 1",
                    "click No", "click No", "click OnlineMatchButton", "wait 1");

                Assert.Contains("Update 1.1 is available! New features:", output);
                Assert.Contains("You must update to continue playing online.", output);
                // The online match menu never opens, because the mandatory update blocks online
                // play.
                Assert.DoesNotContain("OnlineMatchMenu", output);
            }
            finally
            {
                // Cleared so that later runs in this process do not pick up the update file.
                Environment.SetEnvironmentVariable("DERBY_REMOTE_SETTINGS", null);
            }
        }

        [Fact]
        public void PausingTheAppDuringAMatchLeavesForTheMainMenuWithItsNotice()
        {
            game.StartPractice();
            // Pausing and resuming the app mid-match is expected to end the match and reload the
            // main menu.
            EngineHost.Pause(true);
            EngineHost.Pause(false);
            game.Run(1);

            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
            var box = Assert.IsType<MessageBox>(game.ActiveMenu);
            Assert.Equal("You paused the game during gameplay.", box.Text);
            game.Click("OK");
        }

        [Fact]
        public void FindNewMatchOpensQuickMatchOnce()
        {
            // The matchmaker store is pointed at a new temp path, so no lobbies are listed; the
            // old path is restored in finally.
            string store = NetworkMatch.storePath;
            NetworkMatch.storePath = Path.Combine(Directory.CreateTempSubdirectory("derby-matches").FullName, "m.txt");
            try
            {
                game.Show<MainMenu>();
                MainMenuManager.FindNewMatch = true;
                ReturnToMainMenu();
                // The flag is cleared once it has been acted on.
                Assert.False(MainMenuManager.FindNewMatch);
                var settings = Server.Instance.Settings; // none listed: quick match hosts a public lobby
                Assert.True(settings.GameMode is DerbyLobbyGameMode && !settings.IsPrivate);
            }
            finally
            {
                game.Leave();
                NetworkMatch.storePath = store;
            }
            // A later return shows only the main menu, so quick match is not started a second
            // time.
            ReturnToMainMenu();
            Assert.IsType<MainMenu>(game.ActiveMenu);
        }
    }
}
