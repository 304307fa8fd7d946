/*
 * Kill-streak challenge with a limit of four, saved as KILLSTREAK_FOUR.
 */
namespace Derby.Progression.Challenges
{
	public class FourKillstreakChallenge : KillstreakChallenge
	{
		public FourKillstreakChallenge() : base(4) {}

		protected override string GetFileName()
		{
			return "KILLSTREAK_FOUR";
		}
	}
}
