/*
 * Ranking challenge that completes on finishing a round in place 3.
 */
namespace Derby.Progression.Challenges
{
	public class ThirdPlaceChallenge : RankingPositionChallenge
	{
		public ThirdPlaceChallenge() : base(3) {}

		protected override string GetFileName()
		{
			return "THIRD_PLACE";
		}
	}
}
