/*
 * In-match tutorial step that shows a message box and points at the HUD's pause button. It
 * advances when OK is pressed.
 */
using Derby.Gameplay.GameModes.Derby;
using Derby.Gameplay.GameModes.Derby.Hud;
using AlvoLor.UI;
using AlvoLor.UI.Menus;
using UnityEngine;

namespace Derby.Tutorial.Steps
{
    public class InGameStepF1S8 : InGameStep
    {
        /// <inheritdoc />
        public InGameStepF1S8() : base("IG_F1S8")
        {
        }

        /// <inheritdoc />
        public override void OnEnteredContext()
        {
            // Create message box.
            var messageBox = ShowMessage();
            messageBox.OnOkClicked += GoToNextStep;

            // Point to the pause button.
            var hudPart = DerbyGameState.Instance.DerbyHudPart;
            var pointer = TutorialManager.PointToButton(hudPart.PauseButton, messageBox.ContentRoot);
            // The pause button pointer's selection frame is padded by 15.
            pointer.SetSelectionFramePadding(15f);
        }
    }
}
