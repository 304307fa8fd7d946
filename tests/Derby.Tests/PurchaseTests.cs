/*
 * Tests store purchases on the main menu. In the test environment a remove-ads purchase fails and
 * is logged, the test purchase shows an "IAP failed" box, and "more games" is refused for lack of
 * an ad network. A purchase completed through the test hook hides the button, and a fresh host
 * start on the same data shows that the flag was kept; the PlayerPrefs key is deleted afterwards.
 */
using AlvoLor.UI.Menus;
using Derby.UI.Menus;
using UnityEngine;
using Xunit;

namespace Derby.Tests
{
    [Collection("Game")]
    public class PurchaseTests
    {
        private readonly Game game;

        public PurchaseTests(Game game)
        {
            this.game = game;
        }

        [Fact]
        public void PurchasesEndUnpaidAndMoreGamesIsRefused()
        {
            game.Show<MainMenu>();
            // The log is cleared so the checks below see only messages from these clicks.
            game.Log.Clear();
            game.Click("RemoveAdsButton");
            Assert.False(DerbyAdManager.AreAdsRemoved);
            Assert.IsType<MainMenu>(game.ActiveMenu);
            Assert.Contains(game.Log, l => l.Contains("Purchase of remove_ads failed"));

            game.Click("TestPurchaseButton");
            var box = Assert.IsType<MessageBox>(game.ActiveMenu);
            Assert.Equal("IAP failed", box.Title);
            game.Click("OK");

            game.Click("MoreGamesButton");
            Assert.Contains(game.Log, l => l.StartsWith("Could not show more games: No ad network"));
        }

        [Fact]
        public void CompletedRemoveAdsHidesTheButtonAndIsKeptAcrossStarts()
        {
            game.Show<MainMenu>();
            try
            {
                AppStore.CompletePurchaseForTest(DerbyAdManager.RemoveAdsProductId);
                Assert.True(DerbyAdManager.AreAdsRemoved);
                Assert.Equal("Purchase completed", Assert.IsType<MessageBox>(game.ActiveMenu).Title);
                game.Click("OK");
                Assert.Null(Game.Find<UnityEngine.UI.Button>("RemoveAdsButton"));

                // A separate host start on the same data path shows the main menu without the
                // button, which only works if the purchase was persisted.
                string output = Host.Run(EngineHost.DataPath, "click StartButton");
                Assert.Contains("== MainMenu ==", output);
                Assert.DoesNotContain("[RemoveAdsButton]", output);
            }
            finally
            {
                // Deleting and saving the key lets later tests and starts see ads as not removed.
                PlayerPrefs.DeleteKey("AdsRemoved");
                PlayerPrefs.Save();
            }
        }
    }
}
