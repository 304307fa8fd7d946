/*
 * Garage menu tutorial step that shows a message box, points at the car stats panel and advances
 * when OK is pressed.
 */
using Derby.Garage.UI.Menus;
using AlvoLor.UI.Menus;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Derby.Tutorial.Steps
{
    public class GarageMenuStep4 : TutorialStep
    {
        /// <inheritdoc />
        public GarageMenuStep4() : base("GM_4", typeof (GarageMenu))
        {
        }

        /// <inheritdoc />
        public override void OnEnteredContext()
        {
            var menu = GetMenu<GarageMenu>();

            // Create a message box.
            var messageBox = ShowMessage();
            messageBox.OnOkClicked += GoToNextStep;

            // Point to the car stats panel.
            var rect = menu.CarStatsPanel.GetComponent<RectTransform>();
            // The stats panel is a component, so its RectTransform is fetched to give the pointer
            // a rect to target.
            var tutorialPointer = TutorialManager.PointToObject(rect, messageBox.ContentRoot);
            // Hides the pointer's line, while the pointer still targets the stats panel.
            tutorialPointer.ShowLine = false;
        }
    }
}
