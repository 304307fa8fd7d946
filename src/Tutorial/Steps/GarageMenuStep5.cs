/*
 * Garage menu tutorial step that points at the back button. When the player clicks through the
 * pointer, it closes the step's message box, runs the back button's submit handling and advances.
 */
using Derby.Garage.UI.Menus;
using AlvoLor.UI.Menus;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Derby.Tutorial.Steps
{
    public class GarageMenuStep5 : TutorialStep
    {
        /// <inheritdoc />
        public GarageMenuStep5() : base("GM_5", typeof (GarageMenu))
        {
        }

        /// <inheritdoc />
        public override void OnEnteredContext()
        {
            var garageMenu = GetMenu<GarageMenu>();

            // Create a message box.
            var messageBox = ShowMessage();
            messageBox.SetOptions(MessageBox.MessageBoxOptions.AllowEveryone);

            // Target the back button. Upon clicking it, go to the next step.
            TutorialManager.PointToButton(garageMenu.BackButton, messageBox.ContentRoot, true, () =>
            {
                // The null check means the box is closed only if it is still present when the
                // click arrives.
                if (MessageBox != null)
                {
                    MessageBox.Close();
                }

                // Submits the back button with no event data, then advances the tutorial.
                garageMenu.BackButton.OnSubmit(null);
                GoToNextStep();
            });
        }
    }
}
