/*
 * Garage menu tutorial step that shows its message box and moves on to the next step once the
 * player presses OK.
 */
using Derby.Garage.UI.Menus;
using AlvoLor.UI.Menus;
using Object = UnityEngine.Object;

namespace Derby.Tutorial.Steps
{
    public class GarageMenuStep1 : TutorialStep
    {
        /// <inheritdoc />
        public GarageMenuStep1() : base("GM_1", typeof (GarageMenu))
        {
        }

        /// <inheritdoc />
        public override void OnEnteredContext()
        {
            var messageBox = ShowMessage();
            messageBox.OnOkClicked += GoToNextStep;
        }
    }
}
