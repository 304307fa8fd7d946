using System;
using System.Collections.Generic;
using AlvoLor.Networking;
using AlvoLor.World.Actors.Pawns;
using AlvoLor.World.Actors.Pawns.Vehicles.Base;
using UnityEngine.Networking;

namespace AlvoLor.Gameplay.GameType
{
    /// <summary>One per match, spawned by the GameMode; exists on the server and on every client.</summary>
    public class GameState : NetworkBehaviour
    {
        internal static GameMode PendingGameModePrefab;

        public static GameState Instance { get; private set; }

        /// <summary>The prefab of the match's game mode (clients have only the prefab).</summary>
        public GameMode GameModePrefab { get; private set; }

        public List<PlayerState> Players { get; } = new List<PlayerState>();
        public List<PlayerState> LocalPlayers { get; } = new List<PlayerState>();
        public List<PlayerState> BotPlayers { get; } = new List<PlayerState>();
        public List<PlayerState> HumanPlayers { get; } = new List<PlayerState>();
        public PlayerState LocalPlayerState => LocalPlayers.Count > 0 ? LocalPlayers[0] : null;

        public int MaxPlayers
        {
            get
            {
                if (Server.Instance != null) return Server.Instance.MaxPlayers;
                ServerInfo info = Client.Instance != null ? Client.Instance.ServerInfo : null;
                return info != null ? info.MaxPlayers : 0;
            }
        }

        public event Action<PlayerState> OnPlayerJoined;
        public event Action<PlayerState> OnPlayerLeft;
        public event Action<PlayerState, Pawn, Pawn> OnPlayerPawnChangedEvent;

        protected virtual void Awake()
        {
            Instance = this;
            GameModePrefab = PendingGameModePrefab;
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void Update()
        {
        }

        public override void OnStartClient()
        {
            base.OnStartClient();
            LoadHudParts();
            if (Client.Instance != null && Client.Instance.NetworkClient != null)
            {
                RegisterMessageHandlers(Client.Instance.NetworkClient);
            }
        }

        protected virtual void LoadHudParts()
        {
        }

        protected virtual void UpdateHud()
        {
        }

        protected virtual void Stop(DisconnectReason reason)
        {
        }

        protected virtual void RegisterMessageHandlers(NetworkClient client)
        {
        }

        protected virtual void UnregisterMessageHandlers(NetworkClient client)
        {
        }

        /// <summary>The player with this NumId; null for the default (nobody) or an unknown id.</summary>
        public PlayerState GetPlayerState(NetworkInstanceId numId)
        {
            for (int i = 0; i < Players.Count; i++)
            {
                if (Players[i].NumId.Value == numId.Value && numId.Value != 0)
                {
                    return Players[i];
                }
            }
            return null;
        }

        public void RequestSpawn()
        {
            RequestSpawn(0);
        }

        public void RequestSpawn(short controllerId)
        {
            throw new NotImplementedException("practice match against bots");
        }

        /// <summary>Re-sends each local player's profile blob to the server.</summary>
        public void SendPlayerProfiles()
        {
            throw new NotImplementedException("practice match against bots");
        }

        /// <summary>True if the two vehicles already collided just before the current hit.</summary>
        public bool HasRecentVehicleCollision(Vehicle a, Vehicle b)
        {
            throw new NotImplementedException("practice match against bots");
        }

        internal void AddPlayerState(PlayerState player)
        {
            Players.Add(player);
            (player.IsBot ? BotPlayers : HumanPlayers).Add(player);
            if (player.isLocalPlayer)
            {
                LocalPlayers.Add(player);
            }
            OnPlayerStateAdded(player);
            OnPlayerJoined?.Invoke(player);
        }

        internal void RemovePlayerState(PlayerState player)
        {
            Players.Remove(player);
            BotPlayers.Remove(player);
            HumanPlayers.Remove(player);
            LocalPlayers.Remove(player);
            OnPlayerStateRemoved(player);
            OnPlayerLeft?.Invoke(player);
        }

        internal void NotifyPlayerFinishedJoining(PlayerState player)
        {
            if (player.isLocalPlayer)
            {
                OnLocalPlayerFinishedJoining(player);
            }
        }

        internal void NotifyPawnChanged(PlayerState player, Pawn newPawn, Pawn oldPawn)
        {
            if (player.isLocalPlayer)
            {
                OnLocalPlayerPawnChanged(player, newPawn, oldPawn);
            }
            OnPlayerPawnChangedEvent?.Invoke(player, newPawn, oldPawn);
        }

        protected virtual void OnPlayerStateAdded(PlayerState playerState)
        {
        }

        protected virtual void OnPlayerStateRemoved(PlayerState playerState)
        {
        }

        protected virtual void OnLocalPlayerFinishedJoining(PlayerState player)
        {
        }

        protected virtual void OnLocalPlayerPawnChanged(PlayerState player, Pawn newPawn, Pawn oldPawn)
        {
        }
    }
}
