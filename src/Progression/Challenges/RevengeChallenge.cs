/*
 * Remembers who last killed the local player and completes when the local player then kills that
 * same player. The target is cleared after each completion. A local death without an instigator
 * stores null, which drops any target. For example, B kills the local player, the local player
 * kills C (nothing happens), and then kills B, giving +1.
 */
using Derby.Gameplay;
using AlvoLor.Networking;

namespace Derby.Progression.Challenges
{
	public class RevengeChallenge : Challenge
	{
		private PlayerState lastDeathInstigator;


		public RevengeChallenge() : base(true, false) { }


		public override void OnPlayerKilled(PlayerState receiver, PlayerState instigator, DeathFlags deathFlags)
		{
			if (receiver.isLocalPlayer)
			{
				lastDeathInstigator = instigator;
			}
			else if (instigator != null && instigator.isLocalPlayer && lastDeathInstigator != null)
			{
				// Compared by reference, so only that same player state counts.
				if (receiver == lastDeathInstigator)
				{
					CompletionCount++;
					lastDeathInstigator = null;
				}
			}
		}

		public override void ResetTracking()
		{
			lastDeathInstigator = null;
		}


		protected override string GetFileName()
		{
			return "REVENGE";
		}
	}
}
