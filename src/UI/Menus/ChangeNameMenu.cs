/*
 * Lets the player set a display name. On confirm the name must meet a minimum length and must not
 * contain any line of the FilteredWords text asset; the first failed check opens a message box and
 * stops. A name that passes is stored in the player profile and saved, and the menu closes. The
 * input field's character limit caps the maximum length.
 */
using System.IO;
using Derby.Progression;
using AlvoLor.UI;
using AlvoLor.UI.Menus;
using UnityEngine;
using UnityEngine.UI;

namespace Derby.UI.Menus
{
    public class ChangeNameMenu : Menu
    {
        public InputField NameInputField;
        public Button ConfirmButton;

        public TextAsset FilteredWords;

        public int MinPlayerNameLength = 3;
        public int MaxPlayerNameLength = 25;

        protected override void Awake()
        {
            base.Awake();

            ConfirmButton.onClick.AddListener(OnConfirmClicked);

            // The maximum is enforced while typing, so only the minimum length needs checking on
            // confirm.
            NameInputField.characterLimit = MaxPlayerNameLength;
        }

        protected override void Start()
        {
            base.Start();

            // The back button is shown only when the menu does not disable it.
            BackButton.gameObject.SetActive(!DisableBackButton);
        }

        private void OnConfirmClicked()
        {
            string playerName = NameInputField.text;

            // Length counts UTF-16 characters, so MinPlayerNameLength 3 rejects "ab" but accepts
            // "abc".
            if (playerName.Length < MinPlayerNameLength)
            {
                string text = string.Format("Your name must be at least {0} characters long.", MinPlayerNameLength);
                MenuManager.ActivateMessageBox("Name too short", text, MessageBox.MessageBoxOptions.Ok);
                return;
            }

            string filteredWord;
            if (ContainsFilteredWord(playerName, out filteredWord))
            {
                string text = string.Format("Your name cannot contain the word \"{0}\".", filteredWord);
                MenuManager.ActivateMessageBox("Profanity notification", text, MessageBox.MessageBoxOptions.Ok);
                return;
            }

            DerbyPlayerProfile playerProfile = DerbyPlayerProfile.Instance;
            playerProfile.PlayerName = playerName;
            // Saved before closing so the new name persists even if the menu is never reopened.
            playerProfile.Save();

            Close();
        }

        private bool ContainsFilteredWord(string playerName, out string filteredWord)
        {
            // Only the name is lowercased, so the check ignores case for list entries written in
            // lowercase. For example, "BadWordy" becomes "badwordy", which contains an entry
            // "bad".
            string lowerCaseName = playerName.ToLowerInvariant();
            var reader = new StringReader(FilteredWords.text);
            
            // Each line of the asset is a separate substring to look for. On a match, filteredWord
            // holds that line; if no line matches, the loop ends with it set to null.
            while ((filteredWord = reader.ReadLine()) != null)
            {
                if (lowerCaseName.Contains(filteredWord))
                    return true;
            }

            return false;
        }
    }
}
