/*
 * In-match tutorial step that shows a message box and points at the HUD's contact timer bar. It
 * advances when OK is pressed.
 */
using Derby.Gameplay.GameModes.Derby;
using Derby.Gameplay.GameModes.Derby.Hud;
using AlvoLor.UI;
using AlvoLor.UI.Menus;
using UnityEngine;

namespace Derby.Tutorial.Steps
{
    public class InGameStepF1S6 : InGameStep
    {
        /// <inheritdoc />
        public InGameStepF1S6() : base("IG_F1S6")
        {
        }

        /// <inheritdoc />
        public override void OnEnteredContext()
        {
            // Create message box.
            var messageBox = ShowMessage();
            messageBox.OnOkClicked += GoToNextStep;

            // Point to the contact timer bar.
            var hudPart = DerbyGameState.Instance.DerbyHudPart;
            var rect = hudPart.ContactTimerBar.GetComponent<RectTransform>();
            // The bar's RectTransform is fetched with GetComponent, and the pointer's selection
            // frame is padded by 15.
            var tutorialPointer = TutorialManager.PointToObject(rect, messageBox.ContentRoot);
            tutorialPointer.SetSelectionFramePadding(15f);
        }
    }
}
