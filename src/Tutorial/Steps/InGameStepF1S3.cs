/*
 * In-match tutorial step that shows a message box and points at the HUD's backward and forward
 * gear buttons. It advances when OK is pressed.
 */
using Derby.Gameplay.GameModes.Derby;
using Derby.Gameplay.GameModes.Derby.Hud;
using AlvoLor.UI.Menus;

namespace Derby.Tutorial.Steps
{
    public class InGameStepF1S3 : InGameStep
    {
        /// <inheritdoc />
        public InGameStepF1S3() : base("IG_F1S3")
        {
        }

        /// <inheritdoc />
        public override void OnEnteredContext()
        {
            // Create message box.
            var messageBox = ShowMessage();
            messageBox.OnOkClicked += GoToNextStep;

            // Point to the gear buttons.
            var hudPart = DerbyGameState.Instance.DerbyHudPart;
            // Both gear buttons go to PointToButtons in one call, anchored to the message box
            // content.
            var pointers = TutorialManager.PointToButtons(new []
            {
                hudPart.BackwardButton,
                hudPart.ForwardButton
            }, messageBox.ContentRoot);

            // Turns off the line on every returned pointer.
            foreach (var pointer in pointers)
            {
                pointer.ShowLine = false;
            }
        }
    }
}
