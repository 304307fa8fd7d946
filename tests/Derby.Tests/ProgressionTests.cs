/*
 * Tests how a round's score, kills and challenges turn into XP, ranks and profile totals, using
 * practice matches on the shared game fixture. The constructor saves the profile to slot 0 and
 * keeps a copy of the file's bytes; Dispose writes those bytes back and reloads, so both the file
 * and the in-memory profile return to their earlier state after each test. Damage goes through the
 * car's damage path or through the server's kill RPC.
 */
using System.IO;
using System.Linq;
using AlvoLor.Gameplay;
using AlvoLor.Networking;
using AlvoLor.UI;
using AlvoLor.World.Damage;
using Derby.AI;
using Derby.Gameplay.GameModes.Deathmatch;
using Derby.Gameplay.GameModes.Derby;
using Derby.Progression;
using Derby.Progression.Challenges;
using Derby.UI.Menus;
using Derby.UI.Menus.RoundEnd;
using Xunit;

namespace Derby.Tests
{
    /// <summary>Score, kills and challenges of a round becoming XP, ranks and a saved profile; the anti-cheat.</summary>
    [Collection("Game")]
    public class ProgressionTests : System.IDisposable
    {
        private readonly Game game;
        private static DerbyPlayerProfile P => DerbyPlayerProfile.Instance;
        /// <summary>
        /// File of profile slot 0, which the constructor snapshots and Dispose restores.
        /// </summary>
        private static readonly string Path = PlayerProfileManager.GetProfilePath(0);
        private readonly byte[] saved;

        public ProgressionTests(Game game)
        {
            this.game = game;
            // Saving first makes the file on disk match the in-memory profile before its bytes are
            // copied.
            P.Save();
            saved = File.ReadAllBytes(Path);
        }

        public void Dispose()
        {
            File.WriteAllBytes(Path, saved);
            // Reloading after the bytes are restored brings the singleton back in line with the
            // restored file.
            DerbyPlayerProfileManager.Instance.LoadProfile(0);
        }

        /// <summary>Practice from the main menu with bots standing still; the body runs some seconds in, then the match is left.</summary>
        private void Practice(float seconds, System.Action<DerbyGameState> body)
        {
            // With AI off the bots stand still, so only the test's own hits decide kills, scores
            // and challenges.
            DerbyAiPlayer.ConVarAiEnabled.SetValue(false);
            var state = game.StartPractice();
            game.Run(seconds);
            // The finally block leaves the match and turns AI back on even when an assertion
            // inside the body fails.
            try { body(state); }
            finally { game.Leave(); DerbyAiPlayer.ConVarAiEnabled.SetValue(true); }
        }

        /// <summary>
        /// Returns the single registered challenge of type T; Single throws if there are none or
        /// several.
        /// </summary>
        private static T C<T>() where T : Challenge => ChallengeManager.Challenges.OfType<T>().Single();

        /// <summary>The instigator's car damages (by default wrecks) the receiver's through the server's damage path.</summary>
        private static void Hit(PlayerState receiver, PlayerState instigator, int damage = int.MaxValue)
        {
            var car = receiver.Controller.Pawn;
            // Damage is clamped to the car's current health, so the default of int.MaxValue
            // becomes exactly the health that is left, which wrecks the car.
            car.ApplyDamage(new DamageEvent(car, instigator.Controller.Pawn, System.Math.Min(damage, car.Health)));
        }

        [Fact]
        public void WreckingABotGivesXpFirstBloodAndARankThenTheRoundEndSavesTheProfile()
        {
            P.Level = 1;
            // Level 1 and 50 XP short of that rank's MaxXp, so a round worth at least 50 XP must
            // raise the rank to 2.
            P.Xp = DerbyPlayerProfileManager.GetRank(1).MaxXp - 50;
            var (k, d, played, completed, won, score, time, firstBlood) = (P.Kills, P.Deaths, P.MatchesPlayed,
                P.MatchesCompleted, P.MatchesWon, P.Score, P.PlayTime, C<FirstBloodChallenge>().CompletionCount);
            Practice(20, state =>
            {
                var local = (DerbyPlayerState) state.LocalPlayerState;
                int health = state.BotPlayers[0].Controller.Pawn.Health;
                Hit(state.BotPlayers[0], local, 10);
                // Together the two hits deal exactly the bot's starting health; score and round XP
                // are expected to equal that damage plus 100 once the bot is wrecked.
                Hit(state.BotPlayers[0], local);
                // The game runs half a second so the kill's effects reach the player state,
                // profile and HUD before they are read.
                game.Run(0.5f);
                var progression = state.StatsProgression;
                Assert.Equal((1, health + 100, health + 100), (local.Kills, local.Score, progression.RoundXp));
                Assert.Equal((2, 2), (P.Level, local.Level));
                Assert.True(state.DerbyHudPart.LeveledUpNotification.IsShowing);

                // Waits up to 130 seconds for the round to end and the round-end menu to open.
                game.RunUntil(() => game.ActiveMenu is RoundEndMenu, 130);
                var menu = (RoundEndMenu) game.ActiveMenu;
                Assert.Equal(string.Format(menu.RoundXpTextFormat, local.Score), menu.RoundXpText.text);
                Assert.Contains(C<FirstBloodChallenge>(), progression.CompletedChallenges.Keys);
                // The profile's score must grow by the round XP plus the challenge XP; a win
                // counts only at ranking 1.
                int xp = progression.RoundXp + progression.ChallengeXp, kills = local.Kills, deaths = local.Deaths;
                int win = ((DeathmatchGameState) state).LocalPlayerRanking == 1 ? 1 : 0;
                var rank = (P.Level, P.Xp);
                game.Leave();

                // Zeroing kills and XP in memory means the reload has to bring them back from the
                // saved file.
                P.Kills = P.Xp = 0;
                DerbyPlayerProfileManager.Instance.LoadProfile(0);
                Assert.Equal((k + kills, d + deaths, played + 1, completed + 1, won + win, score + xp, firstBlood + 1, rank),
                    (P.Kills, P.Deaths, P.MatchesPlayed, P.MatchesCompleted, P.MatchesWon, P.Score, C<FirstBloodChallenge>().CompletionCount, (P.Level, P.Xp)));
                Assert.True(P.PlayTime > time + 120);
            });
        }

        [Fact]
        public void RankingsFollowScoresTheWinnerIsShownALateWreckOpensNoDeathCamAndSecondPlaceIsNoWin()
        {
            int won = P.MatchesWon;
            Practice(3, s =>
            {
                var state = (DeathmatchGameState) s;
                // Runs to one second before the round ends, so the wreck below lands at the very
                // end of the round.
                game.Run(state.RoundEndTime - 1 - NetplayManager.Time);
                var (local, bot) = ((DerbyPlayerState) state.LocalPlayerState, (DerbyPlayerState) state.BotPlayers[2]);
                bot.NetworkScore = 400;
                local.NetworkScore = 300;
                // Rankings follow score in descending order, so the bot with 400 ranks above the
                // local player with 300.
                Assert.Equal(new[] { bot, local }, state.Rankings.Take(2));
                Hit(local, state.BotPlayers[0]);
                game.Run(3);
                Assert.Equal(string.Format(state.NotificationHud.WinnerTextFormat, bot.Name.ToRichText()), state.NotificationHud.Text.text);
                // Because the round ends right after the wreck, no death cam opens; second place
                // leaves MatchesWon unchanged.
                Assert.False(game.ActiveMenu is DeathCamMenu);
                Assert.Equal(won, P.MatchesWon);
                Assert.Equal(new Challenge[] { C<DeathmatchCompletionChallenge>(), C<SecondPlaceChallenge>() },
                    state.StatsProgression.CompletedChallenges.Keys.OrderBy(c => c.Name));
            });
        }

        [Fact]
        public void KillsFromTheServerCompleteFirstBloodKillstreakComebackAndRevengeForTheirXp()
        {
            Practice(4, state =>
            {
                var (local, bots) = (state.LocalPlayerState, state.BotPlayers);
                // The local player kills three bots in a row (first blood, three-kill streak),
                // dies three times to bot 3, then kills bot 3 (revenge and comeback).
                foreach (var (receiver, instigator) in new[] { (bots[0], local), (bots[1], local), (bots[2], local),
                    (local, bots[3]), (local, bots[3]), (local, bots[3]), (bots[3], local) })
                    state.RpcOnPlayerKilled(receiver.NumId, instigator.NumId, 0);
                var done = new Challenge[] { C<FirstBloodChallenge>(), C<ThreeKillstreakChallenge>(), C<ComebackChallenge>(), C<RevengeChallenge>() };
                Assert.Equal(done.OrderBy(c => c.Name), state.StatsProgression.CompletedChallenges.Keys.OrderBy(c => c.Name));
                // Challenge XP equals the sum of the four rewards, so each challenge is counted
                // exactly once.
                Assert.Equal(done.Sum(c => c.XpReward), state.StatsProgression.ChallengeXp);
            });
        }

        [Fact]
        public void ARestartZeroesDeathsAndAScoreJumpBeyondTheElapsedTimeCapGivesNoXpAndSavesNothing()
        {
            Practice(8, state =>
            {
                // Gives the local player a death before the restart.
                Hit(state.LocalPlayerState, state.BotPlayers[0]);
                int started = 0;
                state.OnRoundStarted += () => started++;
                DerbyGameMode.Instance.EndRound();
                DerbyGameMode.Instance.StartRound();
                // Ending and restarting the round raises OnRoundStarted once and zeroes every
                // player's deaths.
                Assert.Equal(1, started);
                Assert.All(state.Players, p => Assert.Equal(0, ((DerbyPlayerState) p).Deaths));
                int played = P.MatchesPlayed;
                game.Run(5);
                ((DerbyPlayerState) state.LocalPlayerState).NetworkScore = 500;
                Assert.Equal(0, state.StatsProgression.RoundXp);
                DerbyGameMode.Instance.EndRound();
                Assert.Equal(played, P.MatchesPlayed);
            });
        }

        [Fact]
        public void XpPastARankCarriesOverAndTheMaxRankKeepsNone()
        {
            P.Level = 1;
            P.Xp = DerbyPlayerProfileManager.GetRank(1).MaxXp - 10;
            // From 10 XP short of rank 1's MaxXp, adding 30 reaches rank 2 with the extra 20
            // carried over.
            P.Xp += 30;
            Assert.Equal((2, 20), (P.Level, P.Xp));
            int max = DerbyPlayerProfileManager.Instance.MaxLevel;
            P.Level = max - 1;
            // From the rank before the maximum, adding that rank's MaxXp plus 5 reaches the
            // maximum level and keeps no XP there.
            P.Xp += DerbyPlayerProfileManager.GetRank(max - 1).MaxXp + 5;
            Assert.Equal((max, 0), (P.Level, P.Xp));
        }
    }
}
