/*
 * Binds the lobby screen to LobbyGameState in Awake, builds a row for each current player and
 * keeps the rows in step through the join and leave events. The start button appears only on a
 * host that has a LobbyGameMode, and each frame its enabled state follows CanMatchStart. The
 * countdown text shows while the match is starting and counts whole seconds down to MatchStartTime
 * on the shared clock. Handlers are removed in OnDestroy.
 */
using System.Collections.Generic;
using AlvoLor.Networking.Lobby.UI.Components;
using AlvoLor.UI.Menus;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace AlvoLor.Networking.Lobby.UI
{
    /// <summary>
    /// The lobby screen: a row per player, the match countdown and, for the host, a start button.
    /// Back leaves the lobby.
    /// </summary>
    public class LobbyMenu : Menu
    {
        public Button StartButton;
        public Text CountdownText;
        public LobbyPlayerRow PlayerRowPrefab;
        public RectTransform PlayerRowsRoot;
        public string CountdownFormat = "Match starting in {0}";

        /// <summary>
        /// Keyed by PlayerState, so each player has at most one row.
        /// </summary>
        private readonly Dictionary<PlayerState, LobbyPlayerRow> rows = new Dictionary<PlayerState, LobbyPlayerRow>();

        public LobbyGameState GameState { get; private set; }

        /// <summary>
        /// The lobby game mode; null on clients.
        /// </summary>
        public LobbyGameMode GameMode { get; private set; }

        protected override void Awake()
        {
            base.Awake();
            GameState = AlvoLor.Gameplay.GameType.GameState.Instance as LobbyGameState;
            // NetworkServer.active is false on a remote client, so GameMode stays null there and
            // the start button stays hidden.
            GameMode = NetworkServer.active && LobbyGameMode.Instance != null ? LobbyGameMode.Instance : null;
            StartButton.gameObject.SetActive(GameMode != null);
            StartButton.onClick.AddListener(StartMatch);
            // Starts from the current state because a countdown may already be running when the
            // menu opens. Later changes arrive through OnMatchStartingChanged.
            CountdownText.gameObject.SetActive(GameState != null && GameState.IsMatchStarting);
            if (GameState == null)
                return;
            GameState.OnPlayerJoined += OnPlayerJoined;
            GameState.OnPlayerLeft += OnPlayerLeft;
            GameState.OnMatchStartingChanged += OnMatchStartingChanged;
            // Players who joined before the menu opened get their rows here, from a snapshot of
            // the list; later players arrive through the event.
            foreach (var player in GameState.Players.ToArray())
                OnPlayerJoined(player);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Without a game state nothing was subscribed in Awake, so there is nothing to remove.
            if (GameState == null)
                return;
            GameState.OnPlayerJoined -= OnPlayerJoined;
            GameState.OnPlayerLeft -= OnPlayerLeft;
            GameState.OnMatchStartingChanged -= OnMatchStartingChanged;
        }

        protected override void Update()
        {
            base.Update();
            if (GameMode != null)
                StartButton.interactable = GameMode.CanMatchStart;
            if (GameState != null && GameState.IsMatchStarting)
                CountdownText.text = string.Format(CountdownFormat, Mathf.CeilToInt(Mathf.Max(0f, GameState.MatchStartTime - NetplayManager.Time)));
        }

        /// <summary>
        /// Host only: starts the match countdown.
        /// </summary>
        public void StartMatch()
        {
            if (GameMode != null)
                GameMode.StartMatchCountdown();
        }

        protected virtual void OnPlayerJoined(PlayerState player)
        {
            // A second join for the same player, such as from the Awake loop and then the event,
            // does not create a second row.
            if (rows.ContainsKey(player))
                return;
            LobbyPlayerRow row = Instantiate(PlayerRowPrefab, PlayerRowsRoot);
            row.gameObject.SetActive(true);
            rows[player] = row;
            row.SetPlayer(player);
        }

        protected virtual void OnPlayerLeft(PlayerState player)
        {
            LobbyPlayerRow row;
            // A leave for a player with no row is ignored.
            if (rows.TryGetValue(player, out row))
            {
                rows.Remove(player);
                Destroy(row.gameObject);
            }
        }

        protected virtual void OnMatchStartingChanged(bool isStarting, float matchStartTime)
        {
            CountdownText.gameObject.SetActive(isStarting);
        }

        protected override void OnBackButtonClicked()
        {
            // Ends the session with no reason given and loads the main menu.
            NetplayManager.Disconnect();
        }
    }
}
