/*
 * Forwards DerbyGameState's kill, round-start and round-end events to every challenge, in
 * ChallengeManager's sorted order. The constructor subscribes and Destroy unsubscribes, so each
 * tracker must be destroyed before it is discarded, or its handlers stay attached. Both steps read
 * DerbyGameState.Instance at that moment, so a game state must exist then, and unbinding affects
 * only the instance current at the time.
 */
using Derby.Gameplay;
using Derby.Gameplay.GameModes.Derby;
using AlvoLor.Networking;

namespace Derby.Progression.Challenges
{
	public class ChallengeTracker
	{
		public ChallengeTracker()
		{
			BindEvents();
		}


		public void Destroy()
		{
			UnbindEvents();
		}


		private void BindEvents()
		{
			var gameState        = DerbyGameState.Instance;
			gameState.OnPlayerKilledEvent += OnPlayerKilled;
			gameState.OnRoundStarted      += OnRoundStarted;
			gameState.OnRoundEnded += OnRoundEnded;
		}


		private void UnbindEvents()
		{
			var gameState = DerbyGameState.Instance;
			gameState.OnPlayerKilledEvent -= OnPlayerKilled;
			gameState.OnRoundStarted      -= OnRoundStarted;
			gameState.OnRoundEnded -= OnRoundEnded;
		}


		/// <summary>
		/// Read again on each event, so every event reaches the full, current array.
		/// </summary>
		protected Challenge[] GetChallenges()
		{
			return ChallengeManager.Challenges;
		}


		private void OnPlayerKilled(PlayerState receiver, PlayerState instigator, DeathFlags deathFlags)
		{
			var challenges = GetChallenges();
			for (int i = 0; i < challenges.Length; i++)
			{
				challenges[i].OnPlayerKilled(receiver, instigator, deathFlags);
			}
		}

		private void OnRoundStarted()
		{
			var challenges = GetChallenges();
			for (int i = 0; i < challenges.Length; i++)
			{
				challenges[i].OnRoundStarted();
			}
		}

		private void OnRoundEnded()
		{
			var challenges = GetChallenges();
			for (int i = 0; i < challenges.Length; i++)
			{
				challenges[i].OnRoundEnded();
			}
		}
	}
}
