using System.Linq;
using AlvoLor.Networking;
using AlvoLor.UI.Menus;
using Derby.UI;
using Derby.UI.Menus;
using UnityEngine;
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
            game.Log.Clear();
            SceneManager.LoadScene("MainMenu");
            game.Run(1);
        }

        [Fact]
        public void ReturnAsksForTheAdAndShowsTheDisconnectOnce()
        {
            game.Show<MainMenu>();
            Client.DisconnectReason = DisconnectReason.Host;
            ReturnToMainMenu();

            Assert.Empty(Object.FindObjectsOfType<TitleScreenMenu>());
            Assert.Contains(game.Log, l => l.StartsWith("Could not show ad: No ad network"));
            var box = Assert.IsType<MessageBox>(game.ActiveMenu);
            Assert.Equal(("Disconnected", "The host disconnected."), (box.Title, box.Text));
            game.Click("OK");
            Assert.IsType<MainMenu>(game.ActiveMenu);

            ReturnToMainMenu();
            Assert.IsType<MainMenu>(game.ActiveMenu);
        }

        [Fact]
        public void UpdatePromptYesOpensTheStore()
        {
            game.Show<MainMenu>();
            try
            {
                RemoteSettings.Set("update_available", "true");
                RemoteSettings.Set("update_version", "1.1");
                RemoteSettings.Set("update_url", "https://store.example/derby");
                ReturnToMainMenu();

                var box = Assert.IsType<MessageBox>(game.ActiveMenu);
                Assert.Equal("Update available", box.Title);
                Assert.Contains("1.1", box.Text);
                game.Click("Yes");
                Assert.Equal("https://store.example/derby", EngineHost.OpenedUrls.Last());
            }
            finally
            {
                RemoteSettings.Set("update_available", null);
            }
        }

        [Fact]
        public void FindNewMatchOpensQuickMatchOnce()
        {
            game.Show<MainMenu>();
            MainMenuManager.FindNewMatch = true;
            ReturnToMainMenu();

            Assert.NotNull(Client.Instance); // quick match ran: it hosts a public lobby when none is listed
            Assert.False(MainMenuManager.FindNewMatch);
            NetplayManager.Disconnect();
            ReturnToMainMenu();
            Assert.IsType<MainMenu>(game.ActiveMenu);
        }
    }
}
