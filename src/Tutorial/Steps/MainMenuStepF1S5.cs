/*
 * Main menu tutorial step that shows a message box, points at the garage button and advances when
 * OK is pressed.
 */
using Derby.UI.Menus;
using AlvoLor.UI.Menus;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Derby.Tutorial.Steps
{
    public class MainMenuStepF1S5 : TutorialStep
    {
        /// <inheritdoc />
        public MainMenuStepF1S5() : base("MM_F1S5", typeof(MainMenu))
        {
        }

        /// <inheritdoc />
        public override void OnEnteredContext()
        {
            var menu = GetMenu<MainMenu>();

            // Display message box.
            var messageBox = ShowMessage();
            messageBox.OnOkClicked += GoToNextStep;

            // Point to the garage button.
            TutorialManager.PointToButton(menu.GarageButton, messageBox.BoxRoot);
        }
    }
}
