/*
 * Deathmatch result tutorial step that only shows its message box and advances when OK is pressed.
 */
using Derby.Gameplay.GameModes.Deathmatch.Menus;
using AlvoLor.UI.Menus;

namespace Derby.Tutorial.Steps
{
    public class RoundEndMenuStep5 : TutorialStep
    {
        /// <inheritdoc />
        public RoundEndMenuStep5() : base("REM_5", typeof (DeathmatchResultMenu))
        {
        }

        /// <inheritdoc />
        public override void OnEnteredContext()
        {
            // Display message box.
            var messageBox = ShowMessage();
            messageBox.OnOkClicked += GoToNextStep;
        }
    }
}
