/*
 * Runs the derby match round cycle. Each frame it waits until every client is ready and every
 * player has finished joining, or until a wait limit passes. It then fills free slots with bots,
 * starts a round with an optional countdown, and ends the round when a time limit expires. Cars
 * spawned here report damage and death back to this class, which updates kill and death counts and
 * broadcasts each kill through the game state. After a round ends it picks the next level in the
 * rotation and switches the server back to the lobby mode. Round flags and times are stored on the
 * DerbyGameState object, and the static Instance lets console commands and the static bot helpers
 * reach the active mode.
 */
using System.Collections;
using System.Collections.Generic;
using Derby.Actors.Cars.Derby;
using Derby.AI;
using Derby.Garage;
using Derby.Gameplay.GameModes.Derby.AntiCheat;
using Derby.Gameplay.GameModes.Lobby;
using AlvoLor;
using AlvoLor.Core;
using AlvoLor.Core.Commands;
using AlvoLor.Core.Commands.ConVars;
using AlvoLor.Gameplay.GameType;
using AlvoLor.Networking;
using AlvoLor.Networking.Lobby;
using AlvoLor.Networking.Tools;
using AlvoLor.World;
using AlvoLor.World.Actors.Pawns;
using AlvoLor.World.Damage;
using UnityEngine;
using UnityEngine.Networking;
using Random = UnityEngine.Random;

namespace Derby.Gameplay.GameModes.Derby
{
    // ReSharper disable once InconsistentNaming
    public abstract class DerbyGameMode : GameMode
    {
        /// <summary>
        /// Negative means no explicit cap, so AddBots uses the server's MaxPlayers as the limit;
        /// AddBots(int) overwrites it, and the value persists for later Update calls.
        /// </summary>
        public static int BotCount = -1;

        /// <summary>
        /// GetFreeBotName hands these out in order; once all are in use, AddBots cycles through
        /// them using the current bot count modulo the array length.
        /// </summary>
        public static readonly string[] BotNames =
        {
            "Hammer Lloyd",
            "The Car Pooler",
            "Ed's Beauty"
        };

        #region Round settings

        /// <summary>
        /// The new modifier hides the base class member of the same name, so code going through
        /// GameMode sees the base command, not this one.
        /// </summary>
        public static new ConCommand CommandStartRound = new ConCommand(
            name: "startround",
            action: CmdStartRound,
            description: "Starts a new round.",
            flags: ConFlags.Cheat);

        public static new ConCommand CommandEndRound = new ConCommand(
                    name: "endround",
                    action: CmdEndRound,
                    description: "Ends the current round.",
                    flags: ConFlags.Cheat);

        private const float RoundStartDelay = 1f;

        /// <summary>
        /// Seconds between StartRound and OnCountdownFinished. A value under 0.001 skips the
        /// countdown coroutine entirely.
        /// </summary>
        public static new AlvoLor.Core.Commands.ConVars.FloatConVar ConVarCountdown = new AlvoLor.Core.Commands.ConVars.FloatConVar(
            defaultValue: 3f,
            name: "sv_countdown",
            flags: ConFlags.Replicate);

        /// <summary>
        /// Seconds after EndRound before ReturnToLobby changes the server settings.
        /// </summary>
        public static new AlvoLor.Core.Commands.ConVars.FloatConVar ConVarReturnToLobbyDelay = new AlvoLor.Core.Commands.ConVars.FloatConVar(
                    defaultValue: 20f,
                    name: "d_lobbyreturndelay",
                    flags: ConFlags.Server);

        /// <summary>
        /// Unlike the static convars above, this is an instance field. It caps how long
        /// UpdateStartWhenPlayersReady waits before force-starting a round.
        /// </summary>
        public AlvoLor.Core.Commands.ConVars.FloatConVar MaxReadyWaitTime = new AlvoLor.Core.Commands.ConVars.FloatConVar(
            defaultValue: 15f,
            name: "d_maxreadywaittime",
            flags: ConFlags.Server);

        /// <summary>
        /// Indexed by NumId - 1, so players with NumId 1 to 8 get a fixed color and any others get
        /// a random one.
        /// </summary>
        private readonly Color[] playerColors =
        {
            Color.red, Color.green, Color.blue, Color.yellow, Color.cyan,
            Color.magenta, Color.white, Color.grey
        };

        /// <summary>
        /// Accumulates Time.deltaTime on every frame that UpdateStartWhenPlayersReady runs, and is
        /// compared against MaxReadyWaitTime.
        /// </summary>
        private float currentReadyWaitTime;

        #endregion

        /// <summary>
        /// Assigned in Awake, so the most recently awakened derby mode is the one the console
        /// commands and static helpers act on.
        /// </summary>
        public new static DerbyGameMode Instance { get; private set; }
        
        /// <summary>
        /// Uses an as cast, so it is null if GameState is some other type; every round property
        /// below would then throw.
        /// </summary>
        protected DerbyGameState DerbyGameState { get; private set; }

        /// <summary>
        /// How long it takes for the round to start after all players are ready.
        /// </summary>
        protected float CountdownDuration => ConVarCountdown.Value;

        /// <summary>
        /// True if there is a time limit for the current round.
        /// </summary>
        public bool HasTimeLimit { get; protected set; }
        
        /// <summary>
        /// Seconds. StartRound copies it to the game state and, when HasTimeLimit is set, adds it
        /// to RoundStartTime to get RoundEndTime.
        /// </summary>
        public float RoundDuration = 120f;

        /// <summary>
        /// Server time of when the current round starts.
        /// </summary>
        public float RoundStartTime
        {
            // The round properties keep no fields of their own; they read and write the game state
            // object, so all code sees the same values.
            get => DerbyGameState.RoundStartTime;
            set => DerbyGameState.RoundStartTime = value;
        }

        /// <summary>
        /// Server time of when the current round will end.
        /// </summary>
        public float RoundEndTime
        {
            get => DerbyGameState.RoundEndTime;
            set => DerbyGameState.RoundEndTime = value;
        }

        /// <summary>
        /// True if the current round has started.
        /// </summary>
        public bool HasRoundStarted
        {
            get => DerbyGameState.HasRoundStarted;
            set => DerbyGameState.HasRoundStarted = value;
        }

        /// <summary>
        /// True if the current round has started but ended.
        /// </summary>
        public bool HasRoundEnded
        {
            get => DerbyGameState.HasRoundEnded;
            set => DerbyGameState.HasRoundEnded = value;
        }

        /// <summary>
        /// True if the current round has started and the countdown has ended.
        /// </summary>
        public bool HasCountdownEnded
        {
            get => DerbyGameState.HasCountdownEnded;
            set => DerbyGameState.HasCountdownEnded = value;
        }

        /// <summary>
        /// True if the current round is in progress.
        /// </summary>
        public bool IsRoundInProgress => HasRoundStarted && !HasRoundEnded;
        
        /// <summary>
        /// ReturnToLobby finds the current scene in this list and advances to the next entry,
        /// wrapping from the last back to the first.
        /// </summary>
        public List<SceneInfo> LevelRotation;

        /// <summary>
        /// Shared by every CheatDetector made by CreateCheatDetector.
        /// </summary>
        public AntiCheatThresholds AntiCheatThresholds;

        protected override void Awake()
        {
            base.Awake();

            Instance = this;

            DerbyGameState = GameState as DerbyGameState;

            // Removed again in OnDestroy, so a destroyed mode no longer receives cheat convar
            // changes.
            ConVarCheats.OnValueChanged += OnCheatsEnabledChanged;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            ConVarCheats.OnValueChanged -= OnCheatsEnabledChanged;
        }

        public override void RegisterSpawnablePrefabs()
        {
            base.RegisterSpawnablePrefabs();

            List<DerbyCar> cars = CarManager.GetCars();

            for (int i = 0; i < cars.Count; i++)
            {
                DerbyCar car = cars[i];
                // Registers each car prefab with the client scene so that networked spawns of any
                // car can be instantiated.
                ClientScene.RegisterPrefab(car.gameObject);
            }
        }

        protected override void Update()
        {
            base.Update();
            
            if (!HasRoundStarted)
            {
                UpdateStartWhenPlayersReady();
            }

            // IsRoundInProgress turns false once EndRound sets HasRoundEnded, so EndRound runs
            // only once per round even though the time check stays true.
            if (HasTimeLimit && IsRoundInProgress && NetplayManager.Time >= RoundEndTime)
            {
                EndRound();
            }

            if (Server != null)
            {
                // Bots are only topped up on public servers that have free slots; AddBots itself
                // reads Server.Instance.
                if (!Server.Settings.IsPrivate && Server.PlayerInfos.Count < Server.MaxPlayers)
                {
                    AddBots();
                }
            }
        }

        private void ResetScores()
        {
            for (int i = 0; i < Players.Count; i++)
            {
                // A direct cast, so any player state that is not a DerbyPlayerState throws here.
                DerbyPlayerState p = (DerbyPlayerState) Players[i];
                p.NetworkKills = 0;
                p.NetworkScore = 0;
                p.NetworkDeaths = 0;
            }
        }

        /// <summary>
        /// Virtual so subclasses can attach a different AI component to bot controllers.
        /// </summary>
        protected virtual void AddAiToPlayer(PlayerState player)
        {
            player.Controller.gameObject.AddComponent<DerbyAiPlayer>();
        }

        #region Cheat detection

        private void OnCheatsEnabledChanged(bool oldValue, bool newValue)
        {
            // Inside the editor any cheats value is allowed; in other builds every change is
            // answered by forcing the convar back to false with notify set to false.
            if (Application.isEditor)
            {
                return;
            }

            AlvoLor.Core.Console.Print(message: "Cheating disallowed in non-development build.",
                    logType: LogType.Warning);
            ConVarCheats.SetValue(value: false, notify: false);
        }

        public CheatDetector CreateCheatDetector()
        {
            return new CheatDetector(AntiCheatThresholds);
        }
        
        #endregion

        #region Player

        protected override void OnPlayerStateSpawned(PlayerState playerState)
        {
            base.OnPlayerStateSpawned(playerState);

            if (playerState.IsBot)
            {
                AddAiToPlayer(playerState);
            }

            DerbyPlayerState pState = playerState as DerbyPlayerState;
            if (pState != null)
            {
                Color color;
                // NumId is unsigned, so an id of 0 wraps to uint.MaxValue and takes the random
                // branch. For example, NumId 3 gives index 2, which is blue, while NumId 9 gives
                // index 8, which is out of range and gets random channels between 0.1 and 1.
                uint index = pState.NumId.Value - 1;
                if (index < playerColors.Length)
                {
                    color = playerColors[index];
                }
                else
                {
                    color = new Color(
                        r: Random.Range(0.1f, 1f),
                        g: Random.Range(0.1f, 1f),
                        b: Random.Range(0.1f, 1f),
                        a: 1f);
                }

                pState.NetworkColor = color;
            }
        }

        protected override void OnPlayerRequestedSpawn(PlayerInfo playerInfo)
        {
            // Spawn requests made before a round starts or after it ends are dropped.
            if (!IsRoundInProgress)
            {
                return;
            }
            
            base.OnPlayerRequestedSpawn(playerInfo);
        }

        protected override void OnPlayerFinishedJoining(PlayerInfo playerInfo)
        {
            base.OnPlayerFinishedJoining(playerInfo);

            // A bot that joins during a round gets spawned at once; other players are not spawned
            // here.
            if (playerInfo.IsBot && IsRoundInProgress)
            {
                OnPlayerRequestedSpawn(playerInfo);
            }
        }

        public override Pawn SpawnPlayerPawn(PlayerInfo playerInfo)
        {
            // Each guard below returns null instead of a pawn: the player has not finished
            // joining, no cars are registered, or the player state is not a DerbyPlayerState.
            if (!playerInfo.PlayerState.HasFinishedJoining)
            {
                Debug.LogWarningFormat(
                    format: "Can't spawn pawn for player \"{0}\" because the player hasn't finished joining yet.",
                    args: playerInfo.Name);
                return null;
            }

            List<DerbyCar> allCars = CarManager.GetCars();
            if (allCars.Count == 0)
            {
                Debug.LogError(
                    message: "Could not spawn player pawn because no cars " +
                             "are registered with the CarManager.");
                return null;
            }

            DerbyPlayerState pState = playerInfo.PlayerState as DerbyPlayerState;
            if (pState == null)
            {
                return null;
            }

            // Try to spawn the player with the car the player selected
            // in the lobby first. If not found, spawn the first car
            // from the car repository.
            DerbyCar car = CarManager.GetCar(pState.CarPrefabId);
            if (car == null)
            {
                Debug.LogWarningFormat(
                    format: "Could not spawn player car with ID \"{0}\" " +
                            "because the car was not found.",
                    args: pState.CarPrefabId);
                car = allCars[0];
            }

            // Claim a spawn point for the new pawn.
            Transform spawn = ClaimSpawnPoint();
            // The base three-argument overload does the actual spawn; its result is cast directly
            // to DerbyCar.
            DerbyCar playerCar = (DerbyCar) SpawnPlayerPawn(
                playerInfo, 
                car,
                spawn);
            
            // These subscriptions route every damage and death of this car into OnCarDamaged and
            // OnCarBroke.
            playerCar.OnDamaged += OnCarDamaged;
            playerCar.OnDeath += OnCarBroke;

            return playerCar;
        }

        public static void AddBots(int botCount)
        {
            // Stores the cap for later calls too, including the per-frame AddBots calls from
            // Update.
            BotCount = botCount;
            AddBots();
        }

        public static void AddBots()
        {
            GameMode gameMode = GameMode.Instance;
            List<PlayerState> currentPlayers = gameMode.Players;
            List<PlayerState> currentBots = gameMode.BotPlayers;
            int maxPlayers = Server.Instance.MaxPlayers;

            // Validate BotCount
            int newBotCount = BotCount < 0 ? maxPlayers : BotCount;

            // Calculate bots to add
            int count = Mathf.Clamp(
                value: Server.Instance.MaxPlayers - currentPlayers.Count, 
                min: 0, 
                max: newBotCount);

            if (count == 0) { return; }

            // Add bot(s)
            for (int i = 0; i < count; i++)
            {
                // The display name starts with color markup and a bot tag. GetFreeBotName
                // therefore matches names by substring, not by equality.
                string name = "^orange^[BOT]^white^ ";
                string botName = GetFreeBotName();
                if (botName != null)
                {
                    name += botName;
                }
                else
                {
                    name += BotNames[currentBots.Count % BotNames.Length];
                }

                gameMode.AddBot(name: name);
            }
        }

        private static string GetFreeBotName()
        {
            List<PlayerState> bots = GameMode.Instance.BotPlayers;
            // Returns the first pool name that no current bot name contains, or null when every
            // pool name is already in use.
            for (int i = 0; i < BotNames.Length; i++)
            {
                string name = BotNames[i];
                bool available = true;
                for (int j = 0; j < bots.Count; j++)
                {
                    if (!bots[j].Name.Contains(name))
                    {
                        continue;
                    }
                    
                    available = false;
                    break;
                }

                if (available)
                {
                    return name;
                }
            }

            return null;
        }
        
        protected virtual void OnPlayerKilled(PlayerState receiver, PlayerState instigator,
            DeathFlags deathFlags = DeathFlags.None)
        {
            // Instigator is null when nobody is credited. The victim's death is counted either
            // way.
            if (instigator != null)
            {
                DerbyPlayerState pState = (DerbyPlayerState) instigator;
                // The new value is computed from the current count and written through the Network
                // setter.
                pState.NetworkKills = pState.Kills + 1;
            }

            DerbyPlayerState receiverState = (DerbyPlayerState) receiver;
            receiverState.NetworkDeaths = receiverState.Deaths + 1;

            // With no instigator, a default NetworkInstanceId is sent in the kill RPC.
            NetworkInstanceId instigatorId = instigator != null
                ? instigator.NumId
                : new NetworkInstanceId();

            DerbyGameState.CallRpcOnPlayerKilled(
                receiverId: receiver.NumId,
                instigatorId: instigatorId,
                deathFlags: (byte) deathFlags);
        }

        protected virtual void OnCarDamaged(DamageEvent damageEvent)
        {
        }

        protected virtual void OnCarBroke(DamageEvent damageEvent)
        {
            // Every car break carries Impact. Suicide is added when the damage has no instigating
            // car.
            DeathFlags deathFlags = DeathFlags.Impact;

            DerbyCar receiverCar = (DerbyCar) damageEvent.Receiver;
            PlayerState receiver = receiverCar.Controller.Player;

            DerbyCar instigatorCar = damageEvent.Instigator as DerbyCar;
            PlayerState instigator = null;

            if (instigatorCar != null)
            {
                instigator = instigatorCar.Controller.Player;
            }
            else
            {
                deathFlags |= DeathFlags.Suicide;

                // Car committed suicide. Count as kill if was hit recently.
                if (receiverCar.TryGetRecentHitInstigator(
                    instigator: out instigatorCar))
                {
                    // The hitter's car may have lost its controller, in which case nobody is
                    // credited.
                    instigator = instigatorCar.Controller != null ?
                        instigatorCar.Controller.Player : null;
                    Debug.LogFormat(
                        format: "Car suicided but was recently hit by \"{0}\". Suicide counts as a kill.",
                        args: instigator != null ? instigator.Name : string.Empty);
                }
            }

            // This hook lets subclasses adjust the flags after the instigator is known and before
            // the kill is counted and broadcast.
            ModifyDeathFlags(receiver, instigator, ref deathFlags);

            OnPlayerKilled(receiver, instigator, deathFlags);
        }

        protected virtual void ModifyDeathFlags(PlayerState receiver,
            PlayerState instigator, ref DeathFlags flags)
        {
        }

        #endregion

        #region Start, end and restart

        public virtual void StartRound()
        {
            // Clears all three flags first, so StartRound can also restart a round that is already
            // running, as the startround command does.
            HasRoundStarted = false;
            HasRoundEnded = false;
            HasCountdownEnded = false;

            ResetScores();
            
            DerbyGameState.RoundDuration = RoundDuration;

            float countdown = GetCountdownDuration();
            
            // Example: at time 100 with a 3-second countdown, the round starts at 103; with a time
            // limit and RoundDuration 120, RoundEndTime is 223.
            RoundStartTime = NetplayManager.Time + countdown;

            // The countdown is treated as already ended only when it is effectively zero;
            // otherwise the coroutine below sets the flag later.
            HasCountdownEnded = System.Math.Abs(countdown) < 0.001f;
            
            // Round ends after time limit is reached. Round could also end
            // if certain objectives had been completed.
            if (HasTimeLimit)
            {
                RoundEndTime = RoundStartTime + RoundDuration;
            }

            RespawnPlayers();
            
            // Set only after RespawnPlayers has run.
            HasRoundStarted = true;

            if (!HasCountdownEnded)
            {
                StartCoroutine(StartCountdown());
            }
            else
            {
                OnCountdownFinished();
            }
        }

        private IEnumerator StartCountdown()
        {
            // Re-reads GetCountdownDuration rather than reusing the value from StartRound, and
            // waits in local scaled time.
            yield return new WaitForSeconds(GetCountdownDuration());
            
            OnCountdownFinished();
        }

        protected virtual void OnCountdownFinished()
        {
            HasCountdownEnded = true;
        }

        public virtual void EndRound()
        {
            HasRoundEnded = true;

            // A LAN game with at most one human player stays on the results instead of returning
            // to the lobby; -1 marks that no return is scheduled.
            if (!Server.Settings.IsLanGame || HumanPlayers.Count > 1)
            {
                StartCoroutine(ReturnToLobby());    
            }
            else
            {
                DerbyGameState.ReturnToLobbyTime = -1.0f;
            }
        }
        
        private IEnumerator ReturnToLobby()
        {
            float returnToLobbyTime =
                NetplayManager.Time + ConVarReturnToLobbyDelay.Value;

            // Publishing the target time lets others read when the lobby return will happen before
            // the wait begins.
            DerbyGameState.ReturnToLobbyTime = returnToLobbyTime;
            yield return NetworkTools.WaitForTimeReached(
                targetTime: returnToLobbyTime);
            
            ServerSettings nextMatchSettings = Server.Settings;
            SceneInfo sceneInfo = SceneManager.GetSceneInfo(nextMatchSettings.Scene);
            if (sceneInfo != null)
            {
                int sceneIndex = LevelRotation.IndexOf(sceneInfo);
                if (sceneIndex != -1)
                {
                    // Example: with rotation [A, B, C] and the current scene C at index 2, the
                    // next scene is A; a scene not in the rotation is left unchanged.
                    int newSceneIndex = sceneIndex == LevelRotation.Count - 1 ?
                        0 : sceneIndex + 1;
                    nextMatchSettings.Scene = LevelRotation[newSceneIndex].FileName;
                }
            }

            // Flags the lobby mode that play is returning from a match, and hands it the settings
            // prepared for the next match.
            DerbyLobbyGameMode.IsReturningFromGameplay = true;
            LobbyGameMode.PendingServerSettings = nextMatchSettings;
            ServerSettings settings = Server.Settings;
            settings.GameMode = GameTypeManager.GetGameMode<DerbyLobbyGameMode>();
            settings.Scene = Manager<SceneManager>.Instance.MainMenuScene.FileName;
            
            // Takes the updated maximum amount of players
            settings.MaxPlayers = LobbyGameMode.PendingServerSettings.MaxPlayers;

            Server.ChangeSettings(settings);
        }

        private void UpdateStartWhenPlayersReady()
        {
            if (HasRoundStarted)
            {
                return;
            }
            
            bool allReady = true;
            
            // A client counts as ready only if it is ready and each of its players has a player
            // state that finished joining. With no clients at all, allReady stays true and the
            // round starts at once.
            for (int i = 0; i < ClientInfos.Count; i++)
            {
                ClientInfo clientInfo = ClientInfos[i];
                if (!clientInfo.IsReady)
                {
                    allReady = false;
                    break;
                }

                List<PlayerInfo> players = clientInfo.Players;
                for (int j = 0; j < players.Count; j++)
                {
                    PlayerInfo player = players[j];
                    PlayerState state = player.PlayerState;
                    
                    if (state == null || !state.HasFinishedJoining)
                    {
                        allReady = false;
                        // Leaves only the inner loop; the outer loop continues, but allReady stays
                        // false.
                        break;
                    }
                }
            }

            currentReadyWaitTime += Time.deltaTime;

            // Once the accumulated wait exceeds the limit, which defaults to 15 seconds, the round
            // starts even with unready clients.
            if (currentReadyWaitTime > MaxReadyWaitTime.Value)
            {
                Debug.LogWarningFormat(
                    format: "Not all players responded in time (max wait time is {0} seconds). Force starting round...",
                    args: MaxReadyWaitTime.Value);
                allReady = true;
            }

            if (allReady)
            {
                // Bots are topped up just before StartRound so they are present when it respawns
                // players.
                AddBots();

                StartRound();
            }
        }

        #endregion
        
        /// <summary>
        /// Virtual so subclasses can use a countdown other than sv_countdown. It is read both by
        /// StartRound and by the countdown coroutine.
        /// </summary>
        protected virtual float GetCountdownDuration()
        {
            return ConVarCountdown.Value;
        }

        #region Static console commands

        private static void CmdStartRound()
        {
            // Console commands are static, so they do nothing when no derby mode has set Instance.
            if (Instance == null)
            {
                return;
            }

            Instance.StartRound();
        }

        private static void CmdEndRound()
        {
            if (Instance == null)
            {
                return;
            }
            
            // Ending is ignored unless a round has started and not yet ended.
            if (!Instance.IsRoundInProgress)
            {
                return;
            }

            Instance.EndRound();
        }

        #endregion
    }
}
