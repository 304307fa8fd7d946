/*
 * In-match tutorial step that shows its message box and advances when OK is pressed.
 */
using AlvoLor.UI.Menus;

namespace Derby.Tutorial.Steps
{
    public class InGameStepF2S2 : InGameStep
    {
        /// <inheritdoc />
        public InGameStepF2S2() : base("IG_F2S2")
        {
        }
        
        /// <inheritdoc />
        public override void OnEnteredContext()
        {
            var messageBox = ShowMessage();
            messageBox.OnOkClicked += GoToNextStep;
            // Relabels the first message box button as "Play".
            messageBox.Buttons[0].Text.text = "Play";
        }
    }
}
