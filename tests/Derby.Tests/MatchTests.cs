/*
 * Starts a practice match through the shared Game fixture and checks how it is filled: six
 * players, five of them bots with the coloured "[BOT]" prefix, a local host named "Tester", and a
 * separate spawn for each pawn. The finally block leaves the match, so the next test in the
 * collection starts outside it.
 */
using System.Linq;
using Derby.Gameplay.GameModes.Deathmatch;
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

        [Fact]
        public void PracticeHostFillsBotsWithNumberedPlayersOnDistinctSpawns()
        {
            var state = game.StartPractice();
            try
            {
                Assert.IsType<DeathmatchGameState>(state);
                Assert.Equal(6, state.Players.Count);
                // Ids are sorted first, so the order of Players does not matter; exactly 1 to 6
                // means no gaps and no repeats.
                Assert.Equal(new uint[] { 1, 2, 3, 4, 5, 6 }, state.Players.Select(p => p.NumId.Value).OrderBy(v => v));
                Assert.Equal(5, state.BotPlayers.Count(p => p.Name.StartsWith("^orange^[BOT]^white^ ")));
                var local = state.LocalPlayerState;
                Assert.True(local.HasFinishedJoining && local.IsHost && local.Name == "Tester");
                Assert.Same(local, local.Controller.Player);
                Assert.True(state.HasRoundStarted);
                // Six distinct positions for six players means no two pawns share a spawn point.
                Assert.Equal(6, state.Players.Select(p => p.Controller.Pawn.Transform.position).Distinct().Count());
            }
            finally
            {
                game.Leave();
            }
        }
    }
}
