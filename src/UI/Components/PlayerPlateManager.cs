/*
 * Keeps one player plate per player whose controller has a pawn, created from a prefab and tracked
 * both in a list and by player. It creates plates for current players on Awake and follows the
 * game state's join, leave and pawn change events, replacing a player's plate when their pawn
 * changes. Enabling or disabling the manager shows or hides every tracked plate, and each plate
 * reports its own destruction so both collections drop it.
 */
namespace Derby.UI.Components
{
	using System.Collections.Generic;
	using AlvoLor.Gameplay.GameType;
	using AlvoLor.Networking;
	using AlvoLor.World.Actors.Pawns;
	using UnityEngine;
	using UnityEngine.EventSystems;
	using Object = UnityEngine.Object;

	public class PlayerPlateManager : UIBehaviour
	{
		public PlayerPlate PlayerPlatePrefab;

		public Vector3 PlateOffset = new Vector3(0.0f, 1.7f, 0.0f);

		public bool ShowForLocalPlayer;

		private List<PlayerPlate> playerPlates;
		
		private Dictionary<PlayerState, PlayerPlate> playerPlatesByPlayer;
		
		protected override void Awake()
		{
			base.Awake();

			this.playerPlates = new List<PlayerPlate>();
			this.playerPlatesByPlayer = new Dictionary<PlayerState, PlayerPlate>();

			GameState gameState = GameState.Instance;

			gameState.OnPlayerJoined += this.CreatePlayerPlate;
			gameState.OnPlayerLeft += this.DestroyPlayerPlate;
			gameState.OnPlayerPawnChangedEvent += this.OnPlayerPawnChanged;

			for (int i = 0; i < gameState.Players.Count; i++)
			{
				PlayerState player = gameState.Players[i];

				// && binds tighter than ||, so the player is skipped when they are local with
				// ShowForLocalPlayer off, or when they have no pawn.
				if (player.isLocalPlayer && !this.ShowForLocalPlayer || player.Controller.Pawn == null)
				{
					continue;
				}

				this.CreatePlayerPlate(player);
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			this.SetPlayerPlatesEnabled(true);
		}

		protected override void OnDisable()
		{
			base.OnDisable();

			this.SetPlayerPlatesEnabled(false);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			GameState gameState = GameState.Instance;

			if (gameState != null)
			{
				gameState.OnPlayerJoined -= this.CreatePlayerPlate;
				gameState.OnPlayerLeft -= this.DestroyPlayerPlate;
				gameState.OnPlayerPawnChangedEvent -= this.OnPlayerPawnChanged;
			}
		}

		private void CreatePlayerPlates()
		{
			GameState gameState = GameState.Instance;
			List<PlayerState> players = gameState.Players;

			for (int i = 0; i < players.Count; i++)
			{
				PlayerState player = players[i];

				this.CreatePlayerPlate(player);
			}
		}

		private void CreatePlayerPlate(PlayerState player)
		{
			// Destroy existing plates.
			this.DestroyPlayerPlate(player);
			
			Pawn pawn = player.Controller.Pawn;

			if (pawn == null)
			{
				return;
			}
			
			PlayerPlate playerPlate = Object.Instantiate(this.PlayerPlatePrefab);
			// Setting Player binds the plate to the player's controller and current pawn.
			playerPlate.Player = player;
			playerPlate.Offset = this.PlateOffset;
			playerPlate.OnDestroyed += this.OnPlayerPlateDestroyed;

			this.playerPlates.Add(playerPlate);
			this.playerPlatesByPlayer[player] = playerPlate;
		}

		private void DestroyPlayerPlate(PlayerState player)
		{
			PlayerPlate playerPlate;

			if (!this.playerPlatesByPlayer.TryGetValue(player, out playerPlate))
			{
				return;
			}
			
			// Object.Destroy takes effect at the end of the frame, so the list and dictionary
			// entries are removed later, in OnPlayerPlateDestroyed.
			Object.Destroy(playerPlate.gameObject);
		}

		private void OnPlayerPlateDestroyed(PlayerPlate playerPlate)
		{
			this.playerPlates.Remove(playerPlate);

			PlayerPlate currentPlate;

			// A replacement plate may already be stored for this player by the time the old
			// plate's destruction reports in; the identity check keeps that newer entry.
			if (this.playerPlatesByPlayer.TryGetValue(playerPlate.Player, out currentPlate) && currentPlate == playerPlate)
			{
				this.playerPlatesByPlayer.Remove(playerPlate.Player);
			}
		}

		private void OnPlayerPawnChanged(PlayerState player, Pawn newPawn, Pawn oldPawn)
		{
			this.DestroyPlayerPlate(player);

			if (player.isLocalPlayer && !this.ShowForLocalPlayer)
			{
				return;
			}

			this.CreatePlayerPlate(player);
		}

		public PlayerPlate GetPlayerPlate(PlayerState player)
		{
			PlayerPlate playerPlate;
			
			return this.playerPlatesByPlayer.TryGetValue(player, out playerPlate) ? playerPlate : null;
		}

		private void SetPlayerPlatesEnabled(bool areEnabled)
		{
			// Null only if Awake has not yet built the list.
			if (this.playerPlates == null)
			{
				return;
			}

			for (int i = 0; i < this.playerPlates.Count; i++)
			{
				this.playerPlates[i].gameObject.SetActive(areEnabled);
			}
		}
	}
}
