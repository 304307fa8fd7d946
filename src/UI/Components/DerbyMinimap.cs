/*
 * Extends the minimap so derby players get indicators tinted with their player color, and those
 * indicators turn a set death color when the pawn dies. Each pawn change moves the death
 * subscription from the old pawn to the new one, and destruction removes it from every player's
 * current pawn.
 */
namespace Derby.UI.Components
{
	using AlvoLor.UI.Components;
	using UnityEngine;

	public class DerbyMinimap : Minimap
	{
		/// <summary>
		/// Default is half-transparent black.
		/// </summary>
		public Color PlayerSpriteDeathColor = new Color(0.0f, 0.0f, 0.0f, 0.5f);
		
		protected override Minimap.Indicator CreatePlayerIndicator(AlvoLor.Networking.PlayerState player)
		{
			Gameplay.GameModes.Derby.DerbyPlayerState derbyPlayer = player as Derby.Gameplay.GameModes.Derby.DerbyPlayerState;

			if (derbyPlayer == null)
			{
				return base.CreatePlayerIndicator(player);
			}

            // Requires the player's controller to have a pawn, because its transform is read next.
            AlvoLor.World.Actors.Pawns.Pawn pawn = player.Controller.Pawn;
            
			return this.CreateIndicator(pawn.Transform, this.PlayerSprite, derbyPlayer.Color);
		}

		protected override void OnPlayerPawnChanged(AlvoLor.Networking.PlayerState player, AlvoLor.World.Actors.Pawns.Pawn newPawn, AlvoLor.World.Actors.Pawns.Pawn oldPawn)
		{
			base.OnPlayerPawnChanged(player, newPawn, oldPawn);

			if (oldPawn != null)
			{
				oldPawn.OnDeath -= this.OnPlayerPawnDeath;
			}

			if (newPawn != null)
			{
                newPawn.OnDeath += this.OnPlayerPawnDeath;
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (AlvoLor.Gameplay.GameType.GameState.Instance != null)
			{
				foreach (AlvoLor.Networking.PlayerState player in AlvoLor.Gameplay.GameType.GameState.Instance.Players)
				{
					if (player.Controller != null && player.Controller.Pawn != null)
					{
						player.Controller.Pawn.OnDeath -= this.OnPlayerPawnDeath;
					}
				}
			}
		}

        private void OnPlayerPawnDeath(AlvoLor.World.Damage.DamageEvent damageEvent)
		{
            // The death event's receiver is expected to be a pawn, and the indicator is found
            // through that pawn's controller's player.
            AlvoLor.World.Actors.Pawns.Pawn pawn = (AlvoLor.World.Actors.Pawns.Pawn)damageEvent.Receiver;

            AlvoLor.Networking.PlayerState player = pawn.Controller.Player;

			Minimap.Indicator indicator = this.GetIndicator(player);
			
			indicator.Image.color = this.PlayerSpriteDeathColor;
		}
	}
}
