/*
 * In-match tutorial step that shows a message box and points at the health bar and the connection
 * status image. It advances when OK is pressed.
 */
using Derby.Gameplay.GameModes.Derby;
using Derby.Gameplay.GameModes.Derby.Hud;
using AlvoLor.Core;
using AlvoLor.UI.Menus;
using UnityEngine;
using UnityEngine.UI;

namespace Derby.Tutorial.Steps
{
    public class InGameStepF1S5 : InGameStep
    {
        /// <inheritdoc />
        public InGameStepF1S5() : base("IG_F1S5")
        {
        }

        /// <inheritdoc />
        public override void OnEnteredContext()
        {
            // Create message box.
            var messageBox = ShowMessage();
            messageBox.OnOkClicked += GoToNextStep;

            // Point to the health bar and connection status indicator.
            var hudPart = DerbyGameState.Instance.DerbyHudPart;
            var rects = new RectTransform[]
            {
                hudPart.HealthBar.rectTransform, hudPart.ConnectionStatusImage.rectTransform
            };

            // Both rects are passed in one PointToObjects call, anchored to the message box
            // content.
            var tutorialPointers = TutorialManager.PointToObjects(rects, messageBox.ContentRoot);

            // Every returned pointer gets a selection frame padding of 15.
            for (var i = 0; i < tutorialPointers.Length; i++)
            {
                tutorialPointers[i].SetSelectionFramePadding(15f);
            }
        }
    }
}
