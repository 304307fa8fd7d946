/*
 * Holds the state kept for one match on the server and on every client: the player roster split
 * into bot, human and local lists, the game-mode prefab, and a short memory of vehicle collisions.
 * PlayerStates enter and leave through AddPlayerState and RemovePlayerState, which keep the lists
 * in step and call a virtual hook before raising the public event. Subclasses declare [SyncVar]
 * fields, which the Network… setters write through SetSyncVarHooked. OnSerialize and OnDeserialize
 * send those fields by reflection, using bit positions that SyncVarFields derives from declaration
 * order. On clients, message handlers are registered in OnStartClient and removed when StopMatch
 * runs Stop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AlvoLor.Networking;
using AlvoLor.Networking.Messages;
using AlvoLor.World.Actors.Pawns;
using AlvoLor.World.Actors.Pawns.Vehicles.Base;
using UnityEngine.Networking;

namespace AlvoLor.Gameplay.GameType
{
    /// <summary>
    /// One per match, spawned by the GameMode; exists on the server and on every client.
    /// </summary>
    public class GameState : NetworkBehaviour
    {
        /// <summary>
        /// Read once in Awake, so it must be set before the GameState object is instantiated;
        /// nothing here clears it afterwards.
        /// </summary>
        internal static GameMode PendingGameModePrefab;

        /// <summary>
        /// Hits between the same two vehicles closer together than this count as one collision.
        /// </summary>
        private const float RecentVehicleCollisionTime = 1f;

        /// <summary>
        /// Keyed by ordered vehicle pairs, with the NetplayManager.Time of the last hit as the
        /// value; HasRecentVehicleCollision writes both (a, b) and (b, a), so a lookup works in
        /// either order.
        /// </summary>
        private readonly Dictionary<(Vehicle, Vehicle), float> vehicleCollisionTimes = new Dictionary<(Vehicle, Vehicle), float>();

        /// <summary>
        /// Set in Awake to the GameState that woke most recently.
        /// </summary>
        public static GameState Instance { get; private set; }

        /// <summary>
        /// The prefab of the match's game mode (clients have only the prefab).
        /// </summary>
        public GameMode GameModePrefab { get; private set; }

        public List<PlayerState> Players { get; } = new List<PlayerState>();
        public List<PlayerState> LocalPlayers { get; } = new List<PlayerState>();
        public List<PlayerState> BotPlayers { get; } = new List<PlayerState>();
        public List<PlayerState> HumanPlayers { get; } = new List<PlayerState>();
        /// <summary>
        /// The first local player added, or null before any local PlayerState has joined.
        /// </summary>
        public PlayerState LocalPlayerState => LocalPlayers.Count > 0 ? LocalPlayers[0] : null;

        public int MaxPlayers
        {
            get
            {
                // The server's own limit comes first; otherwise the limit in the client's
                // ServerInfo is used, and 0 is returned when neither is known.
                if (Server.Instance != null) return Server.Instance.MaxPlayers;
                ServerInfo info = Client.Instance != null ? Client.Instance.ServerInfo : null;
                return info != null ? info.MaxPlayers : 0;
            }
        }

        public event Action<PlayerState> OnPlayerJoined;
        public event Action<PlayerState> OnPlayerLeft;
        public event Action<PlayerState, Pawn, Pawn> OnPlayerPawnChangedEvent;

        /// <summary>
        /// Weaver-style SyncVar write (the Network… setters): on a host every server write runs
        /// the hook first, even for an unchanged value; the field is then set and marked dirty, so
        /// remote clients run the hook for it too.
        /// </summary>
        protected void SetSyncVarHooked<T>(T value, ref T field, uint dirtyBit, Action<T> hook)
        {
            // The guard stops a hook that calls a Network… setter from running a hook again
            // recursively; without an active local client, as on a dedicated server, no hook runs
            // here.
            if (NetworkServer.localClientActive && !syncVarHookGuard)
            {
                syncVarHookGuard = true;
                // The hook runs before the field is assigned, so inside it the field still holds
                // the old value.
                hook(value);
                syncVarHookGuard = false;
            }
            field = value;
            SetDirtyBit(dirtyBit);
        }

        /// <summary>
        /// Weaver-style state sync of the [SyncVar] fields, base class first in declaration order;
        /// the n-th field has dirty bit 1 &lt;&lt; n, as the Network… setters use. Remote clients
        /// run a field's hook for an update, not for the initial state.
        /// </summary>
        public override bool OnSerialize(NetworkWriter writer, bool initialState)
        {
            FieldInfo[] fields = SyncVarFields(GetType());
            // An initial state sends every field without a mask; an update sends the mask first,
            // so the reader knows which fields follow.
            uint dirty = initialState ? uint.MaxValue : syncVarDirtyBits;
            if (!initialState)
            {
                writer.WritePackedUInt32(dirty);
            }
            for (int i = 0; i < fields.Length; i++)
            {
                // Example: a mask of 0b101 writes fields 0 and 2 only.
                if ((dirty & (1u << i)) != 0)
                {
                    MessageBase.Write(writer, fields[i].FieldType, fields[i].GetValue(this));
                }
            }
            return true;
        }

        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            FieldInfo[] fields = SyncVarFields(GetType());
            // Must mirror OnSerialize exactly, with the same field order and the same mask, or the
            // reader falls out of step with the stream.
            uint dirty = initialState ? uint.MaxValue : reader.ReadPackedUInt32();
            for (int i = 0; i < fields.Length; i++)
            {
                if ((dirty & (1u << i)) == 0)
                {
                    continue;
                }
                object value = MessageBase.Read(reader, fields[i].FieldType);
                string hook = fields[i].GetCustomAttribute<SyncVarAttribute>().hook;
                // On the initial state the value is assigned directly. On an update, a field with
                // a hook passes the value to the hook method, looked up by name with one parameter
                // of the field's type, and this code does not assign the field itself.
                if (initialState || hook == null)
                {
                    fields[i].SetValue(this, value);
                }
                else
                {
                    fields[i].DeclaringType.GetMethod(hook, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { fields[i].FieldType }, null).Invoke(this, new[] { value });
                }
            }
        }

        private static FieldInfo[] SyncVarFields(Type type)
        {
            var fields = new List<FieldInfo>();
            // Walks from the runtime type up to, but not including, GameState, inserting each
            // level's fields at the front so base-class fields come first. Example: a base level
            // declaring A and B, and a subclass declaring C, gives A bit 0, B bit 1 and C bit 2.
            // GameState itself contributes no fields.
            for (Type t = type; t != typeof(GameState); t = t.BaseType)
            {
                // MetadataToken order follows declaration order; DeclaredOnly keeps a field from
                // being counted at more than one level.
                fields.InsertRange(0, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(f => f.IsDefined(typeof(SyncVarAttribute), false)).OrderBy(f => f.MetadataToken));
            }
            return fields.ToArray();
        }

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
            // Handlers are registered only when a NetworkClient exists; Stop checks the same
            // condition before unregistering them.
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
            if (Client.Instance != null && Client.Instance.NetworkClient != null)
            {
                UnregisterMessageHandlers(Client.Instance.NetworkClient);
            }
        }

        protected virtual void RegisterMessageHandlers(NetworkClient client)
        {
        }

        protected virtual void UnregisterMessageHandlers(NetworkClient client)
        {
        }

        /// <summary>
        /// The player with this NumId; null for the default (nobody) or an unknown id.
        /// </summary>
        public PlayerState GetPlayerState(NetworkInstanceId numId)
        {
            for (int i = 0; i < Players.Count; i++)
            {
                // An id of 0 never matches, so a player whose NumId is 0 can't be found through
                // this method.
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
            // Without a Client the request is not sent at all.
            if (Client.Instance != null)
            {
                Client.Instance.Send(NetplayMsgType.SpawnRequest, new SpawnRequestMessage { ControllerId = controllerId });
            }
        }

        /// <summary>
        /// Re-sends each local player's profile blob to the server.
        /// </summary>
        public void SendPlayerProfiles()
        {
            for (int i = 0; i < LocalPlayers.Count; i++)
            {
                SendPlayerProfile(LocalPlayers[i]);
            }
        }

        internal void SendPlayerProfile(PlayerState player)
        {
            if (Client.Instance == null)
            {
                return;
            }
            var writer = new NetworkWriter();
            player.SerializePlayerProfile(writer);
            Client.Instance.Send(NetplayMsgType.PlayerProfile, new PlayerProfileMessage { ControllerId = player.ControllerId, Data = writer.ToArray() });
        }

        /// <summary>
        /// True if the two vehicles already collided just before the current hit (which it
        /// records).
        /// </summary>
        public bool HasRecentVehicleCollision(Vehicle a, Vehicle b)
        {
            float now = NetplayManager.Time, last;
            // Either order of the pair counts. Example with the 1-second window: hits at 10.0 and
            // 10.6 return true, and a next hit at 11.7 is 1.1 later and returns false. Each call
            // refreshes the time, so contact repeated every 0.5 s keeps returning true.
            bool recent = (vehicleCollisionTimes.TryGetValue((a, b), out last) || vehicleCollisionTimes.TryGetValue((b, a), out last))
                && now - last < RecentVehicleCollisionTime;
            // Both orders are written, even when the hit counted as recent.
            vehicleCollisionTimes[(a, b)] = vehicleCollisionTimes[(b, a)] = now;
            return recent;
        }

        /// <summary>
        /// The session ends (disconnect): the state saves what it must and stops listening.
        /// </summary>
        internal void StopMatch(DisconnectReason reason)
        {
            Stop(reason);
        }

        internal void AddPlayerState(PlayerState player)
        {
            // A duplicate add is ignored, so the hook and the event fire once per player.
            if (Players.Contains(player))
            {
                return;
            }
            Players.Add(player);
            (player.IsBot ? BotPlayers : HumanPlayers).Add(player);
            if (player.isLocalPlayer)
            {
                LocalPlayers.Add(player);
            }
            // The subclass hook runs before OnPlayerJoined subscribers see the player.
            OnPlayerStateAdded(player);
            if (OnPlayerJoined != null)
            {
                OnPlayerJoined(player);
            }
        }

        internal void RemovePlayerState(PlayerState player)
        {
            // Remove returns false for a player who isn't listed, so removing twice raises
            // OnPlayerLeft only once.
            if (!Players.Remove(player))
            {
                return;
            }
            // Removing from all three lists does nothing for a list that doesn't hold the player.
            BotPlayers.Remove(player);
            HumanPlayers.Remove(player);
            LocalPlayers.Remove(player);
            OnPlayerStateRemoved(player);
            if (OnPlayerLeft != null)
            {
                OnPlayerLeft(player);
            }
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
            // The local-only hook runs before the event that fires for every player.
            if (player.isLocalPlayer)
            {
                OnLocalPlayerPawnChanged(player, newPawn, oldPawn);
            }
            if (OnPlayerPawnChangedEvent != null)
            {
                OnPlayerPawnChangedEvent(player, newPawn, oldPawn);
            }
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
