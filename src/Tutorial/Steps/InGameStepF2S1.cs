/*
 * In-match tutorial step that only shows its message box and advances when OK is pressed.
 */
using AlvoLor.UI.Menus;

namespace Derby.Tutorial.Steps
{
    public class InGameStepF2S1 : InGameStep
    {
        /// <inheritdoc />
        public InGameStepF2S1() : base("IG_F2S1")
        {
        }
        
        /// <inheritdoc />
        public override void OnEnteredContext()
        {
            var messageBox = ShowMessage();
            messageBox.OnOkClicked += GoToNextStep;
        }
    }
}
