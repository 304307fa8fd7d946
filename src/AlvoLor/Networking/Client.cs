/*
 * Holds the NetworkClient for one session and turns the server's messages into local steps.
 * NetplayManager creates it in StartHost or StartClient and clears Instance in Shutdown before
 * calling Stop. A remote client follows this path: RegisterHandlers, then the server's settings
 * message, which sets the game mode and PendingScene and loads the scene. NetplayManager's
 * sceneLoaded handler then calls OnSceneLoaded, which readies the connection and adds the player.
 */
using System;
using AlvoLor.Gameplay;
using AlvoLor.Gameplay.GameType;
using AlvoLor.Networking.Messages;
using UnityEngine.Networking;

namespace AlvoLor.Networking
{
    public class Client
    {
        /// <summary>
        /// Set by NetplayManager when a session starts and set to null in Shutdown, so it is null
        /// between sessions.
        /// </summary>
        public static Client Instance { get; internal set; }

        /// <summary>
        /// Why the last session ended; read by the main menu.
        /// </summary>
        public static DisconnectReason DisconnectReason { get; set; }

        public NetworkClient NetworkClient { get; internal set; }
        /// <summary>
        /// Null until a NetworkClient has been assigned.
        /// </summary>
        public NetworkConnection Connection => NetworkClient != null ? NetworkClient.connection : null;
        public ServerInfo ServerInfo { get; internal set; }

        /// <summary>
        /// A remote client's scene being loaded at the server's word.
        /// </summary>
        internal string PendingScene { get; set; }

        /// <summary>
        /// Raised only from Stop, with the reason the session ended.
        /// </summary>
        public event Action<DisconnectReason> OnStopping;
        public event Action<ServerInfo> OnServerInfoUpdated;

        /// <summary>
        /// Does nothing when no session exists. A handler must be registered after StartHost or
        /// StartClient has created the client, and it is lost when a new session creates a new
        /// Client.
        /// </summary>
        public static void RegisterMessageHandler(short msgType, NetworkMessageDelegate handler)
        {
            if (Instance != null && Instance.NetworkClient != null)
            {
                Instance.NetworkClient.RegisterHandler(msgType, handler);
            }
        }

        public static void UnregisterMessageHandler(short msgType)
        {
            if (Instance != null && Instance.NetworkClient != null)
            {
                Instance.NetworkClient.UnregisterHandler(msgType);
            }
        }

        /// <summary>
        /// Drops the message when there is no NetworkClient.
        /// </summary>
        internal void Send(short msgType, MessageBase msg)
        {
            if (NetworkClient != null)
            {
                NetworkClient.Send(msgType, msg);
            }
        }

        /// <summary>
        /// A remote client: losing the server, the server's settings (load its scene) and its
        /// clock.
        /// </summary>
        internal void RegisterHandlers()
        {
            // Only StartClient calls RegisterHandlers, so these handlers exist on remote clients
            // only. A disconnect goes to OnServerLost, which leaves with DisconnectReason.Host.
            NetworkClient.RegisterHandler(MsgType.Disconnect, m => NetplayManager.OnServerLost());
            // SetClock stores the server time minus the local time, so NetplayManager.Time follows
            // the server.
            NetworkClient.RegisterHandler(NetplayMsgType.Time, m => NetplayManager.SetClock(m.ReadMessage<TimeMessage>().Time));
            NetworkClient.RegisterHandler(NetplayMsgType.ServerSettings, OnServerSettings);
        }

        /// <summary>
        /// PendingScene must be set before LoadScene. NetplayManager's sceneLoaded handler compares
        /// the loaded scene's name with it, and without that match the client never becomes ready
        /// or joins.
        /// </summary>
        private void OnServerSettings(NetworkMessage netMsg)
        {
            var msg = netMsg.ReadMessage<ServerSettingsMessage>();
            GameMode gameMode = GameTypeManager.GetGameMode(msg.GameMode);
            gameMode.RegisterSpawnablePrefabs();
            GameState.PendingGameModePrefab = gameMode;
            PendingScene = msg.Scene;
            SetServerInfo(new ServerInfo { IsPrivate = msg.IsPrivate, MaxPlayers = msg.MaxPlayers });
            UnityEngine.SceneManagement.SceneManager.LoadScene(msg.Scene);
        }

        /// <summary>
        /// The level has loaded here: the client is ready and asks for its player.
        /// </summary>
        internal void OnSceneLoaded()
        {
            // Skipped when the connection is already ready, as on a later scene load in the same
            // session.
            if (!ClientScene.ready)
            {
                ClientScene.Ready(Connection);
            }
            // Asks for player controller 0 and sends the profile name in the join message.
            ClientScene.AddPlayer(Connection, 0, new JoinMessage { Name = PlayerProfile.Main.PlayerName });
        }

        /// <summary>
        /// StartHost assigns ServerInfo directly, so this event fires only on updates made through
        /// this method.
        /// </summary>
        internal void SetServerInfo(ServerInfo info)
        {
            ServerInfo = info;
            if (OnServerInfoUpdated != null)
            {
                OnServerInfoUpdated(info);
            }
        }

        /// <summary>
        /// The reason goes into a static property, so it survives Instance being cleared and the
        /// main menu can read it after the scene change.
        /// </summary>
        internal void Stop(DisconnectReason reason)
        {
            DisconnectReason = reason;
            if (OnStopping != null)
            {
                OnStopping(reason);
            }
        }
    }
}
