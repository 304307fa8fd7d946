/*
 * Counts the local player's kills in a row. A local death sets the count back to zero, and a kill
 * by the local player raises it by one. The challenge completes only when the count equals the
 * limit exactly, so with a limit of 3, a streak of five completes once, on the third kill. A new
 * streak after a death can complete again.
 */
using Derby.Gameplay;
using AlvoLor.Networking;

namespace Derby.Progression.Challenges
{
	public abstract class KillstreakChallenge : Challenge
	{
		public int Kills { get; private set; }
		public int KillLimit { get; private set; }

		protected KillstreakChallenge(int killLimit) : base(true, false)
		{
			KillLimit = killLimit;
		}

		public override void OnPlayerKilled(PlayerState receiver, PlayerState instigator, DeathFlags deathFlags)
		{
			if (receiver.isLocalPlayer)
			{
				Kills = 0;
			}
			else if (instigator != null && instigator.isLocalPlayer)
			{
				// Kills by other players and environmental deaths leave the streak unchanged.
				if (++Kills == KillLimit)
					CompletionCount++;
			}
		}

		public override void ResetTracking()
		{
			Kills = 0;
		}
	}
}
