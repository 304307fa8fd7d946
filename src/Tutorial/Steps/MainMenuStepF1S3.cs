/*
 * Main menu tutorial step that shows a message box and points at the host friend match and join
 * friend match buttons. It advances when OK is pressed.
 */
using Derby.UI.Menus;
using AlvoLor.UI.Menus;
using UnityEngine.UI;

namespace Derby.Tutorial.Steps
{
    public class MainMenuStepF1S3 : TutorialStep
    {
        /// <inheritdoc />
        public MainMenuStepF1S3() : base("MM_F1S3", typeof(MainMenu))
        {
        }

        /// <inheritdoc />
        public override void OnEnteredContext()
        {
            var menu = GetMenu<MainMenu>();

            // Display message box.
            var messageBox = ShowMessage();
            messageBox.OnOkClicked += GoToNextStep;

            // Point to the host and join friend match buttons.
            var buttons = new Button[]
            {
                menu.HostFriendMatchButton, menu.JoinFriendMatchButton
            };

            // Both buttons are passed in one PointToButtons call, anchored to the message box
            // root.
            TutorialManager.PointToButtons(buttons, messageBox.BoxRoot);
        }
    }
}
