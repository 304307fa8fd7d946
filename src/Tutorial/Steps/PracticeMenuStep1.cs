/*
 * Host menu tutorial step that switches the menu to LAN and points at the parking lot level's
 * select button. On that click it closes the message, advances, sets the tutorial game mode and
 * starts the lobby with the chosen level.
 */
using Derby.Gameplay.GameModes.Tutorial;
using Derby.UI.Components.LevelSelect;
using Derby.UI.Menus.Multiplayer;
using AlvoLor.Gameplay.GameType;
using AlvoLor.UI.Menus;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Derby.Tutorial.Steps
{
    public class PracticeMenuStep1 : TutorialStep
    {
        /// <summary>
        /// Set in OnEnteredContext and read again in OnLevelSelected for the scene to start.
        /// </summary>
        private LevelBox levelBox;

        /// <inheritdoc />
        public PracticeMenuStep1() : base("PM_1", typeof (HostMenu))
        {
        }

        /// <inheritdoc />
        public override void OnEnteredContext()
        {
            var menu = GetMenu<HostMenu>();
            menu.Mode = HostMenu.HostMode.Lan;

            // Create a message box.
            var messageBox = ShowMessage();
            messageBox.SetOptions(MessageBox.MessageBoxOptions.AllowEveryone);

            // Target the first level selection button.
            var levelBoxes = menu.LevelSelectPanel.LevelBoxes;

            // Matches level boxes by their scene file name.
            levelBox = levelBoxes.Find(x => x.SceneInfo.FileName.Equals("ParkingLot1-Day"));

            // When no box matches, a warning is logged and the first box in the list is used
            // instead.
            if (levelBox == null)
            {
                Debug.LogWarning("Could not find parking lot level box. Picking first level box instead.");
                levelBox = levelBoxes[0];
            }

            var button = levelBox.SelectButton;
            // The pointer's callback is OnLevelSelected, and its line is hidden below.
            var tutorialPointer = TutorialManager.PointToButton(button, messageBox.ContentRoot, true, OnLevelSelected);
            tutorialPointer.ShowLine = false;
        }

        private void OnLevelSelected()
        {
            if (MessageBox != null)
            {
                MessageBox.Close();
            }

            // The step advances before the game mode is set and the lobby is started.
            GoToNextStep();

            var menu = GetMenu<HostMenu>();
            // The game mode is set before StartLobby, so the lobby starts with the tutorial mode
            // and the chosen level's scene.
            menu.GameMode = GameTypeManager.GetGameMode<TutorialGameMode>();

            // This should fire off the parking lot scene.
            menu.StartLobby(levelBox.SceneInfo);
        }
    }
}
