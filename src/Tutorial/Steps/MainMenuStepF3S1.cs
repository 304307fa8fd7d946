/*
 * Main menu tutorial step that shows a message box with the AllowLocalOnly option and targets the
 * online match button. It stops the whole tutorial when the box closes, rather than advancing.
 */
using Derby.UI.Menus;
using AlvoLor.UI.Menus;
using UnityEngine.UI;

namespace Derby.Tutorial.Steps
{
    public class MainMenuStepF3S1 : TutorialStep
    {
        /// <inheritdoc />
        public MainMenuStepF3S1() : base("MM_F3S1", typeof(MainMenu))
        {
        }

        /// <inheritdoc />
        public override void OnEnteredContext()
        {
            var menu = GetMenu<MainMenu>();

            // Create a message box.
            var messageBox = ShowMessage();
            messageBox.SetOptions(MessageBox.MessageBoxOptions.AllowLocalOnly);
            // Closing the box stops the tutorial; no GoToNextStep call is made here.
            messageBox.OnClosed += delegate { TutorialManager.StopTutorial(); };

            // Highlight the online match button.
            var pointer = TutorialManager.PointToButton(menu.OnlineMatchButton, messageBox.ContentRoot, true);
            // Turns off the pointer's line and image and stops its pulsing on the online match
            // button.
            pointer.ShowLine = false;
            pointer.Image.gameObject.SetActive(false);
            pointer.StopPulsate();
        }
    }
}
