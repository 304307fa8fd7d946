/*
 * In-match tutorial step that waits 0.3 seconds after entering its context, then shows its message
 * box and advances when OK is pressed.
 */
using System.Collections;
using Derby.Gameplay.GameModes.Derby.Hud;
using AlvoLor.Core;
using AlvoLor.UI.Menus;
using UnityEngine;
using UnityEngine.UI;

namespace Derby.Tutorial.Steps
{
    public class InGameStepF1S1 : InGameStep
    {
        /// <inheritdoc />
        public InGameStepF1S1() : base("IG_F1S1")
        {
        }

        /// <inheritdoc />
        public override void OnEnteredContext()
        {
            // The delay runs as a coroutine on the tutorial manager, so OnEnteredContext returns
            // right away.
            Manager<TutorialManager>.Instance.StartCoroutine(DelayedShowMessage());
        }

        private IEnumerator DelayedShowMessage()
        {
            yield return new WaitForSeconds(0.3f);

            var messageBox = ShowMessage();
            messageBox.OnOkClicked += GoToNextStep;
        }
    }
}
