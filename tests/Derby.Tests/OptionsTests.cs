/*
 * Checks the options menu. Choices made in one host run must be there at the next start; tilt
 * steering and its sensitivity must drive the motion input and be saved on close. It also covers
 * the frame-limiter question, the audio sliders and toggles, and the restore-purchases box. The
 * in-process tests undo their changes, such as toggling the input method back, keeping the limiter
 * checked and effects at full, because the shared fixture carries them into later tests.
 */
using System.IO;
using AlvoLor.Audio;
using AlvoLor.Graphics;
using AlvoLor.UI.Menus;
using Derby.Input;
using Derby.Progression;
using Derby.UI.Menus;
using UnityEngine.UI;
using Xunit;

namespace Derby.Tests
{
    [Collection("Game")]
    public class OptionsTests
    {
        private readonly Game game;

        public OptionsTests(Game game)
        {
            this.game = game;
        }

        [Fact]
        public void OptionsChosenFromTheMainMenuAreKeptAtTheNextStart()
        {
            var data = Directory.CreateTempSubdirectory("derby-host").FullName;
            // The first run switches the input method, toggles music, unchecks the frame limiter
            // and confirms with Yes, then closes the menu with Back.
            Host.Run(data, "click StartButton", "type NameInputField Alice", "click ConfirmButton", "wait 1", "click No", "wait 1",
                "click OptionsButton", "click ToggleInputMethodButton", "click MusicToggler", "click FramerateLimiterCheckbox",
                "click Yes", "click BackButton");

            var second = Host.Run(data, "click StartButton", "wait 1", "click OptionsButton", "wait 0.1");
            // LastIndexOf checks only the last listing of the options menu, the one taken after
            // the short wait.
            var options = second.Substring(second.LastIndexOf("== OptionsMenu =="));
            Assert.Contains("[ToggleInputMethodButton: Tilt]", options);
            // Carriage returns are removed so the check holds with either line ending. Music reads
            // 0% after its toggle, and effects stay at 100%.
            Assert.Contains("Music\n  0%\n  Sound effects\n  100%", options.Replace("\r", ""));
            Assert.Contains("[FramerateLimiterCheckbox]", options);
        }

        [Fact]
        public void SteeringAndSensitivityDriveTheTiltInputAndAreSavedOnClose()
        {
            game.Show<MainMenu>();
            game.Click("OptionsButton");
            var motion = DerbyInputManager.Instance.MotionInputProcessor;
            game.Click("ToggleInputMethodButton");
            // Switching the input method once turns on tilt steering.
            Assert.True(motion.IsAccelerometerEnabled);
            Assert.Equal("Tilt", Game.Find<Text>("InputMethodNameText").text);

            // Expected readings: slider value 1.5 shows "100%"; 0.75 shows "75%" and sets
            // AccelerometerMaxAngleX to 30, to three decimal places.
            Game.Find<Slider>("AccelerometerSensitivitySlider").value = 1.5f;
            Assert.Equal("100%", Game.Find<Text>("AccelerometerSensitivityText").text);
            Game.Find<Slider>("AccelerometerSensitivitySlider").value = 0.75f;
            Assert.Equal(30f, motion.AccelerometerMaxAngleX, 3);
            Assert.Equal("75%", Game.Find<Text>("AccelerometerSensitivityText").text);
            game.Click("BackButton");

            var profile = DerbyPlayerProfile.Instance;
            // The in-memory value is zeroed before reloading, so getting 0.75 back shows that Back
            // saved it.
            profile.AccelerometerSensitivity = 0f;
            DerbyPlayerProfileManager.Instance.LoadProfile(profile.Index);
            Assert.Equal(0.75f, profile.AccelerometerSensitivity, 3);
            Assert.Equal(SteerInputMode.Accelerometer, profile.SteerInputMode);

            game.Click("OptionsButton");
            // Switching again turns tilt off and leaves the fixture as it was.
            game.Click("ToggleInputMethodButton");
            Assert.False(motion.IsAccelerometerEnabled);
            game.Click("BackButton");
        }

        [Fact]
        public void UncheckingTheFrameLimiterAsksAndOnlyYesUnlocks()
        {
            game.Show<OptionsMenu>();
            game.Click("FramerateLimiterCheckbox");
            Assert.Equal("Frame limiter", ((MessageBox) game.ActiveMenu).Title);
            // No keeps the limit at 30 FPS and leaves the check mark.
            game.Click("No");
            Assert.Equal(30, GraphicsManager.MaxFps);
            Assert.NotNull(Game.Find<Text>("CheckMark"));

            game.Click("FramerateLimiterCheckbox");
            game.Click("Yes");
            // Yes unlocks 60 FPS and removes the check mark.
            Assert.Equal(60, GraphicsManager.MaxFps);
            Assert.Null(Game.Find<Text>("CheckMark"));

            game.Click("FramerateLimiterCheckbox");
            // Checking the box again asks nothing and goes back to 30 FPS.
            Assert.IsType<OptionsMenu>(game.ActiveMenu);
            Assert.Equal(30, GraphicsManager.MaxFps);
        }

        [Fact]
        public void AudioControlsSetTheirOwnCategoryAndRestoreAnswersFailed()
        {
            game.Show<OptionsMenu>();
            Game.Find<Slider>("EffectsSlider").value = 0.25f;
            // The effects slider changes only the Effects volume; Music stays at 1.
            Assert.Equal(0.25f, AudioManager.GetVolume(AudioCategory.Effects), 3);
            Assert.Equal(1f, AudioManager.GetVolume(AudioCategory.Music));
            Assert.Equal("25%", Game.Find<Slider>("EffectsSlider").GetComponentInChildren<Text>().text);

            game.Click("EffectsToggler");
            // The toggler mutes effects to 0.
            Assert.Equal(0f, AudioManager.GetVolume(AudioCategory.Effects));
            game.Click("EffectsToggler");
            // A second click brings the slider back to full, not to the earlier 0.25.
            Assert.Equal(1f, Game.Find<Slider>("EffectsSlider").normalizedValue);

            game.Click("RestorePurchasesButton");
            // Restoring purchases fails here, and OK returns to the options menu.
            Assert.Equal("Restore failed", ((MessageBox) game.ActiveMenu).Title);
            game.Click("OK");
            Assert.IsType<OptionsMenu>(game.ActiveMenu);
        }
    }
}
