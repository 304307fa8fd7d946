/*
 * Tests the tutorial. The first test scripts a whole first launch on a fresh host data directory
 * and checks that the expected messages appear in order in the output, then starts the host again
 * on the same data to show the tutorial is skipped. The other tests work in-process through
 * console commands. Level and XP are captured when the test object is created, and Dispose leaves
 * any match, stops the tutorial, marks it finished and restores them.
 */
using System.IO;
using System.Linq;
using AlvoLor.UI;
using AlvoLor.UI.Menus;
using AlvoLor.World.Damage;
using Derby.Garage.UI.Menus;
using Derby.Gameplay.GameModes.Tutorial;
using Derby.Progression;
using Derby.Tutorial;
using Derby.UI.Menus;
using UnityEngine;
using Xunit;

namespace Derby.Tests
{
    /// <summary>The tutorial: first launch to its end on the host, then its rules in-process.</summary>
    [Collection("Game")]
    public class TutorialTests : System.IDisposable
    {
        private readonly Game game;
        /// <summary>
        /// Captured at construction so that XP earned in a tutorial match is undone in Dispose.
        /// </summary>
        private readonly (int, int) levelAndXp = (DerbyPlayerProfile.Instance.Level, DerbyPlayerProfile.Instance.Xp);

        public TutorialTests(Game game)
        {
            this.game = game;
        }

        public void Dispose()
        {
            game.Leave();
            TutorialManager.StopTutorial();
            // Marks the tutorial finished so later starts in other tests skip it.
            PlayerPrefs.SetInt("HasFinishedTutorial", 1);
            (DerbyPlayerProfile.Instance.Level, DerbyPlayerProfile.Instance.Xp) = levelAndXp;
        }

        /// <summary>
        /// Each click is followed by a one-second wait and the pair is repeated; for example,
        /// Click("Next", 2) gives "click Next", "wait 1", "click Next", "wait 1".
        /// </summary>
        private static string[] Click(string button, int times = 1) =>
            Enumerable.Repeat(new[] { "click " + button, "wait 1" }, times).SelectMany(l => l).ToArray();

        [Fact]
        public void FirstLaunchAsksByNameYesWalksEveryStepThroughTheMatchAndTheNextStartSkipsIt()
        {
            // A new temporary directory holds no saved data, so the host treats the start as a
            // first launch.
            var data = Directory.CreateTempSubdirectory("derby-host").FullName;
            // A pointer that takes the click covers its button with OverlayButton; Play starts the bot, whose first wreck ends the round.
            var first = Host.Run(data, new[] { "click StartButton", "type NameInputField Alice", "click ConfirmButton", "wait 1" }
                .Concat(Click("Yes")).Concat(Click("Next", 5)).Concat(Click("GarageButton")).Concat(Click("Next"))
                .Concat(Click("OverlayButton", 2)).Concat(Click("Next")).Concat(Click("OverlayButton", 3))
                .Concat(Click("Next", 10)).Concat(Click("Play")).Append("wait 60")
                .Concat(Click("Next", 5)).Concat(Click("OverlayButton", 2)).ToArray());
            int at = 0;
            foreach (var text in new[] { "Tutorial started.", "Welcome, Alice! Would you like to play the tutorial?", "Press Garage.",
                         "This is the garage.", "Press Back", "Choose the Parking Lot", "Welcome to the arena!",
                         "Hold the left and right buttons", "The minimap", "[YesButton: Play]", "Round ended on GameState.",
                         "Every match gives you experience.", "Here are the scores", "Press Quit", "You are ready!",
                         "Tutorial stopped." })
            {
                // Each search starts where the previous text was found, so the texts must appear
                // in this order.
                at = first.IndexOf(text, at);
                Assert.True(at >= 0, "Missing after the previous: " + text);
            }
            // No exception may be logged before the last expected message.
            Assert.DoesNotContain("Exception", first.Substring(0, at));

            // A second start on the same data goes straight to the main menu without the tutorial.
            var second = Host.Run(data, "click StartButton", "wait 1");
            Assert.Contains("== MainMenu ==", second);
            Assert.DoesNotContain("Tutorial", second);
        }

        [Fact]
        public void NoStopsTheTutorialRestoresTheNewsFeedAndMarksItFinished()
        {
            var menu = game.Show<MainMenu>();
            // Clearing the flag lets tutorial_start show the opening prompt.
            PlayerPrefs.SetInt("HasFinishedTutorial", 0);
            game.Console("tutorial_start");
            game.Run(1);
            Assert.Contains("Welcome, Tester!", Assert.IsType<MessageBox>(game.ActiveMenu).Text);
            // While the prompt is up, the news feed is hidden and the back button does not close
            // menus; answering No must restore both.
            Assert.False(menu.NewsFeedScrollRect.gameObject.activeSelf || MenuManager.UseBackButtonToClose);
            game.Click("No");
            Assert.False(TutorialManager.IsTutorialInProgress);
            Assert.Equal(1, PlayerPrefs.GetInt("HasFinishedTutorial"));
            Assert.True(menu.NewsFeedScrollRect.gameObject.activeSelf && MenuManager.UseBackButtonToClose);
            Assert.Same(menu, game.ActiveMenu);
        }

        [Fact]
        public void TutorialStepJumpsToTheStepAndOpensItsMenuAndAnUnknownIdIsRefused()
        {
            game.Show<MainMenu>();
            // An unknown step id is reported and no tutorial starts.
            Assert.Contains("Could not find step \"GM_9\".", game.Console("tutorial_step GM_9"));
            Assert.False(TutorialManager.IsTutorialInProgress);
            game.Console("tutorial_step GM_1");
            game.Run(1);
            Assert.Equal("GM_1", TutorialManager.Step.Id);
            Assert.Equal("This is the garage. Here you pick your car.", Assert.IsType<MessageBox>(game.ActiveMenu).Text);
            // Step GM_1 opens the garage behind its message box, and the garage stays active after
            // the tutorial stops.
            Assert.NotNull(Object.FindObjectOfType<GarageMenu>());
            TutorialManager.StopTutorial();
            game.Run(1);
            Assert.IsType<GarageMenu>(game.ActiveMenu);
            game.Click("BackButton");
            Assert.IsType<MainMenu>(game.ActiveMenu);
        }

        [Fact]
        public void TheTutorialMatchHasNoTimeLimitAndEndsAtTheFirstWreckOfItsWeakBot()
        {
            game.Show<MainMenu>();
            game.Console("tutorial_step IG_F2S3");
            // Steps the engine for up to five seconds until the tutorial mode has spawned its bot;
            // the null-conditional covers the time before the mode exists.
            for (float end = Time.time + 5; TutorialGameMode.Instance?.TutorialBot == null && Time.time < end;) EngineHost.Step();
            game.Run(0.5f);
            var mode = TutorialGameMode.Instance;
            var bot = mode.TutorialBot.Controller.Pawn;
            Assert.Equal("REM_1", TutorialManager.Step.Id);
            // The tutorial match has two players, a bot with 25 health and no time limit.
            Assert.Equal((2, 25, false), (mode.Players.Count, bot.Health, mode.HasTimeLimit));
            Assert.True(mode.IsRoundInProgress);
            // Damage equal to the bot's health wrecks it, which ends the round at once; four
            // seconds later the win message is shown.
            bot.ApplyDamage(new DamageEvent(bot, TutorialGameState.Instance.LocalPlayerState.Controller.Pawn, bot.Health));
            Assert.True(mode.HasRoundEnded);
            game.Run(4);
            Assert.Equal("Well done, you won the round!", Assert.IsType<MessageBox>(game.ActiveMenu).Text);
        }
    }
}
