using System.Linq;
using AlvoLor.Gameplay.GameType;
using AlvoLor.Networking;
using Derby.Gameplay;
using Derby.Gameplay.GameModes.Deathmatch;
using Derby.Gameplay.GameModes.Derby;
using UnityEngine.SceneManagement;
using Xunit;

namespace Derby.Tests
{
    [Collection("Game")]
    public class MatchTests
    {
        private readonly Game game;

        public MatchTests(Game game)
        {
            this.game = game;
        }

        private void StartPractice()
        {
            var settings = ServerSettings.GetDefault();
            settings.Name = "Tester";
            settings.GameMode = GameTypeManager.GetGameMode<DeathmatchGameMode>();
            settings.Scene = "ParkingLot1-Day";
            DerbyGameMode.BotCount = -1;
            NetplayManager.StartHost(settings);
            game.Run(1);
        }

        private void Leave()
        {
            NetplayManager.Disconnect();
            game.Run(1);
        }

        [Fact]
        public void PracticeHostFillsBotsWithNumberedPlayersOnDistinctSpawns()
        {
            StartPractice();
            try
            {
                var state = DerbyGameState.Instance;
                Assert.Equal("ParkingLot1-Day", SceneManager.GetActiveScene().name);
                Assert.IsType<DeathmatchGameState>(state);
                Assert.Equal(6, state.Players.Count);
                Assert.Equal(new uint[] { 1, 2, 3, 4, 5, 6 }, state.Players.Select(p => p.NumId.Value).OrderBy(v => v));
                Assert.Equal(5, state.BotPlayers.Count(p => p.Name.StartsWith("^orange^[BOT]^white^ ")));
                var local = state.LocalPlayerState;
                Assert.True(local.HasFinishedJoining && local.IsHost && local.Name == "Tester");
                Assert.Same(local, local.Controller.Player);
                Assert.True(state.HasRoundStarted);
                Assert.Equal(6, state.Players.Select(p => p.Controller.Pawn.Transform.position).Distinct().Count());
            }
            finally
            {
                Leave();
            }
        }

        [Fact]
        public void RestartRunsTheRoundStartHookAgainAndWrecksReachTheHostsClient()
        {
            StartPractice();
            try
            {
                var state = DerbyGameState.Instance;
                int started = 0;
                PlayerState killed = null;
                state.OnRoundStarted += () => started++;
                state.OnPlayerKilledEvent += (receiver, instigator, flags) => killed = receiver;

                DerbyGameMode.Instance.EndRound();
                DerbyGameMode.Instance.StartRound();
                Assert.Equal(1, started);
                Assert.True(state.HasRoundStarted && !state.HasRoundEnded);

                game.Run(4);
                var bot = (DerbyPlayerState) state.BotPlayers[0];
                bot.Controller.Pawn.Die();
                Assert.Same(bot, killed);
                Assert.Equal(1, bot.Deaths);
            }
            finally
            {
                Leave();
            }
        }
    }
}
