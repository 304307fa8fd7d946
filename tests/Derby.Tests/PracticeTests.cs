/*
 * Runs practice matches against bots through the shared Game fixture and checks the screens along
 * the way: host menu, HUD countdown and clock, round-end XP and level-up, pause, and the death
 * cam. xUnit builds a new instance for each test, so the profile Level and Xp are captured then
 * and restored in Dispose; otherwise a round's XP would carry into other tests. Each match is left
 * in a finally block, and AssertBackAtTheMainMenu confirms the scene, that no network server or
 * client is still active, and the main menu.
 */
using System.Linq;
using AlvoLor.Networking;
using AlvoLor.UI;
using AlvoLor.UI.Hud;
using AlvoLor.World.Damage;
using Derby.Gameplay.GameModes.Deathmatch;
using Derby.Gameplay.GameModes.Deathmatch.Menus;
using Derby.Gameplay.GameModes.Derby;
using Derby.Progression;
using Derby.Progression.ChallengeModel.UI;
using Derby.UI.Menus;
using Derby.UI.Menus.Multiplayer;
using Derby.UI.Menus.RoundEnd;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Derby.Tests
{
    /// <summary>Practice against bots from the main menu, and the match screens on the way.</summary>
    [Collection("Game")]
    public class PracticeTests : System.IDisposable
    {
        private readonly Game game;
        private readonly (int, int) levelAndXp = (DerbyPlayerProfile.Instance.Level, DerbyPlayerProfile.Instance.Xp);

        public PracticeTests(Game game)
        {
            this.game = game;
        }

        /// <summary>The rounds' XP is not kept for the other tests.</summary>
        public void Dispose()
        {
            (DerbyPlayerProfile.Instance.Level, DerbyPlayerProfile.Instance.Xp) = levelAndXp;
        }

        private void AssertBackAtTheMainMenu()
        {
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
            // The local player hosts practice, so leaving must shut down both the network server
            // and the client.
            Assert.False(NetworkServer.active || NetworkClient.active);
            Assert.IsType<MainMenu>(game.ActiveMenu);
        }

        [Fact]
        public void PracticeFromTheMainMenuRunsARoundWithHudAndRoundEndThenLeavesToTheMainMenu()
        {
            game.Show<MainMenu>();
            game.Click("PracticeButton");
            // Practice goes through HostMenu with the header "Practice".
            Assert.Equal("Practice", Assert.IsType<HostMenu>(game.ActiveMenu).HeaderText.text);
            game.Click("Parking Lot (Day)");
            var state = DerbyGameState.Instance;
            try
            {
                Assert.Equal("ParkingLot1-Day", SceneManager.GetActiveScene().name);
                var hud = state.DerbyHudPart;
                Assert.True(HudManager.IsHudEnabled && hud.gameObject.activeInHierarchy && hud.CountdownEnabled);
                Assert.Null(game.ActiveMenu);
                // The window view is halved while the round plays out and restored before the rows
                // are checked. Each row's own local scale must still be one.
                MenuManager.MainWindow.View.transform.localScale = Vector3.one * 0.5f;
                game.RunUntil(() => game.ActiveMenu is DeathmatchResultMenu, 135);
                MenuManager.MainWindow.View.transform.localScale = Vector3.one;
                Assert.True(state.HasRoundEnded);
                var roundEnd = ((ScoreMenu) game.ActiveMenu).RoundEndMenu;
                Assert.False(HudManager.IsHudEnabled);
                // In practice the lobby button reads "Restart", and both the find-new-match button
                // and the return-to-lobby countdown are hidden.
                Assert.Equal("Restart", roundEnd.LobbyButton.Text.text);
                Assert.False(roundEnd.FindNewMatchButton.gameObject.activeSelf || roundEnd.ReturnToLobbyCountdownRoot.gameObject.activeSelf);
                var rows = Object.FindObjectsOfType<DeathmatchResultRow>().Where(r => r.gameObject.activeInHierarchy).ToList();
                // One active result row for each player.
                Assert.Equal(state.Players.Count, rows.Count);
                Assert.All(rows, r => Assert.Equal(Vector3.one, r.transform.localScale));

                game.Click("Restart");
                // Restart begins a new round at once, with its countdown and no menu open.
                Assert.True(state.HasRoundStarted && !state.HasRoundEnded && hud.CountdownEnabled);
                Assert.Null(game.ActiveMenu);
                // Waits up to 135 s for the quit button to appear before clicking it.
                game.RunUntil(() => Game.Find<Button>("QuitButton") != null, 135);
                game.Click("QuitButton");
                game.Run(1);
            }
            finally
            {
                game.Leave();
            }
            AssertBackAtTheMainMenu();
        }

        [Fact]
        public void HudCountsDownWithTheSpritesThenShowsTheClockAndRanking()
        {
            var state = game.StartPractice();
            try
            {
                var hud = state.DerbyHudPart;
                float start = state.RoundStartTime;
                // Each pair gives seconds before RoundStartTime and the sprite expected then.
                // Subtracting NetplayManager.Time makes each Run relative to now. For example,
                // left 2.5 runs until 2.5 s before the start and expects Countdown3; −0.5 means
                // half a second after the start and expects CountdownGo.
                foreach (var (left, sprite) in new[] { (2.5f, "Countdown3"), (1.5f, "Countdown2"), (0.5f, "Countdown1"), (-0.5f, "CountdownGo") })
                {
                    game.Run(start - left - NetplayManager.Time);
                    Assert.True(hud.CountdownEnabled);
                    Assert.Equal(sprite, hud.CountdownImage.sprite.name);
                }
                game.Run(1);
                // One second after "Go", the countdown is hidden.
                Assert.False(hud.CountdownEnabled);
                foreach (var p in state.BotPlayers) p.Controller.InputEnabled = false;
                Assert.Equal("1:59", hud.TimeLeftText.text);
                Assert.False(hud.RoundTimePopoutBox.gameObject.activeSelf);
                var ranking = (DeathmatchGameState) state;
                // The ranking reads "position/player count", for example "3/6" with six players.
                Assert.Equal(ranking.LocalPlayerRanking + "/" + state.Players.Count, hud.RankingPositionText.text);

                // Runs to 9.5 s before the round ends: the clock reads "0:10", and the popout
                // appears showing "10".
                game.Run(state.RoundEndTime - 9.5f - NetplayManager.Time);
                Assert.Equal("0:10", hud.TimeLeftText.text);
                Assert.True(hud.RoundTimePopoutBox.gameObject.activeSelf);
                Assert.Equal("10", hud.RoundTimePopoutBox.RoundTimeText.text);
            }
            finally
            {
                game.Leave();
            }
        }

        [Fact]
        public void RoundEndShowsTheRoundsXpAndRibbonsAndLevelsUpThroughTheBox()
        {
            var profile = DerbyPlayerProfile.Instance;
            profile.Level = 1;
            // One XP short of rank 1's maximum, so any XP from the round is enough to reach level
            // 2.
            profile.Xp = DerbyPlayerProfileManager.GetRank(1).MaxXp - 1;
            try
            {
                var state = game.StartPractice();
                game.RunUntil(() => game.ActiveMenu is RoundEndMenu, 130);
                var menu = (RoundEndMenu) game.ActiveMenu;
                var progression = state.StatsProgression;
                // The round must earn some XP, otherwise no level-up would follow.
                Assert.True(progression.RoundXp + progression.ChallengeXp > 0);
                Assert.Equal(string.Format(menu.RoundXpTextFormat, progression.RoundXp), menu.RoundXpText.text);
                Assert.Equal(string.Format(menu.ChallengeXpTextFormat, progression.ChallengeXp), menu.ChallengeXpText.text);
                var ribbons = menu.ChallengeRibbonTemplate.transform.parent.GetComponentsInChildren<ChallengeRibbonDisplay>();
                // Both sides are sorted by name, so only the set of ribbons is compared, not their
                // order.
                Assert.Equal(progression.CompletedChallenges.Keys.OrderBy(c => c.name), ribbons.Select(r => r.Challenge).OrderBy(c => c.name));

                game.RunUntil(() => menu.LeveledUpBox.gameObject.activeSelf, 1);
                Assert.Equal(2, menu.LeveledUpBox.Rank.Level);
                // While the level-up box shows rank 2, the current badge still shows rank 1.
                Assert.Equal(1, menu.CurrentRankBadgeDisplay.Rank.Level);
                game.RunUntil(() => game.ActiveMenu is DeathmatchResultMenu, 5);
                // Once the result menu follows, the badges move on to rank 2 as current and rank 3
                // as next.
                Assert.Equal((2, 3), (menu.CurrentRankBadgeDisplay.Rank.Level, menu.NextRankBadgeDisplay.Rank.Level));
                // The XP text is the profile's XP over rank 2's maximum, in n0 format with
                // thousands grouped.
                Assert.Equal(string.Format("{0:n0}/{1:n0}", profile.Xp, DerbyPlayerProfileManager.GetRank(2).MaxXp), menu.CurrentXpText.text);
                Assert.Equal(string.Format(menu.TotalXpTextFormat, progression.RoundXp + progression.ChallengeXp), menu.TotalXpText.text);
            }
            finally
            {
                game.Leave();
            }
        }

        [Fact]
        public void PauseHidesTheHudResumeBringsItBackAndQuitDisconnects()
        {
            game.StartPractice();
            try
            {
                game.Click("PauseButton");
                Assert.IsType<PauseMenu>(game.ActiveMenu);
                // Pausing hides the HUD, and Resume shows it again.
                Assert.False(HudManager.IsHudEnabled);
                game.Click("Resume");
                Assert.True(HudManager.IsHudEnabled);
                // Escape opens the pause menu too, after a short run.
                EngineHost.PressKey(KeyCode.Escape);
                game.Run(0.1f);
                Assert.IsType<PauseMenu>(game.ActiveMenu);
                game.Click("Quit");
                game.Run(1);
            }
            finally
            {
                game.Leave();
            }
            AssertBackAtTheMainMenu();
        }

        [Fact]
        public void AWreckByABotShowsTheKillerOnTheDeathCamUntilTheRespawn()
        {
            var state = game.StartPractice();
            try
            {
                // Runs four seconds into the match before the wreck.
                game.Run(4);
                foreach (var p in state.BotPlayers) p.Controller.InputEnabled = false;
                var bot = (DerbyPlayerState) state.BotPlayers[0];
                var pawn = state.LocalPlayerState.Controller.Pawn;
                // Damage equal to the pawn's full health, with the bot's pawn as the source,
                // wrecks the local car and makes the bot the killer.
                pawn.ApplyDamage(new DamageEvent(pawn, bot.Controller.Pawn, pawn.Health));
                game.RunUntil(() => game.ActiveMenu is DeathCamMenu, 2.5f);
                var cam = (DeathCamMenu) game.ActiveMenu;
                Assert.Equal(bot.Name.ToRichText(), cam.NameText.text);
                // The death cam shows the bot's name as rich text, its ranking over the player
                // count, and its current health.
                Assert.Equal(((DeathmatchGameState) state).GetRankingPosition(bot) + "/" + state.Players.Count, cam.PositionText.text);
                Assert.Equal(bot.Controller.Pawn.Health.ToString(), cam.HealthText.text);
                game.Run(2.5f);
                // 2.5 s later the cam has closed and the local pawn is alive again after the
                // respawn.
                Assert.Null(game.ActiveMenu);
                Assert.True(state.LocalPlayerState.Controller.Pawn.IsAlive);
            }
            finally
            {
                game.Leave();
            }
        }
    }
}
