/*
 * Main menu tutorial step that shows a message box, points at the online match button and advances
 * when OK is pressed.
 */
using Derby.UI.Menus;
using AlvoLor.UI.Menus;

namespace Derby.Tutorial.Steps
{
    public class MainMenuStepF1S2 : TutorialStep
    {
        /// <inheritdoc />
        public MainMenuStepF1S2() : base("MM_F1S2", typeof(MainMenu))
        {
        }

        /// <inheritdoc />
        public override void OnEnteredContext()
        {
            // The menu is fetched so the pointer can target its online match button.
            var menu = GetMenu<MainMenu>();

            // Display message box.
            var messageBox = ShowMessage();
            messageBox.OnOkClicked += GoToNextStep;

            // Point to the online match button.
            TutorialManager.PointToButton(menu.OnlineMatchButton, messageBox.BoxRoot);
        }
    }
}
