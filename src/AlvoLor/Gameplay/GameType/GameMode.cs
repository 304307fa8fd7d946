using System.Collections.Generic;
using AlvoLor.Core;
using AlvoLor.Core.Commands.ConVars;
using AlvoLor.Networking;
using AlvoLor.Networking.Messages;
using AlvoLor.World;
using AlvoLor.World.Actors.Pawns;
using AlvoLor.World.Actors.Pawns.Vehicles.Base;
using UnityEngine;
using UnityEngine.Networking;

namespace AlvoLor.Gameplay.GameType
{
    /// <summary>Server-only rules of a match. Its Awake spawns the match's GameState from GameStatePrefab.</summary>
    public class GameMode : MonoBehaviour
    {
        public static BoolConVar ConVarCheats = new BoolConVar("sv_cheats", false, "Allows cheat commands.", ConFlags.Replicate);

        public static GameMode Instance { get; private set; }

        public GameState GameStatePrefab;
        public List<SceneInfo> Scenes = new List<SceneInfo>();

        public GameState GameState { get; private set; }
        public Server Server => AlvoLor.Networking.Server.Instance;
        public List<ClientInfo> ClientInfos => Server.ClientInfos;
        public List<PlayerState> Players => GameState.Players;
        public List<PlayerState> BotPlayers => GameState.BotPlayers;
        public List<PlayerState> HumanPlayers => GameState.HumanPlayers;

        protected virtual void Awake()
        {
            Instance = this;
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

        /// <summary>Registers the prefabs clients must be able to spawn; runs on clients too, on the prefab.</summary>
        public virtual void RegisterSpawnablePrefabs()
        {
            if (GameStatePrefab != null)
            {
                ClientScene.RegisterPrefab(GameStatePrefab.gameObject);
            }
        }

        /// <summary>Adds a bot player with its state and controller at once.</summary>
        public PlayerState AddBot(string name)
        {
            throw new System.NotImplementedException("practice match against bots");
        }

        public Transform ClaimSpawnPoint()
        {
            throw new System.NotImplementedException("practice match against bots");
        }

        public Pawn SpawnPlayerPawn(PlayerInfo playerInfo, Pawn pawnPrefab, Transform spawnPoint)
        {
            throw new System.NotImplementedException("practice match against bots");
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

        /// <summary>Replaces the player's pawn (if any) with a new one.</summary>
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
            SpawnPlayerPawn(playerInfo);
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
