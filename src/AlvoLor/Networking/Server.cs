/*
 * Server-side bookkeeping over NetworkServer. Start registers handlers for connect, disconnect,
 * add-player, profile, spawn-request and input messages; most handlers find the sender's
 * PlayerInfo by connection and controller id, then forward to the current game mode. A connecting
 * client is recorded and sent the settings. Once it has loaded the scene, its AddPlayer marks it
 * ready and adds its player, creating a PlayerInfo the first time. ChangeSettings destroys the
 * game mode, marks every client unready, clears each player's PlayerState and loads the new scene.
 * LoadGameMode then instantiates the mode and re-adds the kept bots. Between those two steps
 * gameMode is null, and add-player, profile and spawn requests are ignored.
 */
using System.Collections.Generic;
using AlvoLor.Gameplay.GameType;
using AlvoLor.Networking.Messages;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;
using AlvoLor.World.Controlling;
using SceneManager = UnityEngine.SceneManagement.SceneManager;

namespace AlvoLor.Networking
{
    /// <summary>
    /// The running server: its settings, clients and players; creates the game mode when the level
    /// has loaded.
    /// </summary>
    public class Server
    {
        /// <summary>
        /// OnDisconnect does nothing once Instance refers to another server.
        /// </summary>
        public static Server Instance { get; internal set; }

        public ServerSettings Settings { get; internal set; }
        /// <summary>
        /// Settings is a struct, so this reads whatever MaxPlayers was last assigned.
        /// </summary>
        public int MaxPlayers => Settings.MaxPlayers;
        /// <summary>
        /// One entry per connection, added in OnConnect and removed in OnDisconnect.
        /// </summary>
        public readonly List<ClientInfo> ClientInfos = new List<ClientInfo>();
        /// <summary>
        /// Bots are listed here too: the bot replacement in OnAddPlayer removes a bot from both
        /// lists. The capacity check counts this list.
        /// </summary>
        public readonly List<PlayerInfo> PlayerInfos = new List<PlayerInfo>();
        /// <summary>
        /// Ordered list whose last bot is the first one a joining human replaces.
        /// </summary>
        public readonly List<PlayerInfo> BotPlayerInfos = new List<PlayerInfo>();

        /// <summary>
        /// Null before LoadGameMode and from ChangeSettings until the next LoadGameMode.
        /// </summary>
        private GameMode gameMode;

        /// <summary>
        /// Switches game mode and scene for everyone, keeping players and bots (they join the new
        /// game mode).
        /// </summary>
        public void ChangeSettings(ServerSettings settings)
        {
            Settings = settings;
            // The old mode is destroyed before the new scene loads.
            Stop();
            gameMode = null;
            // Each client stays unready until it sends AddPlayer again, which sets IsReady.
            NetworkServer.SetAllClientsNotReady();
            foreach (ClientInfo client in ClientInfos)
            {
                client.IsReady = false;
            }
            foreach (PlayerInfo player in PlayerInfos)
            {
                // The new game mode assigns fresh states. Until then input, profile and spawn
                // messages for these players are ignored.
                player.PlayerState = null;
            }
            // The local Client, when there is one, gets the new privacy flag and player limit.
            if (Client.Instance != null)
            {
                Client.Instance.SetServerInfo(new ServerInfo { IsPrivate = settings.IsPrivate, MaxPlayers = settings.MaxPlayers });
            }
            foreach (ClientInfo client in ClientInfos)
            {
                SendSettings(client.Connection);
            }
            SceneManager.LoadScene(settings.Scene);
        }

        internal void Start()
        {
            NetworkServer.RegisterHandler(MsgType.Connect, OnConnect);
            NetworkServer.RegisterHandler(MsgType.Disconnect, OnDisconnect);
            NetworkServer.RegisterHandler(MsgType.AddPlayer, OnAddPlayer);
            NetworkServer.RegisterHandler(NetplayMsgType.PlayerProfile, OnPlayerProfile);
            NetworkServer.RegisterHandler(NetplayMsgType.SpawnRequest, OnSpawnRequest);
            NetworkServer.RegisterHandler(NetplayMsgType.Input, OnInput);
        }

        /// <summary>
        /// The level has loaded: the game mode of the settings starts (and spawns the game state);
        /// kept bots join it.
        /// </summary>
        internal void LoadGameMode()
        {
            // Prefabs are registered before the mode is instantiated.
            Settings.GameMode.RegisterSpawnablePrefabs();
            gameMode = Object.Instantiate(Settings.GameMode);
            // Instantiate appends "(Clone)" to the name. Restoring it keeps the name equal to the
            // prefab's, which SendSettings sends to clients.
            gameMode.name = Settings.GameMode.name;
            Debug.Log("Server: " + gameMode.name + " on " + Settings.Scene);
            // Loops over a copy, so the bot list can change while bots are added without breaking
            // the loop.
            foreach (PlayerInfo bot in BotPlayerInfos.ToArray())
            {
                gameMode.AddBot(bot);
            }
        }

        /// <summary>
        /// A remote client hears which scene and game mode to load; the host's own client loads
        /// with the server.
        /// </summary>
        private void SendSettings(NetworkConnection conn)
        {
            if (conn.connectionId == 0)
            {
                return;
            }
            conn.Send(NetplayMsgType.ServerSettings, new ServerSettingsMessage
            {
                Scene = Settings.Scene, GameMode = Settings.GameMode.name, IsPrivate = Settings.IsPrivate, MaxPlayers = Settings.MaxPlayers
            });
        }

        private void OnConnect(NetworkMessage netMsg)
        {
            // The client is recorded before any player; its players arrive later through
            // AddPlayer.
            ClientInfos.Add(new ClientInfo { Connection = netMsg.conn });
            SendSettings(netMsg.conn);
        }

        /// <summary>
        /// A remote client left: its players leave the game mode and their objects go.
        /// </summary>
        private void OnDisconnect(NetworkMessage netMsg)
        {
            // Matched by connection reference. An unknown connection is ignored.
            ClientInfo client = ClientInfos.Find(c => c.Connection == netMsg.conn);
            if (client == null || Instance != this)
            {
                return;
            }
            ClientInfos.Remove(client);
            // Each of the client's players leaves the server list and, if a mode is running, the
            // game mode.
            foreach (PlayerInfo player in client.Players)
            {
                PlayerInfos.Remove(player);
                if (gameMode != null)
                {
                    gameMode.RemovePlayer(player);
                }
            }
        }

        private void OnInput(NetworkMessage netMsg)
        {
            var msg = netMsg.ReadMessage<InputMessage>();
            // Matching on both connection and controller id means a message reaches only a player
            // registered on that same connection.
            PlayerInfo info = FindPlayer(netMsg.conn, msg.ControllerId);
            PlayerController controller = info != null && info.PlayerState != null ? info.PlayerState.Controller : null;
            if (controller != null)
            {
                // The values are copied straight into the server-side controller, which uses them
                // from then on.
                controller.InputEnabled = msg.Enabled;
                controller.ControllerInput.MoveX.Value = msg.MoveX;
                controller.ControllerInput.MoveY.Value = msg.MoveY;
                controller.ControllerInput.Speed = msg.Speed;
            }
        }

        internal void Stop()
        {
            if (gameMode != null)
            {
                // Destroy takes effect at the end of the frame; disabling first stops the mode's
                // updates right away.
                gameMode.enabled = false;
                Object.Destroy(gameMode.gameObject);
            }
        }

        /// <summary>
        /// A client that loaded the level asks for its player: it is ready, and its player joins
        /// the game mode.
        /// </summary>
        private void OnAddPlayer(NetworkMessage netMsg)
        {
            var msg = netMsg.ReadMessage<AddPlayerMessage>();
            // The AddPlayer extra payload is read as a JoinMessage that carries the player's name.
            var join = new NetworkReader(msg.msgData).ReadMessage<JoinMessage>();
            ClientInfo client = ClientInfos.Find(c => c.Connection == netMsg.conn);
            // Nothing changes in this case, not even IsReady.
            if (client == null || gameMode == null)
            {
                Debug.LogWarning("AddPlayer from an unknown client or before the game mode started");
                return;
            }
            client.IsReady = true;
            // A PlayerInfo kept across ChangeSettings is reused, so the player keeps its entry.
            PlayerInfo info = FindPlayer(netMsg.conn, msg.playerControllerId);
            if (info == null)
            {
                // A human who joins a server that bots have filled takes the last bot's place.
                if (PlayerInfos.Count >= MaxPlayers && BotPlayerInfos.Count > 0)
                {
                    // Example: MaxPlayers 6 and six entries, two of them bots. The last bot
                    // leaves, the count drops to 5, and the new human makes it 6 again.
                    PlayerInfo bot = BotPlayerInfos[BotPlayerInfos.Count - 1];
                    PlayerInfos.Remove(bot);
                    BotPlayerInfos.Remove(bot);
                    gameMode.RemovePlayer(bot);
                }
                // IsBot stays false, and Connection ties later messages to this player.
                info = new PlayerInfo { Name = join.Name, ControllerId = msg.playerControllerId, Connection = netMsg.conn };
                PlayerInfos.Add(info);
                client.Players.Add(info);
            }
            // Called for new and kept players alike.
            gameMode.AddPlayer(info);
        }

        private void OnPlayerProfile(NetworkMessage netMsg)
        {
            var msg = netMsg.ReadMessage<PlayerProfileMessage>();
            PlayerInfo info = FindPlayer(netMsg.conn, msg.ControllerId);
            if (info != null && info.PlayerState != null && gameMode != null)
            {
                // The profile bytes are wrapped in a reader for the game mode to parse.
                gameMode.ReceivePlayerProfile(info, new NetworkReader(msg.Data));
            }
        }

        private void OnSpawnRequest(NetworkMessage netMsg)
        {
            PlayerInfo info = FindPlayer(netMsg.conn, netMsg.ReadMessage<SpawnRequestMessage>().ControllerId);
            if (info != null && info.PlayerState != null && gameMode != null)
            {
                gameMode.ReceiveSpawnRequest(info);
            }
        }

        private PlayerInfo FindPlayer(NetworkConnection conn, short controllerId)
        {
            // Bots have a null Connection, so they never match a real connection.
            return PlayerInfos.Find(p => p.Connection == conn && p.ControllerId == controllerId);
        }
    }
}
