/*
 * In-match tutorial step with no message. On entering its context it adds the tutorial bot to the
 * tutorial game mode and advances at once.
 */
using Derby.Gameplay.GameModes.Tutorial;

namespace Derby.Tutorial.Steps
{
    public class InGameStepF2S3 : InGameStep
    {
        /// <inheritdoc />
        public InGameStepF2S3() : base("IG_F2S3")
        {
        }

        /// <inheritdoc />
        public override void OnEnteredContext()
        {
            // Add bot.
            var gameMode = TutorialGameMode.Instance;
            gameMode.AddTutorialBot();

            GoToNextStep();
        }
    }
}
