/*
 * Main menu tutorial step that shows a message box, points at the player profile button and
 * advances when OK is pressed.
 */
using Derby.UI.Menus;
using AlvoLor.UI.Menus;

namespace Derby.Tutorial.Steps
{
    public class MainMenuStepF1S6 : TutorialStep
    {
        /// <inheritdoc />
        public MainMenuStepF1S6() : base("MM_F1S6", typeof(MainMenu))
        {
        }

        /// <inheritdoc />
        public override void OnEnteredContext()
        {
            // The menu is fetched so the pointer can target its player profile button.
            var menu = GetMenu<MainMenu>();

            // Display message box.
            var messageBox = ShowMessage();
            messageBox.OnOkClicked += GoToNextStep;

            // Point to the player profile button.
            TutorialManager.PointToButton(menu.PlayerProfileButton, messageBox.BoxRoot);
        }
    }
}
