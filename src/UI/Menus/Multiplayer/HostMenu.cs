/*
 * Lets the player pick a level and then host a match in one of three modes. Awake sets deathmatch
 * as the game mode and lists its levels. Picking a level, or retrying the last pick, builds server
 * settings and passes them to StartLobby. Lan mode hosts at once with those settings. The other
 * modes first create a separate lobby match through CreateMatchCommand; on success the chosen
 * settings get the match info and are parked in LobbyGameMode.PendingServerSettings before the
 * lobby is hosted. The status box replaces the level panel while work runs, and the retry button
 * appears only after a failure.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using UnityEngine.UI;
using GameAnalyticsSDK;
using AlvoLor.Core;
using AlvoLor.Gameplay;
using AlvoLor.Gameplay.GameType;
using AlvoLor.Networking;
using AlvoLor.Networking.Lobby;
using AlvoLor.Networking.Matchmaking;
using AlvoLor.UI;
using AlvoLor.UI.Menus;
using AlvoLor.World;
using Derby.Gameplay.GameModes.Derby;
using Derby.Gameplay.GameModes.Lobby;
using Derby.Gameplay.GameModes.Deathmatch;
using Derby.Tools;
using Derby.UI.Components.LevelSelect;

namespace Derby.UI.Menus.Multiplayer
{
    public class HostMenu : Menu
    {
        public RectTransform StatusBox;
        public Text StatusText;
        public Text HeaderText;
        public Button RetryButton;
        public LevelSelectPanel LevelSelectPanel;

        /// <summary>
        /// Setting Mode also rewrites the header text through SetHostMode, which subclasses may
        /// override.
        /// </summary>
        public HostMode Mode
        {
            get { return this.mode; }
            set { this.SetHostMode(value); }
        }
        /// <summary>
        /// Awake lists levels for this mode only once, so a later change does not refresh the level
        /// panel; StartLobby still copies the current value into the settings.
        /// </summary>
        public GameMode GameMode { get; set; }

        private HostMode mode;

        /// <summary>
        /// Settings for the real match, held while the lobby match is being created and completed
        /// with its match info on success.
        /// </summary>
        private ServerSettings pendingServerSettings;
        /// <summary>
        /// Settings for the lobby match that is created and hosted first in Public and Private
        /// modes.
        /// </summary>
        private ServerSettings lobbyServerSettings;
        /// <summary>
        /// Kept so Close can stop a creation that is still running.
        /// </summary>
        private CreateMatchCommand createMatchCommand;
        /// <summary>
        /// Last picked level, reused by the retry button.
        /// </summary>
        private SceneInfo selectedSceneInfo;


        protected override void Awake()
        {
            base.Awake();

            RetryButton.onClick.AddListener(this.OnRetryClicked);

            this.GameMode = GameTypeManager.GetGameMode<DeathmatchGameMode>();

            this.LevelSelectPanel.Initialize();
            this.LevelSelectPanel.OnLevelSelected += this.OnLevelSelected;
            this.LevelSelectPanel.ShowLevels(this.GameMode);

            // Start with the level panel visible and the status box and retry button hidden.
            this.SetStatusBoxEnabled(false);
        }

        public override void Close()
        {
            base.Close();

            // Stops a match creation still in progress when the menu closes.
            if (this.createMatchCommand != null && this.createMatchCommand.IsRunning)
            {
                this.createMatchCommand.Stop();
            }
        }

        private void OnRetryClicked()
        {
            // StartLobby is public and can run without a level pick, so a failure can leave
            // nothing to retry.
            if (this.selectedSceneInfo == null)
            {
                Debug.LogWarningFormat("Can't retry: no scene was selected.");
                return;
            }

            this.StartLobby(this.selectedSceneInfo);
        }

        protected virtual void OnLevelSelected(SceneInfo scene)
        {
            this.selectedSceneInfo = scene;
            this.StartLobby(this.selectedSceneInfo);
        }

        /// <summary>
        /// Default settings named after the local player, with this menu's game mode and the
        /// level's file name.
        /// </summary>
        public void StartLobby(SceneInfo sceneInfo)
        {
            // create the lobby
            ServerSettings serverSettings = ServerSettings.GetDefault();

            serverSettings.Name = PlayerProfile.Main.PlayerName;
            serverSettings.GameMode = this.GameMode;
            serverSettings.Scene = sceneInfo.FileName;

            this.StartLobby(serverSettings);
        }

        private void StartLobby(ServerSettings serverSettings)
        {
            // Only Private marks the server private; Public and Lan both host as non-private.
            switch (this.Mode)
            {
                case HostMode.Private:
                    serverSettings.IsPrivate = true;
                    break;
                default:
                    serverSettings.IsPrivate = false;
                    break;
            }

            if (this.Mode == HostMode.Lan)
            {
                this.SetStatus("Starting...");

                GameAnalytics.NewDesignEvent("match:created:offline");

                DerbyGameMode.BotCount = -1;
                NetplayManager.StartHost(serverSettings);
            }
            else
            {
                this.SetStatus("Creating lobby...");
                this.pendingServerSettings = serverSettings;

                // Create a lobby that eventually moves into the game
                this.lobbyServerSettings = ServerSettings.GetDefault();
                this.lobbyServerSettings.Name = serverSettings.Name;
                this.lobbyServerSettings.GameMode = GameTypeManager.GetGameMode<DerbyLobbyGameMode>();
                this.lobbyServerSettings.MaxPlayers = serverSettings.MaxPlayers;
                this.lobbyServerSettings.Password = serverSettings.Password;
                this.lobbyServerSettings.IsPrivate = serverSettings.IsPrivate;
                this.lobbyServerSettings.Scene = SceneManager.ActiveScene.name;

                // create match
                this.createMatchCommand = new CreateMatchCommand(this.lobbyServerSettings);
                // Each attempt builds a fresh command with its own handlers, so a retry does not
                // subscribe twice to an earlier command.
                this.createMatchCommand.OnMatchCreationSuccessful += this.OnMatchCreationSuccessful;
                this.createMatchCommand.OnMatchCreationFailed += this.OnMatchCreationFailed;
                this.createMatchCommand.Start();
            }
        }

        private void OnMatchCreationSuccessful(ServerSettings serverSettings)
        {
            // Lan never reaches here because it hosts without creating a match, so it has no
            // analytics case.
            switch (this.Mode)
            {
                case HostMode.Private:
                    GameAnalytics.NewDesignEvent("match:created:private");
                    break;
                case HostMode.Public:
                    GameAnalytics.NewDesignEvent("match:created:public");
                    break;
            }

            // The pending settings receive the created match's info and are handed to the lobby
            // game mode through a static field before hosting starts with the lobby settings
            // returned by the command.
            this.pendingServerSettings.MatchInfo = serverSettings.MatchInfo;
            LobbyGameMode.PendingServerSettings = this.pendingServerSettings;
            NetplayManager.StartHost(serverSettings);
        }

        private void OnMatchCreationFailed(string extendedInfo)
        {
            Debug.LogWarningFormat("Match creation failed: {0}", extendedInfo);
            // SetErrorStatus shows the message together with the retry button.
            this.SetErrorStatus("Failed to create match.\nPlease try again.");
        }


        protected void SetStatus(string statusText)
        {
            this.SetStatusBoxEnabled(true);
            this.StatusText.text = statusText;
        }

        protected void SetErrorStatus(string statusText)
        {
            // SetStatus hides the retry button through SetStatusBoxEnabled, so it has to run
            // before the button is shown.
            this.SetStatus(statusText);
            this.RetryButton.gameObject.SetActive(true);
        }

        /// <summary>
        /// The status box and the level panel are never shown together, and each call hides the
        /// retry button.
        /// </summary>
        protected void SetStatusBoxEnabled(bool isEnabled)
        {
            this.LevelSelectPanel.gameObject.SetActive(!isEnabled);
            this.StatusBox.gameObject.SetActive(isEnabled);
            this.RetryButton.gameObject.SetActive(false);
        }

        protected virtual void SetHostMode(HostMode newHostMode)
        {
            this.mode = newHostMode;

            // Private is titled as a friend game and Lan as practice; Public falls to the default
            // title.
            string titleText;
            switch (this.Mode)
            {
                case HostMode.Private:
                    titleText = "Host friend game";
                    break;
                case HostMode.Lan:
                    titleText = "Practice";
                    break;
                default:
                    titleText = "Host game";
                    break;
            }

            this.HeaderText.text = titleText;
        }


        /// <summary>
        /// Public and Private create a matchmaking lobby first, while Lan hosts directly.
        /// </summary>
        public enum HostMode
        {
            Public,
            Private,
            Lan
        }
    }
}
