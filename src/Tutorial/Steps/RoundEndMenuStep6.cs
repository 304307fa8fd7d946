using Derby.Gameplay.GameModes.Deathmatch.Menus;
using AlvoLor.UI.Components;
using AlvoLor.UI.Menus;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Derby.Tutorial.Steps
{
    /// <summary>
    /// Deathmatch result tutorial step that points at the round end menu's quit button. When the
    /// player clicks through the pointer, it advances and then submits the quit button.
    /// </summary>
    public class RoundEndMenuStep6 : TutorialStep
    {
        /// <inheritdoc />
        public RoundEndMenuStep6() : base("REM_6", typeof (DeathmatchResultMenu))
        {
        }

        /// <inheritdoc />
        public override void OnEnteredContext()
        {
            var menu = GetMenu<DeathmatchResultMenu>();
            // The quit button belongs to the round end menu referenced by the result menu.
            var quitButton = menu.RoundEndMenu.QuitButton;

            // Create a message box.
            var messageBox = ShowMessage();
            messageBox.SetOptions(MessageBox.MessageBoxOptions.AllowEveryone);

            // Target the quit button.
            TutorialManager.PointToButton(quitButton, messageBox.ContentRoot, true, () =>
            {
                // In this step the tutorial advances before the quit button's submit handling
                // runs.
                GoToNextStep();
                quitButton.OnSubmit(null);
            });
        }
    }
}
