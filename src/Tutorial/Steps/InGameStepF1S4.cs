/*
 * In-match tutorial step that shows a message box and points at the nitro button and the nitro
 * bar. It advances when OK is pressed.
 */
using Derby.Gameplay.GameModes.Derby;
using Derby.Gameplay.GameModes.Derby.Hud;
using AlvoLor.UI.Menus;
using UnityEngine;
using UnityEngine.UI;

namespace Derby.Tutorial.Steps
{
    public class InGameStepF1S4 : InGameStep
    {
        /// <inheritdoc />
        public InGameStepF1S4() : base("IG_F1S4")
        {
        }

        /// <inheritdoc />
        public override void OnEnteredContext()
        {
            // Create message box.
            var messageBox = ShowMessage();
            messageBox.OnOkClicked += GoToNextStep;

            // Point to the nitro button and bar.
            var hudPart = DerbyGameState.Instance.DerbyHudPart;
            // The button's RectTransform comes from GetComponent, while the bar image exposes its
            // rectTransform directly.
            var rects = new RectTransform[]
            {
                hudPart.NitroButton.GetComponent<RectTransform>(), hudPart.NitroBarImage.rectTransform
            };

            TutorialManager.PointToObjects(rects, messageBox.ContentRoot);
        }
    }
}
