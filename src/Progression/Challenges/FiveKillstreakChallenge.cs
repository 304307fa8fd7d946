/*
 * Kill-streak challenge with a limit of five, saved as KILLSTREAK_FIVE.
 */
namespace Derby.Progression.Challenges
{
	public class FiveKillstreakChallenge : KillstreakChallenge
	{
		public FiveKillstreakChallenge() : base(5) {}

		protected override string GetFileName()
		{
			return "KILLSTREAK_FIVE";
		}
	}
}
