/*
 * Main menu step that asks the player, addressed by name, whether to take the tutorial. Yes
 * advances; No shows the news feed again and stops the tutorial.
 */
using Derby.Progression;
using Derby.UI.Menus;
using AlvoLor.UI;
using AlvoLor.UI.Menus;
using UnityEngine;

namespace Derby.Tutorial.Steps
{
    public class MainMenuStepF1S1 : TutorialStep
    {
        /// <inheritdoc />
        public MainMenuStepF1S1() : base("MM_F1S1", typeof (MainMenu))
        {
        }

        /// <inheritdoc />
        public override void OnEnteredContext()
        {
            var menu = GetMenu<MainMenu>();
            // The news feed stays hidden during this prompt, and OnNoButtonClicked makes it active
            // again.
            menu.NewsFeedScrollRect.gameObject.SetActive(false);

            var tutorialMessage = TutorialManager.GetTutorialMessage(Id);
            var playerName = DerbyPlayerProfile.Instance.PlayerName.ToRichText();
            // The stored message text is used as a format string, and the player's name, converted
            // to rich text, fills its first placeholder.
            var messageText = string.Format(tutorialMessage.Text, playerName);
            var messageBox = ShowMessage(messageText, tutorialMessage.Anchor, tutorialMessage.Pivot, tutorialMessage.Position, tutorialMessage.MaxWidth);
            // The stored message's anchor, pivot, position and max width still apply even though
            // the text is formatted here.
            messageBox.SetOptions(MessageBox.MessageBoxOptions.YesNo);
            messageBox.OnNoClicked += OnNoButtonClicked;
            messageBox.OnYesClicked += GoToNextStep;
            
            // Make it flash for a while.
            var yesButtonImage = messageBox.Buttons[0].GetComponent<UnityEngine.UI.Image>();
            yesButtonImage.sprite = TutorialManager.Instance.YesButtonSprite;
            // The first button gets the manager's Yes sprite and a pulsate effect, passed
            // Mathf.Infinity and a uniform 1.1 scale.
            UiEffects.Pulsate(yesButtonImage, 1f, Mathf.Infinity, Vector3.one * 1.1f);
        }

        /// <summary>
        /// Undoes the news feed hiding and stops the tutorial, so declining leaves the main menu as
        /// it was.
        /// </summary>
        private void OnNoButtonClicked()
        {
            var menu = GetMenu<MainMenu>();
            menu.NewsFeedScrollRect.gameObject.SetActive(true);
            TutorialManager.StopTutorial();
        }
    }
}
