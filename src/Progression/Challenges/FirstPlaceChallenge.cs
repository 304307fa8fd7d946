/*
 * Ranking challenge that completes on finishing a round in place 1.
 */
namespace Derby.Progression.Challenges
{
	public class FirstPlaceChallenge : RankingPositionChallenge
	{
		public FirstPlaceChallenge() : base(1) {}

		protected override string GetFileName()
		{
			return "FIRST_PLACE";
		}
	}
}
