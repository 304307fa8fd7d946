/*
 * Extends the shared lobby menu with a lobby ID box for private matches, a player-count header, a
 * host-only start-with-bots button, and two one-time tutorials. On the server, the bots button
 * appears only for private games and follows the lobby game mode's CanStartWithBots flag and
 * whether a match is starting. The lobby ID is refreshed each time the client receives server
 * info. Events only set tutorial flags; Update shows the queued tutorials while this menu has
 * focus, host tutorial first. Each tutorial stores a PlayerPrefs flag when its box closes so it is
 * not shown again.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using UnityEngine.UI;
using AlvoLor.Core;
using AlvoLor.Gameplay.GameType;
using AlvoLor.Networking;
using AlvoLor.Networking.Lobby;
using AlvoLor.Networking.Lobby.UI;
using AlvoLor.UI;
using AlvoLor.UI.Menus;
using Derby.Gameplay.GameModes.Derby;
using Derby.Gameplay.GameModes.Lobby;
using Derby.Tools;
using Derby.Tutorial;
using Derby.Progression;

namespace Derby.UI.Menus.Multiplayer.Lobby
{
    public class DerbyLobbyMenu : LobbyMenu
    {
        /// <summary>
        /// Stored as 1 when finished; a missing key reads as 0, so the tutorial counts as
        /// unfinished.
        /// </summary>
        private const string PpKeyHasFinishedLobbyIdTutorial = "HasFinishedLobbyIdTutorial";
        private const string PpKeyHasFinishedLobbyHostTutorial = "HasFinishedLobbyHostTutorial";

        public RectTransform HeaderContent;
        public RectTransform LobbyIdBox;
        public Text LobbyIdText;
        public Text SearchingForPlayersText;
        public Button CopyLobbyIdButton;
        public Button StartWithBotsButton;

        public string SearchingForPlayersFormat = "Searching for players <color=orange>({0}/{1})</color>";

        /// <summary>
        /// Set by events and consumed in UpdateTutorial, so a tutorial box opens only while this
        /// menu has focus.
        /// </summary>
        private bool isLobbyIdTutorialPending;
        private bool isLobbyHostTutorialPending;

        /// <summary>
        /// The setter writes the value without saving; the tutorial close handlers call
        /// PlayerPrefs.Save afterwards.
        /// </summary>
        public static bool HasFinishedLobbyIdTutorial
        {
            get { return PlayerPrefs.GetInt(PpKeyHasFinishedLobbyIdTutorial) == 1; }
            set
            {
                PlayerPrefs.SetInt(PpKeyHasFinishedLobbyIdTutorial, value ? 1 : 0);
            }
        }

        public static bool HasFinishedLobbyHostTutorial
        {
            get { return PlayerPrefs.GetInt(PpKeyHasFinishedLobbyHostTutorial) == 1; }
            set
            {
                PlayerPrefs.SetInt(PpKeyHasFinishedLobbyHostTutorial, value ? 1 : 0);
            }
        }

        protected override void Awake()
        {
            base.Awake();

            DerbyMenuManager.ShowPlayerProfileBar();

            // check if we're a server
            if (NetworkServer.active)
            {
                ServerSettings settings = Server.Instance.Settings;
                bool isFriendGame = settings.IsPrivate;
                this.StartWithBotsButton.gameObject.SetActive(isFriendGame);
            }
            else
            {
                this.StartWithBotsButton.gameObject.SetActive(false);
            }

            if (NetworkServer.active)
            {
                DerbyLobbyGameMode gameMode = DerbyLobbyGameMode.Instance;
                // Initial sync of the button state, since the change handler is bound only later
                // in BindEvents.
                this.OnOnCanStartWithBotsChanged(gameMode.CanStartWithBots);
            }

            this.BindEvents();
            this.UpdateLobbyId();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            this.UnbindEvents();
        }


        /// <summary>
        /// Awake calls this after the server checks, and OnDestroy undoes it through UnbindEvents.
        /// </summary>
        private void BindEvents()
        {
            Client.Instance.OnServerInfoUpdated += this.OnServerInfoUpdated;

            if (NetworkServer.active)
            {
                DerbyLobbyGameMode gameMode = DerbyLobbyGameMode.Instance;
                gameMode.OnCanStartWithBotsChanged += this.OnOnCanStartWithBotsChanged;
            }

            this.StartWithBotsButton.onClick.AddListener(this.OnStartWithBotsClicked);
            this.CopyLobbyIdButton.onClick.AddListener(this.OnCopyLobbyIdClicked);
        }

        private void UnbindEvents()
        {
            // During shutdown nothing is unbound; otherwise each source is null-checked before its
            // handler is removed.
            if (AlvoLorCore.IsShuttingDown)
            {
                return;
            }

            if (Client.Instance != null)
            {
                Client.Instance.OnServerInfoUpdated -= this.OnServerInfoUpdated;
            }

            if (NetworkServer.active && DerbyLobbyGameMode.Instance != null)
            {
                DerbyLobbyGameMode gameMode = DerbyLobbyGameMode.Instance;
                gameMode.OnCanStartWithBotsChanged -= this.OnOnCanStartWithBotsChanged;
            }
        }


        protected override void Update()
        {
            base.Update();

            this.UpdateTutorial();
        }

        private void UpdateTutorial()
        {
            if (!this.HasFocus)
            {
                return;
            }

            // The else means at most one tutorial opens per frame, host first; the ID tutorial
            // waits for a later frame in which the menu has focus again.
            if (this.isLobbyHostTutorialPending)
            {
                this.isLobbyHostTutorialPending = false;
                this.ShowLobbyHostTutorial();
            }
            else if (this.isLobbyIdTutorialPending)
            {
                this.isLobbyIdTutorialPending = false;
                this.ShowLobbyIdTutorial();
            }
        }

        private void UpdateLobbyId()
        {
            // Without server info the box stays hidden; OnServerInfoUpdated runs this again when
            // info arrives.
            ServerInfo serverInfo = Client.Instance.ServerInfo;
            if (serverInfo == null)
            {
                this.LobbyIdBox.gameObject.SetActive(false);
                return;
            }

            if (serverInfo.IsPrivate)
            {
                this.LobbyIdBox.gameObject.SetActive(true);

                // fill in the match id
                MatchInfo matchInfo = NetworkManager.singleton.matchInfo;
                this.LobbyIdText.text = NetworkTools.FormatNetworkId(matchInfo.networkId);

                if (!HasFinishedLobbyIdTutorial)
                {
                    this.isLobbyIdTutorialPending = true;
                }
            }
            else
            {
                this.LobbyIdBox.gameObject.SetActive(false);
            }
        }

        private void UpdateSearchingForPlayers()
        {
            // hide the content box (with the 'searching for players' button) when the lobby is full
            this.HeaderContent.gameObject.SetActive(this.GameState.Players.Count < this.GameState.MaxPlayers);

            // update text
            this.SearchingForPlayersText.text = string.Format(this.SearchingForPlayersFormat, this.GameState.Players.Count, this.GameState.MaxPlayers);
        }

        private void ShowLobbyHostTutorial()
        {
            MessageBox box = MenuManager.ActivateMessageBox("Lobby host",
                "You are the <color=orange>host</color>. This means you can decide when to start the game. " +
                "When you leave the game <color=orange>all players will be disconnected</color>.", MessageBox.MessageBoxOptions.OkButton);
            // Closing marks the tutorial finished, removes tutorial pointers and saves
            // PlayerPrefs.
            box.OnClosed += (() =>
            {
                HasFinishedLobbyHostTutorial = true;
                Manager<TutorialManager>.Instance.DestroyPointers();
                PlayerPrefs.Save();
            });
        }

        private void ShowLobbyIdTutorial()
        {
            MessageBox box = MenuManager.ActivateMessageBox("Lobby ID",
                "This is the <color=orange>lobby id</color>. Click on the box to copy the ID to your clipboard so you can " +
                "<color=orange>share it with friends</color>!", MessageBox.MessageBoxOptions.OkButton);

            // Clean up tutorial elements
            box.OnClosed += (() =>
            {
                HasFinishedLobbyIdTutorial = true;
                Manager<TutorialManager>.Instance.DestroyPointers();
                PlayerPrefs.Save();
            });

            // pointer
            TutorialManager.PointToButton(this.CopyLobbyIdButton, box.ContentRoot, true, () =>
            {
                if (box.HasFocus)
                {
                    box.Close();
                }

                this.CopyLobbyIdButton.OnSubmit(null);
            });
        }


        protected override void OnPlayerJoined(PlayerState player)
        {
            base.OnPlayerJoined(player);

            this.UpdateSearchingForPlayers();

            // Queues the host tutorial only when the joining player is both local and the host.
            if (!HasFinishedLobbyHostTutorial && player.isLocalPlayer && player.IsHost)
            {
                this.isLobbyHostTutorialPending = true;
            }
        }

        protected override void OnPlayerLeft(PlayerState player)
        {
            base.OnPlayerLeft(player);

            this.UpdateSearchingForPlayers();
        }


        private void OnCopyLobbyIdClicked()
        {
            // Copies the displayed, formatted ID as it appears in the box.
            UniPasteBoard.SetClipBoardString(this.LobbyIdText.text);
            MenuManager.ActivateMessageBox(string.Empty, "Lobby ID copied to clipboard!", MessageBox.MessageBoxOptions.OkButton);
        }

        private void OnOnCanStartWithBotsChanged(bool canStartWithBots)
        {
            // Needs both the game mode's permission and no match already starting.
            this.StartWithBotsButton.interactable = canStartWithBots && !this.GameMode.IsMatchStarting;
        }

        private void OnStartWithBotsClicked()
        {
            DerbyLobbyGameMode gameMode = DerbyLobbyGameMode.Instance;
            if (gameMode == null)
            {
                return;
            }

            // With 8 max players and 3 in the lobby, 5 bots are added; Max keeps the count at 0 if
            // the lobby is already over capacity.
            int botCount = Mathf.Max(0, Server.Instance.MaxPlayers - gameMode.Players.Count);
            DerbyGameMode.AddBots(botCount);

            // Bots are added before the match starts.
            this.StartMatch();
        }

        protected override void OnMatchStartingChanged(bool isStarting, float matchStartTime)
        {
            base.OnMatchStartingChanged(isStarting, matchStartTime);

            // We don't need to handle this for the start button, since it's owned by LobbyMenu
            if (this.GameMode != null)
            {
                // Reads the flag from the game mode cast to the derby lobby mode, while
                // OnOnCanStartWithBotsChanged uses the value passed to it.
                this.StartWithBotsButton.interactable = !isStarting && ((DerbyLobbyGameMode) this.GameMode).CanStartWithBots;
            }
        }


        private void OnServerInfoUpdated(ServerInfo serverInfo)
        {
            this.UpdateLobbyId();
        }


        protected override void OnBackButtonClicked()
        {
            base.OnBackButtonClicked();

            // Both start buttons stay disabled after leaving.
            this.StartButton.interactable = false;
            this.StartWithBotsButton.interactable = false;
        }
    }
}
