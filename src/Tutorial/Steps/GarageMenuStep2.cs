using Derby.Garage.UI;
using Derby.Garage.UI.Menus;
using AlvoLor.UI.Menus;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Derby.Tutorial.Steps
{
    /// <summary>
    /// Garage step that resets the car choice and has the player press the carousel's next button
    /// to continue.
    /// </summary>
    public class GarageMenuStep2 : TutorialStep
    {
        /// <inheritdoc />
        public GarageMenuStep2() : base("GM_2", typeof (GarageMenu))
        {
        }

        /// <inheritdoc />
        public override void OnEnteredContext()
        {
            // Focus on the car selection panel.
            var menu = GetMenu<GarageMenu>();
            var panel = menu.CarSelectionPanel;
            // Selecting and saving index 0 means the tutorial always starts from the first car,
            // whatever was chosen before.
            panel.SetCarIndex(0);
            panel.SaveSelection();

            // Show a message box.
            var messageBox = ShowMessage();
            messageBox.SetOptions(MessageBox.MessageBoxOptions.AllowEveryone);

            // Target the next car button. Upon clicking it, go to the next step.
            var nextCarButton = menu.CarSelectionPanel.Carousel.NextButton;
            // The pointer's callback does the press itself: OnSubmit triggers the button's action,
            // and only then does the step advance.
            TutorialManager.PointToButton(nextCarButton, messageBox.BoxRoot, true, () =>
            {
                nextCarButton.OnSubmit(null);
                GoToNextStep();
            });
        }
    }
}
