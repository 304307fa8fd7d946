/*
 * Tests the game's start and its console. After start the generic managers must be the Derby
 * subclasses, the main profile must be the Derby profile, and the main menu scene must be active.
 * Console lines read and set console variables, report unknown commands, and refuse cheat commands
 * unless sv_cheats is 1. Starting a match turns cheats back off. Tests that change a variable set
 * it back at their end.
 */
using AlvoLor.Audio;
using AlvoLor.Core;
using AlvoLor.Gameplay;
using AlvoLor.Input;
using AlvoLor.UI;
using Derby.Gameplay.GameModes.Derby;
using Derby.Garage;
using Derby.Input;
using Derby.Progression;
using Derby.Progression.Challenges;
using Derby.UI;
using UnityEngine.SceneManagement;
using Xunit;

namespace Derby.Tests
{
    [Collection("Game")]
    public class StartTests
    {
        private readonly Game game;

        public StartTests(Game game)
        {
            this.game = game;
        }

        [Fact]
        public void StartBringsUpTheManagersAndLoadsTheMainMenu()
        {
            Assert.IsType<DerbyMenuManager>(Manager<MenuManager>.Instance);
            Assert.IsType<DerbyUiManager>(Manager<UiManager>.Instance);
            Assert.IsType<DerbyInputManager>(Manager<InputManager>.Instance);
            Assert.NotNull(Manager<AudioManager>.Instance);
            Assert.NotNull(CarManager.Instance);
            Assert.NotNull(ChallengeManager.Instance);
            // PlayerProfile.Main and the Derby profile singleton must be the same object.
            Assert.Same(PlayerProfile.Main, DerbyPlayerProfile.Instance);
            // The current level has a rank with a positive XP ceiling.
            Assert.True(DerbyPlayerProfileManager.GetRank(DerbyPlayerProfile.Instance.Level).MaxXp > 0);
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void TypedLineSetsAndReadsAConVar()
        {
            float oldValue = 0, newValue = 0;
            // The handler records the old and new values of the next change.
            DerbyGameMode.ConVarCountdown.OnValueChanged += (o, n) => { oldValue = o; newValue = n; };

            // A bare variable name prints its value; the default here is 3.
            Assert.Contains("sv_countdown = 3", game.Console("sv_countdown"));
            game.Console("sv_countdown 5");
            Assert.Equal(5f, DerbyGameMode.ConVarCountdown.Value);
            Assert.Equal((3f, 5f), (oldValue, newValue));
            Assert.Contains("sv_countdown = 5", game.Console("sv_countdown"));
            // Restores the default so other tests see a countdown of 3.
            game.Console("sv_countdown 3");
        }

        [Fact]
        public void UnknownCommandIsReported()
        {
            Assert.Contains("Unknown command: nosuchcommand", game.Console("nosuchcommand"));
        }

        [Fact]
        public void CheatCommandsRunOnlyWithCheatsOnWhichAMatchTurnsOff()
        {
            // Before sv_cheats is set, a cheat command is refused with this message.
            Assert.Contains("listchallenges is a cheat command: set sv_cheats 1 first.", game.Console("listchallenges"));
            game.Console("sv_cheats 1");
            try
            {
                Assert.Contains(ChallengeManager.Challenges[0].Name, game.Console("listchallenges"));
                var state = game.StartPractice();
                game.RunUntil(() => state.HasCountdownEnded, 5);
                // Starting a practice match has turned cheats off again, so endround is refused
                // and the round keeps running.
                Assert.Contains("endround is a cheat command: set sv_cheats 1 first.", game.Console("endround"));
                Assert.False(state.HasRoundEnded);
            }
            finally
            {
                // Cheats are turned off and the match left even if an assertion fails.
                game.Console("sv_cheats 0");
                game.Leave();
            }
        }
    }
}
