/*
 * Round end tutorial step that shows a message box and points at the challenges box. On OK it
 * advances, then finishes the round end menu and opens its score menu.
 */
using Derby.UI.Menus.RoundEnd;
using AlvoLor.UI.Menus;

namespace Derby.Tutorial.Steps
{
    public class RoundEndMenuStep3 : TutorialStep
    {
        /// <inheritdoc />
        public RoundEndMenuStep3() : base("REM_3", typeof (RoundEndMenu))
        {
        }

        /// <inheritdoc />
        public override void OnEnteredContext()
        {
            var menu = GetMenu<RoundEndMenu>();

            // Display message box.
            var messageBox = ShowMessage();
            messageBox.OnOkClicked += OnOkButtonClicked;

            TutorialManager.PointToObject(menu.ChallengesBox, messageBox.ContentRoot);
        }

        /// <summary>
        /// Advances first, then calls ForceDone on the round end menu before ShowScoreMenu.
        /// </summary>
        private void OnOkButtonClicked()
        {
            GoToNextStep();

            var menu = GetMenu<RoundEndMenu>();
            menu.ForceDone();
            menu.ShowScoreMenu();
        }
    }
}
