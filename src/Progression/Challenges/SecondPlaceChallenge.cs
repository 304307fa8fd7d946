/*
 * Ranking challenge that completes on finishing a round in place 2.
 */
namespace Derby.Progression.Challenges
{
	public class SecondPlaceChallenge : RankingPositionChallenge
	{
		public SecondPlaceChallenge() : base(2) {}

		protected override string GetFileName()
		{
			return "SECOND_PLACE";
		}
	}
}
