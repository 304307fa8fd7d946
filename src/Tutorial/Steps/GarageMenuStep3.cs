using Derby.Garage.UI;
using Derby.Garage.UI.Menus;
using AlvoLor.UI.Menus;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Derby.Tutorial.Steps
{
    /// <summary>
    /// Garage step that has the player press the select car button.
    /// </summary>
    public class GarageMenuStep3 : TutorialStep
    {
        /// <inheritdoc />
        public GarageMenuStep3() : base("GM_3", typeof (GarageMenu))
        {
        }

        /// <inheritdoc />
        public override void OnEnteredContext()
        {
            var menu = GetMenu<GarageMenu>();

            // Create a message box.
            var messageBox = ShowMessage();
            messageBox.SetOptions(MessageBox.MessageBoxOptions.AllowEveryone);

            // Target the select car button. Upon clicking it, go to the next step.
            var button = menu.CarSelectionPanel.SelectCarButton;
            // The callback submits the button before advancing, so the selection happens even
            // though the pointer takes the click.
            TutorialManager.PointToButton(button, messageBox.ContentRoot, true, () =>
            {
                button.OnSubmit(null);
                GoToNextStep();
            });
        }
    }
}
