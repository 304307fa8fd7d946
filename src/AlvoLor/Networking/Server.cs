using System.Collections.Generic;
using AlvoLor.Gameplay.GameType;
using AlvoLor.Networking.Messages;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;

namespace AlvoLor.Networking
{
    /// <summary>The running server: its settings, clients and players; creates the game mode when the level has loaded.</summary>
    public class Server
    {
        public static Server Instance { get; internal set; }

        public ServerSettings Settings { get; internal set; }
        public int MaxPlayers => Settings.MaxPlayers;
        public readonly List<ClientInfo> ClientInfos = new List<ClientInfo>();
        public readonly List<PlayerInfo> PlayerInfos = new List<PlayerInfo>();
        public readonly List<PlayerInfo> BotPlayerInfos = new List<PlayerInfo>();

        private GameMode gameMode;

        /// <summary>Switches game mode and scene for everyone, keeping players and bots.</summary>
        public void ChangeSettings(ServerSettings settings)
        {
            throw new System.NotImplementedException("online play");
        }

        internal void Start()
        {
            NetworkServer.RegisterHandler(MsgType.Connect, m => ClientInfos.Add(new ClientInfo { Connection = m.conn }));
            NetworkServer.RegisterHandler(MsgType.AddPlayer, OnAddPlayer);
            NetworkServer.RegisterHandler(NetplayMsgType.PlayerProfile, OnPlayerProfile);
            NetworkServer.RegisterHandler(NetplayMsgType.SpawnRequest, OnSpawnRequest);
        }

        /// <summary>The level has loaded: the game mode of the settings starts (and spawns the game state).</summary>
        internal void LoadGameMode()
        {
            Settings.GameMode.RegisterSpawnablePrefabs();
            gameMode = Object.Instantiate(Settings.GameMode);
            gameMode.name = Settings.GameMode.name;
        }

        internal void Stop()
        {
            if (gameMode != null)
            {
                gameMode.enabled = false;
                Object.Destroy(gameMode.gameObject);
            }
        }

        /// <summary>A client that loaded the level asks for its player: it is ready, and its player joins the game mode.</summary>
        private void OnAddPlayer(NetworkMessage netMsg)
        {
            var msg = netMsg.ReadMessage<AddPlayerMessage>();
            var join = new NetworkReader(msg.msgData).ReadMessage<JoinMessage>();
            ClientInfo client = ClientInfos.Find(c => c.Connection == netMsg.conn);
            if (client == null || gameMode == null)
            {
                Debug.LogWarning("AddPlayer from an unknown client or before the game mode started");
                return;
            }
            client.IsReady = true;
            var info = new PlayerInfo { Name = join.Name, ControllerId = msg.playerControllerId, Connection = netMsg.conn };
            PlayerInfos.Add(info);
            client.Players.Add(info);
            gameMode.AddPlayer(info);
        }

        private void OnPlayerProfile(NetworkMessage netMsg)
        {
            var msg = netMsg.ReadMessage<PlayerProfileMessage>();
            PlayerInfo info = FindPlayer(netMsg.conn, msg.ControllerId);
            if (info != null && info.PlayerState != null && gameMode != null)
            {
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
            return PlayerInfos.Find(p => p.Connection == conn && p.ControllerId == controllerId);
        }
    }
}
