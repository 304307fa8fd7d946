namespace Derby.Gameplay.GameModes.Deathmatch
{
	using global::Derby.Gameplay.GameModes.Deathmatch.Menus;
	using global::Derby.Gameplay.GameModes.Derby;
	using global::Derby.Gameplay.GameModes.Destruction;
	using global::Derby.Progression;
	using global::Derby.UI.Menus;
	using AlvoLor.Networking;
	using AlvoLor.UI;
	using AlvoLor.World.Actors.Pawns;
	using AlvoLor.World.Camera;
	using AlvoLor.World.Camera.Controllers;
	using AlvoLor.World.Controlling;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;

	/// <summary>
	/// Deathmatch ranks players purely by score and follows the killer with the camera after the
	/// local player dies.
	/// </summary>
	public class DeathmatchGameState: DestructionGameState
	{
		public static DeathmatchGameState Instance { get; private set; }
		
		/// <summary>
		/// A list of all players, sorted from the best
		/// to the worst based on their score.
		/// </summary>
		public List<DerbyPlayerState> Rankings { get; protected set; }

		/// <summary>
		/// The ranking position of the local player.
		/// -1 means no ranking.
		/// </summary>
		public int LocalPlayerRanking { get; protected set; }

		
		protected override void Awake()
		{
			base.Awake();

			// Set before anything else reads it; the result menu reads Rankings through this
			// static instance.
			Instance = this;
			Rankings = new List<DerbyPlayerState>();
		}
		
		protected override void StartRound()
		{
			base.StartRound();

			// initial rankings
			UpdateRankings();
		}

		protected override void OnPlayerStateAdded(PlayerState playerState)
		{
			base.OnPlayerStateAdded(playerState);

			// The cast assumes every player state in this mode is a DerbyPlayerState; any other
			// type throws here.
			Rankings.Add((DerbyPlayerState)playerState);

			UpdateRankings();
		}

		protected override void OnPlayerStateRemoved(PlayerState playerState)
		{
			base.OnPlayerStateRemoved(playerState);

			Rankings.Remove((DerbyPlayerState)playerState);

			UpdateRankings();
		}

		protected override void OnPlayerScoreChanged(DerbyPlayerState player, int oldScore, int newScore)
		{
			base.OnPlayerScoreChanged(player, oldScore, newScore);

			UpdateRankings();
		}

		protected override void OnLocalPlayerKilled(PlayerState receiver, PlayerState instigator, DeathFlags deathFlags)
		{
			base.OnLocalPlayerKilled(receiver, instigator, deathFlags);

			// The death camera only runs while the killer still has a pawn and the round is live,
			// so it never fights the end-of-round winner camera.
			if (instigator != null &&
				instigator.Controller.Pawn != null &&
				!HasRoundEnded)
			{
				StartCoroutine(UpdateDeathCamera(instigator));
			}
		}

		private IEnumerator UpdateDeathCamera(PlayerState instigator)
		{
			PlayerCameraManager playerCameraManager = LocalPlayerState.Controller.PlayerCameraManager;
			
			UnityEngine.Camera playerCamera = playerCameraManager.Camera;
			// Both early exits leave the camera untouched when there is nothing to look from or
			// at.
			if (playerCamera == null) yield break;
			
			var instigatorPawn = instigator.Controller.Pawn;
			if (instigatorPawn == null) yield break;

			// change camera view to the instigator
			playerCameraManager.SetViewTarget(instigatorPawn);

			// first move the camera a bit using look at controller
			playerCameraManager.SetCameraController<LookAtCameraController>(true);

			// The look-at view holds for two seconds before switching to the chase camera and
			// showing the menu.
			yield return new WaitForSeconds(2f);
			if (HasRoundEnded) yield break;
			
			playerCameraManager.SetCameraController<CarThirdPersonCameraController>(false);

			// show new menu for death
			var deathCamMenu = MenuManager.ActivateMenu<DeathCamMenu>();

			// Rankings may have changed during the wait, so the position is read now; a killer who
			// left gives -1 and shows as 0.
			var derbyPlayerInstigator = (DerbyPlayerState)instigator;

			// check instigator position in rankings
			int position = Rankings.IndexOf(derbyPlayerInstigator);

			deathCamMenu.SetPlayer(derbyPlayerInstigator, position + 1);
		}
		
		/// <summary>
		/// Runs on every join, leave and score change so the order and LocalPlayerRanking stay
		/// current.
		/// </summary>
		protected virtual void UpdateRankings()
		{
			// sort rankings by score (higher score first)
			Rankings.Sort((p1, p2) => p2.Score.CompareTo(p1.Score));

			// update current local player ranking position
			LocalPlayerRanking = GetRankingPosition((DerbyPlayerState)LocalPlayerState);
		}
		
		protected override void UpdatePlayerProfile(DerbyPlayerState playerState, DerbyPlayerProfile playerProfile)
		{
			// did the player win the game?
			bool playerWonGame = Rankings.IndexOf(playerState) == 0;
			// Only index 0 counts as a win; ties are settled by whatever order Sort leaves them
			// in.
			if (playerWonGame)
			{
				playerProfile.MatchesWon++;
			}

			// Runs after MatchesWon is bumped so the base update sees the new count.
			base.UpdatePlayerProfile(playerState, playerProfile);
		}
		
		protected override void EndRound()
		{
			base.EndRound();

			// Players who joined after the round ended skip the winner notification and camera
			// move.
			if (Rankings.Count > 0 &&
				!JoinedAfterRoundEnded)
			{
				// announce the winner of the game
				DerbyPlayerState winner = Rankings[0];

				NotificationHud.gameObject.SetActive(true);
				NotificationHud.ShowWinnerNotification(winner);

				// when game ends move the camera to the player
				Pawn pawn = winner.Controller.Pawn;
				if (pawn != null)
				{
					PlayerCameraManager cameraManager = LocalPlayerState.Controller.PlayerCameraManager;
					cameraManager.SetViewTarget(pawn);
					cameraManager.SetCameraController<CarThirdPersonCameraController>(false);
				}
			}
		}
		
		public override ScoreMenu GetScoreMenuPrefab()
		{
			return MenuManager.GetMenuPrefab<DeathmatchResultMenu>();
		}
		
		public override int GetRankingPosition(DerbyPlayerState player)
		{
			int position = Rankings.IndexOf(player);
			// Turns the zero-based index into a one-based place, keeping -1 for an unranked
			// player.
			return position == -1 ? position : position + 1;
		}
	}
}
