/*
 * Runs the client side of a derby round and carries the local player's progress from that round
 * into the saved profile. Server-set synced flags drive the flow: round start runs StartRound,
 * countdown end enables input, and round end runs EndRound, which then shows the round-end menu
 * after a delay. The local player's score, kill and death changes go to the cheat detector, and
 * accepted score gains become round XP. Completed challenges add challenge XP to the same
 * PlayerStatsProgression. UpdatePlayerProfile writes these totals to the profile once, at round
 * end or on an early stop, and only if no cheat was detected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Derby.Actors.Cars.Derby;
using Derby.Gameplay.GameModes.Derby.AntiCheat;
using Derby.Gameplay.GameModes.Derby.Hud;
using Derby.Progression;
using Derby.Progression.Challenges;
using Derby.UI;
using Derby.UI.HudParts;
using Derby.UI.Menus;
using Derby.UI.Menus.RoundEnd;
using GameAnalyticsSDK;
using AlvoLor.Gameplay.GameType;
using AlvoLor.Networking;
using AlvoLor.Networking.Tools;
using AlvoLor.UI;
using AlvoLor.UI.Hud;
using AlvoLor.World.Actors;
using AlvoLor.World.Actors.Pawns;
using AlvoLor.World.Controlling;

using UnityEngine.Networking;
using UnityEngine;

namespace Derby.Gameplay.GameModes.Derby
{
	public abstract class DerbyGameState : GameState
	{
		public delegate void PlayerKilledEventHandler(PlayerState receiver, PlayerState instigator, DeathFlags deathFlags);

		/// <summary>
		/// Counts what the local profile gains during one round: per-challenge completion counts,
		/// XP split into round and challenge parts, and the starting level, XP and time, so the
		/// gain can be compared against them.
		/// </summary>
		public class PlayerStatsProgression
		{
			public DerbyPlayerProfile Profile { get; private set; }

			public Dictionary<Challenge, int> CompletedChallenges { get; private set; }

			public float StartTime { get; private set; }

			public int StartingLevel { get; private set; }

			public int StartingXp { get; private set; }

			public int RoundXp { get; private set; }

			public int ChallengeXp { get; private set; }

			/// <summary>
			/// Clamped so a StartTime later than the current unscaled time yields 0 rather than a
			/// negative duration.
			/// </summary>
			public float PlayTime => Mathf.Max(Time.unscaledTime - StartTime, 0f);

			public PlayerStatsProgression(DerbyPlayerProfile profile)
			{
				Profile = profile;
				CompletedChallenges = new Dictionary<Challenge, int>();
				// Clear reads Profile.Level and Profile.Xp, so the profile must already be set
				// when it runs.
				Clear();
			}

			public void AddCompletedChallenge(Challenge challenge)
			{
				// TryGetValue leaves value at 0 for an unseen challenge, so its first completion
				// stores 1 and a repeat stores 2.
				CompletedChallenges.TryGetValue(challenge, out var value);
				CompletedChallenges[challenge] = value + 1;
				AddChallengeXp(challenge.XpReward);
			}

			/// <summary>
			/// Called at each round start, which rebases the start time and starting level and XP
			/// on the profile as it stands then.
			/// </summary>
			public void Clear()
			{
				StartTime = Time.unscaledTime;
				StartingLevel = Profile.Level;
				StartingXp = Profile.Xp;
				RoundXp = 0;
				ChallengeXp = 0;
				CompletedChallenges.Clear();
			}

			/// <summary>
			/// XP goes into the profile at once, as well as into RoundXp. Zero or negative amounts
			/// are ignored, so a score drop never removes XP.
			/// </summary>
			public void AddRoundXp(int roundXpAdd)
			{
				if (roundXpAdd > 0)
				{
					RoundXp += roundXpAdd;
					Profile.Xp += roundXpAdd;
				}
			}

			private void AddChallengeXp(int challengeXpAdd)
			{
				if (challengeXpAdd > 0)
				{
					ChallengeXp += challengeXpAdd;
					Profile.Xp += challengeXpAdd;
				}
			}
		}

		[SyncVar(hook = "SetRoundStartTime")]
		private float roundStartTime;

		[SyncVar(hook = "SetRoundEndTime")]
		private float roundEndTime;

		private float roundDuration;

		[SyncVar(hook = "SetHasRoundStarted")]
		private bool hasRoundStarted;

		[SyncVar(hook = "SetHasRoundEnded")]
		private bool hasRoundEnded;

		[SyncVar(hook = "SetHasCountdownEnded")]
		private bool hasCountdownEnded;

		protected DerbyCar LocalCar;

		private CheatDetector cheatDetector;

		[SyncVar]
		private float returnToLobbyTime;

		/// <summary>
		/// Each of these properties marks its field dirty under its own bit (1, 2, 4, 8, 16, 32) so
		/// that only changed fields are sent. The hooked ones also run the matching Set method.
		/// </summary>
		public float NetworkroundStartTime { get { return roundStartTime; } set { SetSyncVarHooked(value, ref roundStartTime, 1u, SetRoundStartTime); } }
		public float NetworkroundEndTime { get { return roundEndTime; } set { SetSyncVarHooked(value, ref roundEndTime, 2u, SetRoundEndTime); } }
		public bool NetworkhasRoundStarted { get { return hasRoundStarted; } set { SetSyncVarHooked(value, ref hasRoundStarted, 4u, SetHasRoundStarted); } }
		public bool NetworkhasRoundEnded { get { return hasRoundEnded; } set { SetSyncVarHooked(value, ref hasRoundEnded, 8u, SetHasRoundEnded); } }
		public bool NetworkhasCountdownEnded { get { return hasCountdownEnded; } set { SetSyncVarHooked(value, ref hasCountdownEnded, 16u, SetHasCountdownEnded); } }
		public float NetworkreturnToLobbyTime { get { return returnToLobbyTime; } set { SetSyncVar(value, ref returnToLobbyTime, 32u); } }

		public DerbyHudPart DerbyHudPart { get; private set; }

		public NotificationHudPart NotificationHud { get; private set; }

		public float RoundStartTime
		{
			get
			{
				return roundStartTime;
			}
			set
			{
				NetworkroundStartTime = value;
			}
		}

		public float RoundEndTime
		{
			get
			{
				return roundEndTime;
			}
			set
			{
				NetworkroundEndTime = value;
			}
		}

		public float RoundDuration
		{
			get
			{
				return roundDuration;
			}
			set
			{
				roundDuration = value;
			}
		}

		public bool HasRoundStarted
		{
			get
			{
				return hasRoundStarted;
			}
			set
			{
				NetworkhasRoundStarted = value;
			}
		}

		public bool HasRoundEnded
		{
			get
			{
				return hasRoundEnded;
			}
			set
			{
				NetworkhasRoundEnded = value;
			}
		}

		public bool HasCountdownEnded
		{
			get
			{
				return hasCountdownEnded;
			}
			set
			{
				NetworkhasCountdownEnded = value;
			}
		}

		/// <summary>
		/// True from the end of the countdown until the round ends. It does not check
		/// hasRoundStarted.
		/// </summary>
		public bool IsRoundInProgress => hasCountdownEnded && !hasRoundEnded;

		/// <summary>
		/// Measured against the networked clock, so it is negative during the countdown while
		/// RoundStartTime still lies ahead.
		/// </summary>
		public float ElapsedRoundTime => NetplayManager.Time - RoundStartTime;

		public static DerbyGameState Instance { get; private set; }

		public PlayerStatsProgression StatsProgression { get; private set; }

		public bool JoinedAfterRoundEnded { get; private set; }

		public float ReturnToLobbyTime
		{
			get
			{
				return returnToLobbyTime;
			}
			set
			{
				NetworkreturnToLobbyTime = value;
			}
		}

		public event PlayerKilledEventHandler OnPlayerKilledEvent;

		public event Action OnRoundStarted;

		public event Action OnRoundEnded;

		public abstract ScoreMenu GetScoreMenuPrefab();

		public abstract int GetRankingPosition(DerbyPlayerState player);

		protected override void Awake()
		{
			base.Awake();
			Instance = this;
			StatsProgression = new PlayerStatsProgression(DerbyPlayerProfile.Instance);
			// The cast throws if the configured game mode prefab is not a DerbyGameMode.
			DerbyGameMode derbyGameMode = (DerbyGameMode)base.GameModePrefab;
			cheatDetector = derbyGameMode.CreateCheatDetector();
		}

		public override void OnStartClient()
		{
			base.OnStartClient();
			ChallengeManager.StartTracking();
			ChallengeManager.OnChallengeCompleted += OnChallengeCompleted;
			DerbyPlayerProfileManager.OnPlayerLeveledUp += OnLocalPlayerLeveledUp;
			MenuManager.ActivateMenu<WaitingForPlayersMenu>();
			HudManager.IsHudEnabled = false;
			// Covers joins during a round or after it: synced values already hold the server
			// state, so the matching hook path is replayed by hand. A join after the end marks
			// JoinedAfterRoundEnded so EndRound skips the profile update.
			if (HasRoundEnded)
			{
				JoinedAfterRoundEnded = true;
				EndRound();
			}
			else if (HasRoundStarted)
			{
				StartRound();
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			ChallengeManager.StopTracking();
			ChallengeManager.OnChallengeCompleted -= OnChallengeCompleted;
			DerbyPlayerProfileManager.OnPlayerLeveledUp -= OnLocalPlayerLeveledUp;
		}

		protected override void OnLocalPlayerFinishedJoining(PlayerState player)
		{
			base.OnLocalPlayerFinishedJoining(player);
			RequestSpawn(player.ControllerId);
		}

		protected override void LoadHudParts()
		{
			base.LoadHudParts();
			DerbyHudPart = HudManager.GetHudPart<DerbyHudPart>();
			NotificationHud = HudManager.GetHudPart<NotificationHudPart>();
		}

		/// <summary>
		/// The HUD refreshes only after the countdown, while the countdown itself is shown by
		/// DerbyHudPart.StartCountdown.
		/// </summary>
		protected override void Update()
		{
			base.Update();
			if (HasCountdownEnded)
			{
				UpdateHud();
			}
		}

		protected override void UpdateHud()
		{
			base.UpdateHud();
			if (!(base.LocalPlayerState == null) && !(DerbyHudPart == null))
			{
				// When the local pawn is not a DerbyCar, LocalCar is null and health and nitro
				// show as empty.
				if (LocalCar != null)
				{
					DerbyHudPart.SetPlayerHealth(LocalCar.Health, LocalCar.MaxHealth);
					DerbyHudPart.SetNitro(LocalCar.NitroTimeLeft, LocalCar.MaxNitroTime);
				}
				else
				{
					DerbyHudPart.SetPlayerHealth(0, 0);
					DerbyHudPart.SetNitro(0f, 1f);
				}
			}
		}

		protected override void Stop(DisconnectReason reason)
		{
			// Saves the profile for a round left before its end; MatchesPlayed rises but
			// MatchesCompleted does not. After the round has ended, EndRound has already saved it.
			if (!HasRoundEnded)
			{
				UpdatePlayerProfile();
			}
			base.Stop(reason);
		}

		protected virtual void OnChallengeCompleted(Challenge challenge)
		{
			DerbyHudPart.ShowChallengeCompletionNotification(challenge);
			StatsProgression.AddCompletedChallenge(challenge);
		}

		protected virtual void OnApplicationPause(bool isPaused)
		{
			if (isPaused)
			{
				// Pausing the app drops the connection at once instead of keeping a suspended
				// session.
				NetplayManager.DisconnectImmediate();
			}
		}

		protected virtual void SetRoundStartTime(float newRoundStartTime)
		{
			RoundStartTime = newRoundStartTime;
		}

		protected virtual void SetRoundEndTime(float endTime)
		{
			RoundEndTime = endTime;
		}

		protected virtual void SetHasRoundStarted(bool newHasRoundStarted)
		{
			hasRoundStarted = newHasRoundStarted;
			if (hasRoundStarted)
			{
				StartRound();
			}
		}

		protected virtual void SetHasRoundEnded(bool newHasRoundEnded)
		{
			hasRoundEnded = newHasRoundEnded;
			if (hasRoundEnded)
			{
				EndRound();
			}
		}

		protected virtual void SetHasCountdownEnded(bool newHasCountdownEnded)
		{
			hasCountdownEnded = newHasCountdownEnded;
			// The start flag is also required so input is never enabled before StartRound has run.
			if (hasCountdownEnded && hasRoundStarted)
			{
				OnCountdownFinished();
			}
		}

		protected virtual void StartRound()
		{
			// Resets per-round XP and challenge tracking before input is locked and the countdown
			// begins.
			StatsProgression.Clear();
			ChallengeManager.ResetChallengeTracking();
			SetLocalPlayersInputEnabled(inputEnabled: false);
			MenuManager.DeactivateMenus();
			HudManager.IsHudEnabled = true;
			if (DerbyHudPart != null)
			{
				DerbyHudPart.gameObject.SetActive(value: true);
				NotificationHud.gameObject.SetActive(value: false);
				if (!hasCountdownEnded)
				{
					DerbyHudPart.StartCountdown(RoundStartTime);
				}
			}
			// A client that joins after the countdown gets input at once. Otherwise
			// OnCountdownFinished is scheduled against RoundStartTime.
			if (!hasCountdownEnded)
			{
				StartCoroutine(NetworkTools.WaitForTimeReached(RoundStartTime, OnCountdownFinished));
			}
			else
			{
				OnCountdownFinished();
			}
			if (this.OnRoundStarted != null)
			{
				this.OnRoundStarted();
			}
			Debug.Log("Round started on GameState");
		}

		protected virtual void OnCountdownFinished()
		{
			SetLocalPlayersInputEnabled(inputEnabled: true);
		}

		protected virtual void EndRound()
		{
			MenuManager.DeactivateMenus();
			SetLocalPlayersInputEnabled(inputEnabled: false);
			// Resetting each controller clears any input still held from play, along with
			// disabling input.
			for (int i = 0; i < base.LocalPlayers.Count; i++)
			{
				Controller controller = base.LocalPlayers[i].Controller;
				controller.ResetInput();
			}
			DerbyHudPart.gameObject.SetActive(value: false);
			if (this.OnRoundEnded != null)
			{
				this.OnRoundEnded();
			}
			// A player who joined after the round ended took no part in it, so the profile is left
			// untouched.
			if (!JoinedAfterRoundEnded)
			{
				UpdatePlayerProfile();
			}
			// Late joiners see the round-end menu after 1 second; players who took part see it
			// after 3 seconds.
			StartCoroutine(ShowRoundEndMenuDelayed(JoinedAfterRoundEnded ? 1f : 3f));
			GameAnalytics.NewDesignEvent("player:completedround");
			Debug.Log("Round ended on GameState.");
		}

		private static IEnumerator ShowRoundEndMenuDelayed(float delay)
		{
			yield return new WaitForSeconds(delay);
			ShowRoundEndMenu();
		}

		private static void ShowRoundEndMenu()
		{
			HudManager.IsHudEnabled = false;
			MenuManager.DeactivateMenus();
			MenuManager.ActivateMenu<RoundEndMenu>();
		}

		[ClientRpc]
		public void RpcOnPlayerKilled(NetworkInstanceId receiverId, NetworkInstanceId instigatorId, byte flags)
		{
			PlayerState receiver = GetPlayerState(receiverId);
			PlayerState instigator = GetPlayerState(instigatorId);
			// A missing instigator is passed on as null, but without a receiver the kill is
			// dropped.
			if (!(receiver == null))
			{
				OnPlayerKilled(receiver, instigator, (DeathFlags)flags);
			}
		}

		private void SetLocalPlayersInputEnabled(bool inputEnabled)
		{
			for (int i = 0; i < base.LocalPlayers.Count; i++)
			{
				base.LocalPlayers[i].Controller.InputEnabled = inputEnabled;
			}
			// Bots are driven only where the server is active, so their input is toggled only
			// there.
			if (NetworkServer.active)
			{
				for (int j = 0; j < base.BotPlayers.Count; j++)
				{
					base.BotPlayers[j].Controller.InputEnabled = inputEnabled;
				}
			}
		}

		protected virtual void OnPlayerKilled(PlayerState receiver, PlayerState instigator, DeathFlags flags = default(DeathFlags))
		{
			if (this.OnPlayerKilledEvent != null)
			{
				this.OnPlayerKilledEvent(receiver, instigator, flags);
			}
			if (receiver.isLocalPlayer)
			{
				OnLocalPlayerKilled(receiver, instigator, flags);
			}
		}

		protected override void OnPlayerStateAdded(PlayerState playerState)
		{
			base.OnPlayerStateAdded(playerState);
			DerbyPlayerState derbyPlayerState = (DerbyPlayerState)playerState;
			derbyPlayerState.OnScoreChanged += OnPlayerScoreChanged;
			derbyPlayerState.OnKillsChanged += OnPlayerKillsChanged;
			derbyPlayerState.OnDeathsChanged += OnPlayerDeathsChanged;
			// No join notice for the local player, bots, or before the round starts, and none
			// while the derby HUD is missing.
			if (!derbyPlayerState.isLocalPlayer && HasRoundStarted && DerbyHudPart != null && !derbyPlayerState.IsBot)
			{
				string notification = $"{TextTools.ToRichText(playerState.Name)} joined the game";
				DerbyHudPart.ShowNotification(notification, 3f);
			}
		}

		protected override void OnPlayerStateRemoved(PlayerState playerState)
		{
			base.OnPlayerStateRemoved(playerState);
			DerbyPlayerState derbyPlayerState = (DerbyPlayerState)playerState;
			derbyPlayerState.OnScoreChanged -= OnPlayerScoreChanged;
			derbyPlayerState.OnKillsChanged -= OnPlayerKillsChanged;
			derbyPlayerState.OnDeathsChanged -= OnPlayerDeathsChanged;
			if (!derbyPlayerState.isLocalPlayer && HasRoundStarted && DerbyHudPart != null)
			{
				string notification = $"{TextTools.ToRichText(derbyPlayerState.Name)} left the game";
				DerbyHudPart.ShowNotification(notification, 3f);
			}
		}

		protected virtual void OnPlayerScoreChanged(DerbyPlayerState player, int oldScore, int newScore)
		{
			// The score gain counts as XP only for the local player and only if the detector
			// accepts the change. For example, a change from 120 to 150 adds 30 XP, and a change
			// from 150 to 120 adds 0.
			if (player.isLocalPlayer && cheatDetector.EvaluateScoreChange(oldScore, newScore))
			{
				int roundXpAdd = Mathf.Max(newScore - oldScore, 0);
				StatsProgression.AddRoundXp(roundXpAdd);
			}
		}

		protected virtual void OnPlayerKillsChanged(DerbyPlayerState player, int oldKills, int newKills)
		{
			if (player.isLocalPlayer)
			{
				cheatDetector.EvaluateKills(oldKills, newKills);
			}
		}

		protected virtual void OnPlayerDeathsChanged(DerbyPlayerState player, int oldDeaths, int newDeaths)
		{
			if (player.isLocalPlayer)
			{
				cheatDetector.EvaluateDeaths(oldDeaths, newDeaths);
			}
		}

		protected override void OnLocalPlayerPawnChanged(PlayerState player, Pawn newPawn, Pawn oldPawn)
		{
			base.OnLocalPlayerPawnChanged(player, newPawn, oldPawn);
			DerbyCar oldCar = oldPawn as DerbyCar;
			DerbyCar newCar = newPawn as DerbyCar;
			// Handlers come off the old pawn before going on the new one so a respawn never leaves
			// double subscriptions. OnDamaged exists on any Pawn, while OnHitOpponent needs a
			// DerbyCar.
			if (oldPawn != null)
			{
				oldPawn.OnDamaged -= OnLocalPlayerDamaged;
			}
			if (newPawn != null)
			{
				newPawn.OnDamaged += OnLocalPlayerDamaged;
			}
			if (oldCar != null)
			{
				oldCar.OnHitOpponent -= OnLocalPlayerDamagedOpponent;
			}
			if (newCar != null)
			{
				newCar.OnHitOpponent += OnLocalPlayerDamagedOpponent;
			}
			LocalCar = newCar;
			DerbyHudPart.gameObject.SetActive(value: true);
			NotificationHud.gameObject.SetActive(value: false);
			MenuManager.DeactivateMenus();
		}

		protected virtual void OnLocalPlayerDamaged(AlvoLor.World.Damage.DamageEvent damageEvent)
		{
		}

		public virtual void OnLocalPlayerDamagedOpponent(DerbyCar derbyCar, DerbyCar receiver, AlvoLor.World.Damage.DamageEvent damageEvent)
		{
		}

		protected virtual void OnLocalPlayerKilled(PlayerState receiver, PlayerState instigator, DeathFlags deathFlags)
		{
		}

		protected virtual void OnLocalPlayerLeveledUp(DerbyPlayerProfile profile)
		{
			// Any level-up of the local profile resends player profiles.
			SendPlayerProfiles();
		}

		protected void UpdatePlayerProfile()
		{
			// When a cheat has been detected, nothing from this round is saved. The warning is
			// logged only in the editor.
			if (cheatDetector.HasDetectedCheat)
			{
				if (Application.isEditor)
				{
					Debug.LogWarning("Cheats were detected. Not updating profile to avoid stat corruption.");
				}
			}
			else
			{
				DerbyPlayerState playerState = (DerbyPlayerState)base.LocalPlayerState;
				DerbyPlayerProfile profile = DerbyPlayerProfile.Instance;
				UpdatePlayerProfile(playerState, profile);
			}
		}

		protected virtual void UpdatePlayerProfile(DerbyPlayerState playerState, DerbyPlayerProfile playerProfile)
		{
			// Score gets both XP parts together. Profile.Xp already took these amounts as they
			// were earned.
			playerProfile.Score += StatsProgression.RoundXp + StatsProgression.ChallengeXp;
			playerProfile.Kills += playerState.Kills;
			playerProfile.Deaths += playerState.Deaths;
			playerProfile.MatchesPlayed++;
			if (hasRoundEnded)
			{
				playerProfile.MatchesCompleted++;
			}
			// The elapsed time from StatsProgression is added before Save writes the profile.
			playerProfile.PlayTime += StatsProgression.PlayTime;
			playerProfile.Save();
		}
	}
}
