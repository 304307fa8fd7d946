/*
 * Completes when the local player gets a kill after dying at least three times since the counter
 * was last reset. Deaths of the local player raise the counter, and any kill by the local player
 * resets it, whether or not the challenge completed. For example, dying three times and then
 * killing gives +1 and a counter of 0. Dying twice and then killing gives nothing and also resets
 * the counter.
 */
using Derby.Gameplay;
using AlvoLor.Networking;

namespace Derby.Progression.Challenges
{
	public class ComebackChallenge : Challenge
	{
		private const int RequiredDeaths = 3;
		
		private int deaths;


		public ComebackChallenge() : base(true, false) { }


		public override void ResetTracking()
		{
			deaths = 0;
		}

		public override void OnPlayerKilled(PlayerState receiver, PlayerState instigator, DeathFlags deathFlags)
		{
			base.OnPlayerKilled(receiver, instigator, deathFlags);

			// The receiver check comes first, so a local player killing themselves counts as a
			// death.
			if (receiver.isLocalPlayer)
			{
				deaths++;
			}
			else if (instigator != null && instigator.isLocalPlayer)
			{
				if (deaths >= RequiredDeaths)
					CompletionCount++;

				ResetTracking();
			}
		}


		protected override string GetFileName()
		{
			return "COMEBACK";
		}
	}
}
