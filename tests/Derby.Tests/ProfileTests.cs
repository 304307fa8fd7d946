/*
 * Tests the player profile and challenges menus by writing stats straight onto the shared profile
 * singleton, opening menus by clicking named buttons on the shared game fixture, and comparing the
 * displayed texts with values worked out from those stats. The last statements of each test put
 * back the stats, level, XP or completion count that the test changed.
 */
using System.Linq;
using AlvoLor.UI;
using Derby.Progression;
using Derby.Progression.ChallengeModel.UI;
using Derby.Progression.Challenges;
using Derby.UI.Menus;
using UnityEngine;
using Xunit;

namespace Derby.Tests
{
    [Collection("Game")]
    public class ProfileTests
    {
        private readonly Game game;
        private DerbyPlayerProfile Profile => DerbyPlayerProfile.Instance;

        public ProfileTests(Game game)
        {
            this.game = game;
        }

        /// <summary>
        /// Writes all six counters onto the profile singleton, which every test in the "Game"
        /// collection shares.
        /// </summary>
        private void SetStats(int kills, int deaths, int played, int completed, float playTime, int score)
        {
            Profile.Kills = kills; Profile.Deaths = deaths; Profile.MatchesPlayed = played;
            Profile.MatchesCompleted = completed; Profile.PlayTime = playTime; Profile.Score = score;
        }

        [Fact]
        public void ProfileFromTheMainMenuShowsStatsAndOpensChangeNameWithBackAndChallenges()
        {
            game.Show<MainMenu>();
            SetStats(6, 4, 4, 3, 3725, 620);
            game.Click("PlayerProfileButton");
            var menu = Assert.IsType<PlayerProfileMenu>(game.ActiveMenu);
            // Worked from the stats above: 6 kills / 4 deaths = "1.50"; 3 completed / 4 played =
            // "0.75"; 3725 s is 1 h 2 min 5 s, shown as "1h 2m"; 620 score over 62.08 minutes is
            // about 9.99 per minute, shown rounded as "10".
            Assert.Equal(new[] { "6", "4", "1.50", "4", "0.75", "1h 2m", "10" },
                new[] { menu.KillsText, menu.DeathsText, menu.KillDeathRatioText, menu.MatchesPlayedText,
                    menu.MatchCompletionRatio, menu.PlayTimeText, menu.ScorePerMinuteText }.Select(t => t.text));
            Assert.Equal("Next rank: " + Profile.NextRank.Name, menu.NextRankText.text);
            Assert.Equal(Profile.Rank.Name, menu.RankBadgeDisplay.RankNameText.text);

            game.Click("ChangeNameButton");
            // The change-name menu opened from the profile shows its Back button, and Back must
            // return to the same profile menu instance rather than to a new one.
            Assert.True(Assert.IsType<ChangeNameMenu>(game.ActiveMenu).BackButton.gameObject.activeSelf);
            game.Click("BackButton");
            Assert.Same(menu, game.ActiveMenu);
            game.Click("ChallengesButton");
            Assert.IsType<ChallengesMenu>(game.ActiveMenu);
            SetStats(0, 0, 0, 0, 0, 0);
        }

        [Fact]
        public void ChallengesListEveryRibbonWithItsCountAndXpAndAClickShowsItsDetails()
        {
            var revenge = ChallengeManager.Challenges.Single(c => c.Name == "Revenge");
            revenge.CompletionCount = 2;
            game.Show<PlayerProfileMenu>();
            var canvas = MenuManager.MainWindow.View.transform;
            // The canvas is halved before the challenges menu builds its ribbons and restored
            // afterwards, so the later check of each ribbon's local scale of one shows that the
            // ribbons are not scaled along with their parent.
            canvas.localScale = Vector3.one * 0.5f;
            game.Click("ChallengesButton");
            canvas.localScale = Vector3.one;
            var menu = (ChallengesMenu) game.ActiveMenu;
            // Only active children count, so hidden children under the root are not compared with
            // the number of challenges.
            var ribbons = Enumerable.Range(0, menu.ChallengeRibbonRoot.childCount)
                .Select(i => menu.ChallengeRibbonRoot.GetChild(i).GetComponent<ChallengeRibbonDisplay>())
                .Where(r => r.gameObject.activeSelf).ToList();
            Assert.Equal(ChallengeManager.Challenges.Length, ribbons.Count);
            var ribbon = ribbons.Single(r => r.Challenge == revenge);
            Assert.Equal(("x2", revenge.XpReward + " XP"), (ribbon.QuantityText.text, ribbon.XpText.text));
            Assert.Equal(Vector3.one, ribbon.transform.localScale);

            // Before any click, the detail panel holds the first challenge in the manager's list.
            Assert.Same(ChallengeManager.Challenges[0], menu.DetailChallengeRibbonDisplay.Challenge);
            game.Click("Revenge");
            var detail = menu.DetailChallengeRibbonDisplay;
            Assert.Equal(("Revenge", "x2", revenge.Description),
                (detail.Ribbon.ChallengeNameText.text, detail.QuantityText.text, detail.DescriptionText.text));
            revenge.CompletionCount = 0;
        }

        [Fact]
        public void WithoutDeathsOrMatchesAndAtMaxRankTheProfileShowsItsDefaults()
        {
            var (level, xp) = (Profile.Level, Profile.Xp);
            // No deaths gives a kill/death ratio of the bare kills ("3.00"); no matches played
            // gives a completion ratio of "1.00"; 500 score in 59 seconds, under one minute, gives
            // "0" per minute.
            SetStats(3, 0, 0, 0, 59, 500);
            // At the maximum level there is no next rank, so the menu shows "Max rank reached" and
            // "N/A" for XP.
            Profile.Level = DerbyPlayerProfileManager.Instance.MaxLevel;
            var menu = game.Show<PlayerProfileMenu>();
            Assert.Equal(new[] { "3.00", "1.00", "0", "Max rank reached", "N/A" },
                new[] { menu.KillDeathRatioText, menu.MatchCompletionRatio, menu.ScorePerMinuteText, menu.NextRankText,
                    menu.XpText }.Select(t => t.text));
            Profile.Level = level;
            Profile.Xp = xp;
            SetStats(0, 0, 0, 0, 0, 0);
        }
    }
}
