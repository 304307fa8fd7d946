using System.Collections;
using Derby.Gameplay.GameModes.Destruction;
using AlvoLor.Networking;
using UnityEngine;

namespace Derby.Gameplay.GameModes.Deathmatch
{
	/// <summary>
	/// Free-for-all on a time limit; wrecked players (humans and bots) respawn while the round
	/// runs.
	/// </summary>
	public class DeathmatchGameMode : DestructionGameMode
	{
		/// <summary>
		/// Longer than the death cam's 2 s, so the camera menu doesn't reopen over the new life.
		/// </summary>
		public float RespawnDelay = 4f;

		protected override void Awake()
		{
			base.Awake();
			HasTimeLimit = true;
		}

		protected override void OnPlayerKilled(PlayerState receiver, PlayerState instigator, DeathFlags deathFlags = DeathFlags.None)
		{
			base.OnPlayerKilled(receiver, instigator, deathFlags);
			StartCoroutine(RespawnAfterDelay(receiver));
		}

		private IEnumerator RespawnAfterDelay(PlayerState player)
		{
			yield return new WaitForSeconds(RespawnDelay);
			if (IsRoundInProgress && player != null && Players.Contains(player))
			{
				RespawnPlayer(player);
			}
		}
	}
}
