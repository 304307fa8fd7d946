/*
 * Lets a player join a private match by typing or pasting a 16-digit lobby code. The join button
 * is enabled only while the code, with dashes removed, is 16 characters long. Clicking it parses
 * the code and runs a JoinMatchCommand. On success the client starts against the returned match
 * and begins listening for the client stopping, which turns into a connection error box; a failed
 * lookup shows a different message. Closing the menu stops a running join and disconnects any
 * active server or client.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.Types;
using UnityEngine.UI;
using GameAnalyticsSDK;
using AlvoLor.Core;
using AlvoLor.Networking;
using AlvoLor.Networking.Matchmaking;
using AlvoLor.UI;
using AlvoLor.UI.Menus;
using Derby.Tools;

namespace Derby.UI.Menus.Multiplayer
{
    public class JoinFriendMatchMenu : Menu
    {
        public InputField NetworkIdInputField;
        public RectTransform NetworkIdInputBox;
        public RectTransform StatusBox;
        public Text StatusText;
        public Button JoinButton;
        public Button PasteLobbyIdButton;


        private JoinMatchCommand joinCommand;


        protected override void Awake()
        {
            base.Awake();

            this.JoinButton.onClick.AddListener(this.OnJoinClicked);
            this.PasteLobbyIdButton.onClick.AddListener(this.OnPasteLobbyIdClicked);
            // Rechecks the button on every edit, including text set by the paste button.
            this.NetworkIdInputField.onValueChanged.AddListener(x => this.UpdateJoinButtonInteractability());
            // Runs once so the button starts in line with the field's initial text.
            this.UpdateJoinButtonInteractability();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Skipped during shutdown; otherwise the handler is removed, which is harmless if it
            // was never added because no join succeeded.
            if (AlvoLorCore.IsShuttingDown)
            {
                return;
            }

            Client client = Client.Instance;
            if (client != null)
            {
                client.OnStopping -= this.OnClientStopping;
            }
        }

        public override void Close()
        {
            base.Close();

            if (this.joinCommand != null && this.joinCommand.IsRunning)
            {
                this.joinCommand.Stop();
            }

            // Leaving the menu after a successful join tears down the client started in
            // OnJoinSuccessful.
            if (NetworkServer.active || NetworkClient.active)
            {
                NetplayManager.Disconnect();
            }
        }


        /// <summary>
        /// Reformats the field's current text and ignores newText; the caret moves to the end
        /// because regrouping changes the text length.
        /// </summary>
        protected virtual void FormatInputFieldText(string newText)
        {
            // remove the dashes and reinsert them
            string text = this.NetworkIdInputField.text;
            string cleanText = text.Replace("-", string.Empty);
            string formattedText = NetworkTools.FormatNetworkId(cleanText);

            this.NetworkIdInputField.text = formattedText;
            this.NetworkIdInputField.caretPosition = formattedText.Length;
        }

        protected void UpdateJoinButtonInteractability()
        {
            string value = this.NetworkIdInputField.text.Replace("-", string.Empty);
            // Counts characters only, without checking digits; TryParseNetworkId does the real
            // validation on click. A code typed with dashes between groups of four digits still
            // counts as 16.
            this.JoinButton.interactable = value.Length == 16;
        }

        protected void SetStatus(string statusText)
        {
            this.SetStatusBoxEnabled(true);
            this.StatusText.text = statusText;
        }

        protected void SetErrorStatus(string statusText)
        {
            // Errors go to a message box, and the input box returns so the code can be edited.
            this.SetStatusBoxEnabled(false);
            MenuManager.ActivateMessageBox(statusText, MessageBox.MessageBoxOptions.OkButton);
        }

        protected void SetStatusBoxEnabled(bool isEnabled)
        {
            this.NetworkIdInputBox.gameObject.SetActive(!isEnabled);
            this.StatusBox.gameObject.SetActive(isEnabled);
        }


        private void OnJoinSuccessful(MatchInfo matchInfo)
        {
            GameAnalytics.NewDesignEvent("match:joined:private");

            this.SetStatus("Joining lobby...");
            NetplayManager.StartClient(matchInfo);

            // Subscribed only once joining succeeds, so a failed connection to the lobby shows one
            // error.
            Client.Instance.OnStopping += this.OnClientStopping;
        }

        private void OnClientStopping(DisconnectReason reason)
        {
            // Unsubscribes itself so a later stop of the same client does not raise the error
            // again.
            Client.Instance.OnStopping -= this.OnClientStopping;
            this.JoinButton.interactable = true;
            this.SetErrorStatus("Could not connect to the lobby.");
        }

        private void OnJoinFailed(NetworkID networkId, string reason)
        {
            // Re-enables the button that OnJoinClicked disabled.
            this.JoinButton.interactable = true;
            this.SetErrorStatus("Unable to find lobby.");
            Debug.LogWarningFormat("Failed to join match \"{0}\": {1}", networkId, reason);
        }

        private void OnJoinClicked()
        {
            NetworkID networkId;
            if (!NetworkTools.TryParseNetworkId(this.NetworkIdInputField.text, out networkId))
            {
                MenuManager.ActivateMessageBox("Please enter a valid 16 digit lobby code.", MessageBox.MessageBoxOptions.OkButton);
                return;
            }

            this.SetStatus("Finding lobby...");
            // Stays disabled until the lookup fails or the client stops, so a second command
            // cannot start while one runs.
            this.JoinButton.interactable = false;

            this.joinCommand = new JoinMatchCommand(networkId, string.Empty);
            this.joinCommand.OnJoinSuccessful += this.OnJoinSuccessful;
            this.joinCommand.OnJoinFailed += this.OnJoinFailed;
            this.joinCommand.Start();
        }

        private void OnPasteLobbyIdClicked()
        {
            string text = UniPasteBoard.GetClipBoardString();
            // Dashes are stripped; the field's change listener then updates the join button.
            this.NetworkIdInputField.text = text.Replace("-", string.Empty);
        }
    }
}
