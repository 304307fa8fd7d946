/*
 * Completes when the local player makes the first kill of a round. At round start, any player who
 * already has kills (for example, after joining mid-round) marks the first kill as taken. The
 * first kill with an instigator sets the flag, and the count rises only when that instigator is
 * local. Kills without an instigator are ignored and do not use up the first kill. Only
 * ResetTracking clears the flag, so it must run between rounds for the challenge to fire again.
 */
using Derby.Gameplay;
using Derby.Gameplay.GameModes.Derby;
using AlvoLor.Networking;

namespace Derby.Progression.Challenges
{
	public class FirstBloodChallenge : Challenge
	{
		private bool hasFirstKillHappened;


		public FirstBloodChallenge() : base(true, false) { }


		public override void OnRoundStarted()
		{
			var players = DerbyGameState.Instance.Players;
			for (var i = 0; i < players.Count; i++)
			{
				// Assumes every player is a DerbyPlayerState; the cast throws otherwise.
				var playerState = (DerbyPlayerState)players[i];
				if (playerState.Kills <= 0)
					continue;

				hasFirstKillHappened = true;
				break;
			}
		}

		public override void OnPlayerKilled(PlayerState receiver, PlayerState instigator, DeathFlags deathFlags)
		{
			if (hasFirstKillHappened || instigator == null)
				return;

			hasFirstKillHappened = true;

			if (instigator.isLocalPlayer)
				CompletionCount++;
		}

		public override void ResetTracking()
		{
			hasFirstKillHappened = false;
		}

		protected override string GetFileName()
		{
			return "FIRST_BLOOD";
		}
	}
}
