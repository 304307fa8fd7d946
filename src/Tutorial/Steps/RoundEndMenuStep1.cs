/*
 * Round end tutorial step that shows its message only when the local player's ranking position is
 * 1 or less. Any other position skips straight to the next step.
 */
using Derby.Gameplay.GameModes.Derby;
using Derby.UI.Menus.RoundEnd;
using AlvoLor.UI.Menus;

namespace Derby.Tutorial.Steps
{
    public class RoundEndMenuStep1 : TutorialStep
    {
        /// <inheritdoc />
        public RoundEndMenuStep1() : base("REM_1", typeof (RoundEndMenu))
        {
        }

        /// <inheritdoc />
        public override void OnEnteredContext()
        {
            var gameState = DerbyGameState.Instance;
            var ranking = gameState.GetRankingPosition((DerbyPlayerState) gameState.LocalPlayerState);

            // For example, a position of 2 advances at once without creating a message box.
            if (ranking > 1)
            {
                GoToNextStep();
                return;
            }

            // Display message box.
            var messageBox = ShowMessage();
            messageBox.OnOkClicked += GoToNextStep;
        }
    }
}
