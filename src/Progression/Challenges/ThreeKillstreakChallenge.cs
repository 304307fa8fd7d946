/*
 * Kill-streak challenge with a limit of three, saved as KILLSTREAK_THREE.
 */
namespace Derby.Progression.Challenges
{
	public class ThreeKillstreakChallenge : KillstreakChallenge
	{
		public ThreeKillstreakChallenge() : base(3) {}

		protected override string GetFileName()
		{
			return "KILLSTREAK_THREE";
		}
	}
}
