using Derby.UI.Menus;
using AlvoLor.UI.Menus;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Derby.Tutorial.Steps
{
    /// <summary>
    /// Main menu step that has the player enter the garage.
    /// </summary>
    public class MainMenuStepF1S7 : TutorialStep
    {
        /// <inheritdoc />
        public MainMenuStepF1S7() : base("MM_F1S7", typeof(MainMenu))
        {
        }

        /// <inheritdoc />
        public override void OnEnteredContext()
        {
            var menu = GetMenu<MainMenu>();
            
            // Create a message box.
            var messageBox = ShowMessage();
            messageBox.SetOptions(MessageBox.MessageBoxOptions.AllowEveryone);

            // Upon closing the message box, go to the next step.
            messageBox.OnClosed += delegate { GoToNextStep(); };

            // Target the garage button.
            TutorialManager.PointToButton(menu.GarageButton, messageBox.BoxRoot, true);
        }
    }
}
