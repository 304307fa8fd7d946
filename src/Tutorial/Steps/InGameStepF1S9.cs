/*
 * In-match tutorial step that shows a message box and points at the minimap. It advances when OK
 * is pressed.
 */
using Derby.Gameplay.GameModes.Derby;
using Derby.Gameplay.GameModes.Derby.Hud;
using AlvoLor.UI;
using AlvoLor.UI.Menus;
using UnityEngine;

namespace Derby.Tutorial.Steps
{
    public class InGameStepF1S9 : InGameStep
    {
        /// <inheritdoc />
        public InGameStepF1S9() : base("IG_F1S9")
        {
        }

        /// <inheritdoc />
        public override void OnEnteredContext()
        {
            // Create message box.
            var messageBox = ShowMessage();
            messageBox.OnOkClicked += GoToNextStep;

            // Point to the minimap.
            var hudPart = DerbyGameState.Instance.DerbyHudPart;
            var pointer = TutorialManager.PointToObject(hudPart.Minimap.RectTransform, messageBox.ContentRoot);
            // The selection frame is padded by 15 and the pointer's line is turned off.
            pointer.SetSelectionFramePadding(15f);
            pointer.ShowLine = false;
        }
    }
}
