/*
 * In-match tutorial step that shows a message box and points at the HUD's left and right steering
 * buttons. It advances when OK is pressed.
 */
using Derby.Gameplay.GameModes.Derby;
using Derby.Gameplay.GameModes.Derby.Hud;
using AlvoLor.UI.Menus;
using UnityEngine.UI;

namespace Derby.Tutorial.Steps
{
    public class InGameStepF1S2 : InGameStep
    {
        /// <inheritdoc />
        public InGameStepF1S2() : base("IG_F1S2")
        {
        }
        
        /// <inheritdoc />
        public override void OnEnteredContext()
        {
            // Create message box.
            var messageBox = ShowMessage();
            messageBox.OnOkClicked += GoToNextStep;

            // Point to the steering buttons.
            var hudPart = DerbyGameState.Instance.DerbyHudPart;
            // Both steering buttons go to PointToButtons in one call, anchored to the message box
            // content.
            var pointers = TutorialManager.PointToButtons(new []
            {
                hudPart.LeftButton,
                hudPart.RightButton
            }, messageBox.ContentRoot);

            // Turns off the line on every returned pointer.
            foreach (var pointer in pointers)
            {
                pointer.ShowLine = false;
            }
        }
    }
}
