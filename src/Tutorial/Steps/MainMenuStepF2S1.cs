using Derby.UI.Menus;
using AlvoLor.UI.Menus;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Derby.Tutorial.Steps
{
    /// <summary>
    /// Main menu step that has the player press the practice button.
    /// </summary>
    public class MainMenuStepF2S1 : TutorialStep
    {
        /// <inheritdoc />
        public MainMenuStepF2S1() : base("MM_F2S1", typeof(MainMenu))
        {
        }

        /// <inheritdoc />
        public override void OnEnteredContext()
        {
            var mainMenu = GetMenu<MainMenu>();

            // Create a message box.
            var messageBox = ShowMessage();
            messageBox.SetOptions(MessageBox.MessageBoxOptions.AllowEveryone);

            // Target the solo match button. Upon clicking it, go to the next step.
            TutorialManager.PointToButton(mainMenu.PracticeButton, messageBox.BoxRoot, true, () =>
            {
                // Submits the button before advancing so that the practice menu opens.
                mainMenu.PracticeButton.OnSubmit(null);
                GoToNextStep();
            });
        }
    }
}
