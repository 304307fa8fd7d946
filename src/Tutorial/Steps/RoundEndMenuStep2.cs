/*
 * Round end tutorial step that shows a message box, points at the level progression box and
 * advances when OK is pressed.
 */
using Derby.UI.Menus.RoundEnd;
using AlvoLor.UI.Menus;

namespace Derby.Tutorial.Steps
{
    public class RoundEndMenuStep2 : TutorialStep
    {
        /// <inheritdoc />
        public RoundEndMenuStep2() : base("REM_2", typeof (RoundEndMenu))
        {
        }

        /// <inheritdoc />
        public override void OnEnteredContext()
        {
            var menu = GetMenu<RoundEndMenu>();

            // Display message box.
            var messageBox = ShowMessage();
            messageBox.OnOkClicked += GoToNextStep;

            // The pointer is anchored to the message box content.
            TutorialManager.PointToObject(menu.LevelProgressionBox, messageBox.ContentRoot);
        }
    }
}
