/*
 * In-match tutorial step that shows a message box and points at the time left text and the ranking
 * position text. It advances when OK is pressed.
 */
using Derby.Gameplay.GameModes.Derby;
using Derby.Gameplay.GameModes.Derby.Hud;
using AlvoLor.UI;
using AlvoLor.UI.Menus;
using UnityEngine;

namespace Derby.Tutorial.Steps
{
    public class InGameStepF1S7 : InGameStep
    {
        /// <inheritdoc />
        public InGameStepF1S7() : base("IG_F1S7")
        {
        }

        /// <inheritdoc />
        public override void OnEnteredContext()
        {
            // Create message box.
            var messageBox = ShowMessage();
            messageBox.OnOkClicked += GoToNextStep;

            // Point to the time left and ranking position texts.
            var hudPart = DerbyGameState.Instance.DerbyHudPart;
            // Both texts are components, so each RectTransform is fetched with GetComponent before
            // the two are passed to PointToObjects together.
            var rects = new RectTransform[]
            {
                hudPart.TimeLeftText.GetComponent<RectTransform>(), hudPart.RankingPositionText.GetComponent<RectTransform>()
            };

            var tutorialPointers = TutorialManager.PointToObjects(rects, messageBox.ContentRoot);

            // Every returned pointer gets a selection frame padding of 15.
            for (var i = 0; i < tutorialPointers.Length; i++)
            {
                tutorialPointers[i].SetSelectionFramePadding(15f);
            }
        }
    }
}
