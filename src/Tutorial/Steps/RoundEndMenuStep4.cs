/*
 * Deathmatch result tutorial step that shows a message box, points at the result menu's main box
 * and advances when OK is pressed.
 */
using Derby.Gameplay.GameModes.Deathmatch.Menus;
using AlvoLor.UI.Menus;

namespace Derby.Tutorial.Steps
{
    public class RoundEndMenuStep4 : TutorialStep
    {
        /// <inheritdoc />
        public RoundEndMenuStep4() : base("REM_4", typeof (DeathmatchResultMenu))
        {
        }

        /// <inheritdoc />
        public override void OnEnteredContext()
        {
            var menu = GetMenu<DeathmatchResultMenu>();

            // Display message box.
            var messageBox = ShowMessage();
            messageBox.OnOkClicked += GoToNextStep;

            // The pointer is anchored to the message box content.
            TutorialManager.PointToObject(menu.MainBox, messageBox.ContentRoot);
        }
    }
}
