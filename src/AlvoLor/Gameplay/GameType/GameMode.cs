using System.Collections.Generic;
using AlvoLor.Core;
using AlvoLor.Core.Commands.ConVars;
using AlvoLor.Networking;
using AlvoLor.Networking.Messages;
using AlvoLor.World;
using AlvoLor.World.Actors;
using AlvoLor.World.Actors.Pawns;
using AlvoLor.World.Actors.Pawns.Vehicles.Base;
using AlvoLor.World.Controlling;
using UnityEngine;
using UnityEngine.Networking;

namespace AlvoLor.Gameplay.GameType
{
    /// <summary>
    /// Server-only rules of a match. Its Awake spawns the match's GameState from GameStatePrefab.
    /// </summary>
    public class GameMode : MonoBehaviour
    {
        public static BoolConVar ConVarCheats = new BoolConVar("sv_cheats", false, "Allows cheat commands.", ConFlags.Replicate);

        public static GameMode Instance { get; private set; }

        /// <summary>
        /// Pawns closer than this to a spawn point make it taken.
        /// </summary>
        private const float SpawnPointClearance = 4f;

        public GameState GameStatePrefab;
        /// <summary>
        /// A networked player object: the PlayerState and the player's PlayerController.
        /// </summary>
        public PlayerState PlayerStatePrefab;
        public List<SceneInfo> Scenes = new List<SceneInfo>();

        public GameState GameState { get; private set; }
        public Server Server => AlvoLor.Networking.Server.Instance;
        public List<ClientInfo> ClientInfos => Server.ClientInfos;
        public List<PlayerState> Players => GameState.Players;
        public List<PlayerState> BotPlayers => GameState.BotPlayers;
        public List<PlayerState> HumanPlayers => GameState.HumanPlayers;

        private int nextSpawnPoint;

        protected virtual void Awake()
        {
            Instance = this;
            // Cheats stay off while a game mode runs in a non-development build, however they were
            // set before.
            if (!Application.isEditor)
            {
                ConVarCheats.SetValue(value: false, notify: false);
            }
            if (GameStatePrefab == null)
            {
                return;
            }
            GameState.PendingGameModePrefab = Server != null && Server.Settings.GameMode != null ? Server.Settings.GameMode : this;
            GameState = Instantiate(GameStatePrefab);
            NetworkServer.Spawn(GameState.gameObject);
        }

        protected virtual void OnDestroy()
        {
            if (GameState != null)
            {
                NetworkServer.Destroy(GameState.gameObject);
            }
        }

        protected virtual void Update()
        {
        }

        public List<SceneInfo> GetScenes()
        {
            return Scenes;
        }

        /// <summary>
        /// Registers the prefabs clients must be able to spawn; runs on clients too, on the prefab.
        /// </summary>
        public virtual void RegisterSpawnablePrefabs()
        {
            if (GameStatePrefab != null)
            {
                ClientScene.RegisterPrefab(GameStatePrefab.gameObject);
            }
            if (PlayerStatePrefab != null)
            {
                ClientScene.RegisterPrefab(PlayerStatePrefab.gameObject);
            }
        }

        /// <summary>
        /// Adds a bot player with its state and controller at once.
        /// </summary>
        public PlayerState AddBot(string name)
        {
            var info = new PlayerInfo { Name = name, IsBot = true, ControllerId = -1 };
            Server.PlayerInfos.Add(info);
            Server.BotPlayerInfos.Add(info);
            return AddBot(info);
        }

        /// <summary>
        /// A known bot (kept across a settings change) joins this game mode.
        /// </summary>
        internal PlayerState AddBot(PlayerInfo info)
        {
            PlayerState state = CreatePlayerState(info);
            NetworkServer.Spawn(state.gameObject);
            state.DeserializeBotPlayerProfile();
            FinishJoining(info);
            return state;
        }

        /// <summary>
        /// A client's player joins: its state becomes the connection's player; the profile it
        /// sends finishes the join.
        /// </summary>
        internal void AddPlayer(PlayerInfo info)
        {
            PlayerState state = CreatePlayerState(info);
            state.IsHost = info.Connection.connectionId == 0;
            NetworkServer.AddPlayerForConnection(info.Connection, state.gameObject, info.ControllerId);
        }

        /// <summary>
        /// A player left the server: the game mode hears of it, then its pawn and state go.
        /// </summary>
        internal void RemovePlayer(PlayerInfo info)
        {
            OnPlayerLeft(info);
            PlayerState state = info.PlayerState;
            if (state == null)
            {
                return;
            }
            Pawn pawn = state.Controller != null ? state.Controller.Pawn : null;
            if (pawn != null)
            {
                NetworkServer.Destroy(pawn.gameObject);
            }
            NetworkServer.Destroy(state.gameObject);
        }

        internal void ReceivePlayerProfile(PlayerInfo info, NetworkReader reader)
        {
            info.PlayerState.DeserializePlayerProfile(reader);
            if (!info.PlayerState.HasFinishedJoining)
            {
                FinishJoining(info);
            }
        }

        internal void ReceiveSpawnRequest(PlayerInfo info)
        {
            OnPlayerRequestedSpawn(info);
        }

        /// <summary>
        /// A state and controller linked both ways, with the lowest free 1-based NumId.
        /// </summary>
        private PlayerState CreatePlayerState(PlayerInfo info)
        {
            PlayerState state = Instantiate(PlayerStatePrefab);
            state.name = info.Name;
            state.Name = info.Name;
            state.IsBot = info.IsBot;
            state.ControllerId = info.ControllerId;
            state.PlayerInfo = info;
            uint numId = 1;
            while (Players.Exists(p => p.NumId.Value == numId))
            {
                numId++;
            }
            state.NumId = new NetworkInstanceId(numId);
            state.Controller = state.TryAddComponent<PlayerController>();
            state.Controller.Player = state;
            info.PlayerState = state;
            return state;
        }

        private void FinishJoining(PlayerInfo info)
        {
            OnPlayerStateSpawned(info.PlayerState);
            info.PlayerState.NetworkHasFinishedJoining = true;
            OnPlayerFinishedJoining(info);
        }

        /// <summary>
        /// The next spawn point of the level (round robin) that no live pawn stands on; any one if
        /// all are taken.
        /// </summary>
        public Transform ClaimSpawnPoint()
        {
            SceneSettings scene = SceneSettings.Instance;
            if (scene == null || scene.SpawnPoints.Length == 0)
            {
                Debug.LogWarning("The level has no spawn points");
                return null;
            }
            Transform[] points = scene.SpawnPoints;
            for (int i = 0; i < points.Length; i++)
            {
                Transform point = points[(nextSpawnPoint + i) % points.Length];
                if (!Players.Exists(p => IsNear(p.Controller != null ? p.Controller.Pawn : null, point)))
                {
                    nextSpawnPoint += i + 1;
                    return point;
                }
            }
            return points[nextSpawnPoint++ % points.Length];
        }

        private static bool IsNear(Pawn pawn, Transform point)
        {
            return pawn != null && pawn.IsAlive && Vector3.Distance(pawn.Transform.position, point.position) < SpawnPointClearance;
        }

        /// <summary>
        /// Spawns the pawn for every client at the spawn point and gives it to the player's
        /// controller.
        /// </summary>
        public Pawn SpawnPlayerPawn(PlayerInfo playerInfo, Pawn pawnPrefab, Transform spawnPoint)
        {
            Pawn pawn = spawnPoint != null ? Instantiate(pawnPrefab, spawnPoint.position, spawnPoint.rotation) : Instantiate(pawnPrefab);
            pawn.name = pawnPrefab.name;
            NetworkServer.Spawn(pawn.gameObject);
            var vehicle = pawn as Vehicle;
            if (vehicle != null)
            {
                vehicle.OnCollidedWithVehicle += AcceptVehicleCollision;
            }
            playerInfo.PlayerState.Controller.Possess(pawn);
            return pawn;
        }

        /// <summary>
        /// The server simulates every vehicle, so a collision one reports (after its damage) is
        /// accepted as it comes.
        /// </summary>
        private void AcceptVehicleCollision(Vehicle receiver, Vehicle instigator, ActorCollision collision)
        {
            OnVehicleCollisionAccepted(receiver, instigator, new VehicleCollisionMessage());
        }

        public virtual Pawn SpawnPlayerPawn(PlayerInfo playerInfo)
        {
            return null;
        }

        public void RespawnPlayers()
        {
            for (int i = 0; i < Players.Count; i++)
            {
                RespawnPlayer(Players[i]);
            }
        }

        /// <summary>
        /// Replaces the player's pawn (if any) with a new one.
        /// </summary>
        public virtual void RespawnPlayer(PlayerState playerState)
        {
            Pawn old = playerState.Controller != null ? playerState.Controller.Pawn : null;
            if (old != null)
            {
                NetworkServer.Destroy(old.gameObject);
            }
            SpawnPlayerPawn(playerState.PlayerInfo);
        }

        protected virtual void OnPlayerStateSpawned(PlayerState playerState)
        {
        }

        protected virtual void OnPlayerRequestedSpawn(PlayerInfo playerInfo)
        {
            // A player whose controller already has a live pawn gets no second one.
            Pawn pawn = playerInfo.PlayerState.Controller.Pawn;
            if (pawn == null || !pawn.IsAlive)
            {
                SpawnPlayerPawn(playerInfo);
            }
        }

        protected virtual void OnPlayerFinishedJoining(PlayerInfo playerInfo)
        {
        }

        protected virtual void OnPlayerLeft(PlayerInfo playerInfo)
        {
        }

        protected virtual void OnVehicleCollisionAccepted(Vehicle receiver, Vehicle instigator, VehicleCollisionMessage message)
        {
        }
    }
}
