/*
 * At each round end, asks DerbyGameState for the local player's ranking position and adds one
 * completion when it equals RequiredPlace. It keeps no state between events, so ResetTracking is
 * empty.
 */
using Derby.Gameplay.GameModes.Derby;

namespace Derby.Progression.Challenges
{
	public abstract class RankingPositionChallenge : Challenge
	{
		public int RequiredPlace { get; private set; }

		protected RankingPositionChallenge(int requiredPlace) : base(true, false)
		{
			RequiredPlace = requiredPlace;
		}


		public override void ResetTracking()
		{
		}

		public override void OnRoundEnded()
		{
			base.OnRoundEnded();

			var gameState = DerbyGameState.Instance;
			// The local player state is cast to DerbyPlayerState; the cast throws if it is any
			// other type.
			var rankingPosition = gameState.GetRankingPosition((DerbyPlayerState)gameState.LocalPlayerState);
			if (rankingPosition == RequiredPlace)
				CompletionCount++;
		}
	}
}
