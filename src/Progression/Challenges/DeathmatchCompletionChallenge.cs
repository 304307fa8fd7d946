/*
 * Adds one completion per round end when a deathmatch game state exists and the local player did
 * not join after the round had already ended. It keeps no per-round state, so resetting does
 * nothing.
 */
using Derby.Gameplay.GameModes.Deathmatch;

namespace Derby.Progression.Challenges
{
	public class DeathmatchCompletionChallenge : Challenge
	{
		public DeathmatchCompletionChallenge() : base(true, false) { }


		public override void OnRoundEnded()
		{

			var gameState = DeathmatchGameState.Instance;

			if (gameState == null || gameState.JoinedAfterRoundEnded)
				return;

			CompletionCount++;
		}

		public override void ResetTracking()
		{
		}

		protected override string GetFileName()
		{
			return "DEATHMATCH_COMPLETION";
		}
	}
}
