/*
 * Checks car choice in the garage in two ways. One fact runs the host program twice as separate
 * processes on a new data folder and reads what they print, which shows a selection outlasting a
 * restart. The other drives the shared in-process Game through the garage: it checks the camera
 * animators, button states and stat bars that compare the browsed car with the saved one, and that
 * Back keeps the saved car. Because the fixture is shared, that fact starts from Show<MainMenu> so
 * menus left open by earlier facts do not matter.
 */
using System.IO;
using Derby.Garage.UI;
using Derby.Garage.UI.Menus;
using Derby.Progression;
using Derby.UI;
using Derby.UI.Menus;
using UnityEngine;
using Xunit;

namespace Derby.Tests
{
    [Collection("Game")]
    public class GarageTests
    {
        private readonly Game game;

        public GarageTests(Game game)
        {
            this.game = game;
        }

        [Fact]
        public void TheCarSelectedInTheGarageIsTheCarOfTheNextStart()
        {
            var data = Directory.CreateTempSubdirectory("derby-host").FullName;
            // The first run enters a new player name; the waits give the garage time to switch
            // cars before selecting and leaving.
            var first = Host.Run(data, "click StartButton", "type NameInputField Alice", "click ConfirmButton", "click No",
                "click GarageButton", "click NextButton", "wait 1", "click SelectCarButton", "wait 1", "click BackButton");
            // The host's printed output must include the selection message.
            Assert.Contains("Muscle Car SELECTED!", first);

            // No name is typed this time, so the run relies on the player that the first run saved
            // in the same folder.
            var second = Host.Run(data, "click StartButton", "click GarageButton", "wait 2");
            // The last garage dump is taken, so an earlier screen cannot match after the wait.
            var garage = second.Substring(second.LastIndexOf("== GarageMenu =="));
            // Carriage returns are dropped so that Windows line endings still match the "\n" in
            // the expected text.
            Assert.Contains("Muscle Car\n  SELECTED", garage.Replace("\r", ""));
            // With the shown car already selected, the select button is absent from the dump.
            Assert.DoesNotContain("SelectCarButton", garage);
        }

        [Fact]
        public void BrowsingShowsTheCarComparedWithTheSavedOneAndBackPutsTheSavedCarBack()
        {
            var manager = MainMenuManager.Instance;
            game.Show<MainMenu>();
            var saved = DerbyPlayerProfile.Instance.SelectedCar;
            // The host fact uses its own data folder and process, so it cannot change this
            // process's saved car.
            Assert.Equal("compact", saved.Id);
            Assert.Same(manager.MainMenuCameraAnimator, manager.MenuCameraAnimator);

            game.Click("GarageButton");
            Assert.IsType<GarageMenu>(game.ActiveMenu);
            Assert.Same(manager.GarageMenuCameraAnimator, manager.MenuCameraAnimator);
            Assert.False(manager.MainMenuCameraAnimator.gameObject.activeSelf);
            Assert.True(Camera.main.GetComponent<Animation>().IsPlaying("GarageOrbit"));
            // On the first car, Previous and Select are both disabled; Select is disabled because
            // that car is the saved one.
            Assert.False(Button("PreviousButton").interactable);
            Assert.False(Button("SelectCarButton").interactable);

            game.Run(2);
            game.Click("NextButton");
            game.Run(2);
            Assert.Equal("muscle", MainMenuManager.CarInstance.Id);
            // Select becomes available once the shown car differs from the saved one.
            Assert.True(Button("SelectCarButton").interactable);
            var stats = ((GarageMenu) game.ActiveMenu).CarStatsPanel;
            Assert.Equal("Muscle Car", stats.CarNameText.text);
            Assert.Equal("$0", stats.CarPriceText.text);
            // Acceleration: the saved car rates 0.8, the browsed one 0.7, so the bar shrinks to 0.7 over a red 0.8.
            var acceleration = Bar(stats, "Acceleration");
            Assert.Equal(0.7f, acceleration.RatingBar.fillAmount, 2);
            Assert.Equal(0.8f, acceleration.RatingBarBackground.fillAmount, 2);
            Assert.Equal(Color.red, acceleration.RatingBarBackground.color);
            // The text gives the saved car's 0.8, then 0.7 minus 0.8 as a red delta.
            Assert.Equal("0.8  <color=red>-0.1</color>", acceleration.RatingText.text);
            // Top speed: 0.6 against 0.9, the bar stays at 0.6 and a green background reaches 0.9.
            var topSpeed = Bar(stats, "Top-Speed");
            Assert.Equal(0.6f, topSpeed.RatingBar.fillAmount, 2);
            Assert.Equal(0.9f, topSpeed.RatingBarBackground.fillAmount, 2);
            Assert.Equal(Color.green, topSpeed.RatingBarBackground.color);

            game.Click("NextButton");
            Assert.Equal("pickup", MainMenuManager.CarInstance.Id);
            // The order is compact, muscle, pickup, and Next is disabled on the last car.
            Assert.False(Button("NextButton").interactable);

            game.Click("BackButton");
            Assert.IsType<MainMenu>(game.ActiveMenu);
            // Back does not save: the profile still holds the same car object as before browsing.
            Assert.Same(saved, DerbyPlayerProfile.Instance.SelectedCar);
            Assert.Equal("compact", MainMenuManager.CarInstance.Id);
            Assert.Same(manager.MainMenuCameraAnimator, manager.MenuCameraAnimator);
            Assert.False(manager.GarageMenuCameraAnimator.gameObject.activeSelf);
        }

        private static UnityEngine.UI.Button Button(string name) => Game.Find<UnityEngine.UI.Button>(name);

        /// <summary>
        /// A null result for an unknown label fails the caller with a null reference rather than
        /// here.
        /// </summary>
        private static CarStatBar Bar(CarStatsPanel stats, string name)
        {
            foreach (var bar in stats.GetComponentsInChildren<CarStatBar>())
                if (bar.StatNameText.text == name)
                    return bar;
            return null;
        }
    }
}
