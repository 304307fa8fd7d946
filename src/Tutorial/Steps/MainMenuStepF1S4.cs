/*
 * Main menu tutorial step that shows a message box, points at the practice button and advances
 * when OK is pressed.
 */
using Derby.UI.Menus;
using AlvoLor.UI.Menus;
using UnityEngine.EventSystems;

namespace Derby.Tutorial.Steps
{
    public class MainMenuStepF1S4 : TutorialStep
    {
        /// <inheritdoc />
        public MainMenuStepF1S4() : base("MM_F1S4", typeof(MainMenu))
        {
        }

        /// <inheritdoc />
        public override void OnEnteredContext()
        {
            var menu = GetMenu<MainMenu>();

            // Display message box.
            var messageBox = ShowMessage();
            messageBox.OnOkClicked += GoToNextStep;
            // The pointer is anchored to the message box root.
            TutorialManager.PointToButton(menu.PracticeButton, messageBox.BoxRoot);
        }
    }
}
