namespace Derby.Gameplay.GameModes.Derby.AntiCheat
{
	using System;
	using UnityEngine;

	/// <summary>
	/// Flags impossible stat changes and raises OnDetected; callers use the false return to reject
	/// the value.
	/// </summary>
	public class CheatDetector
	{
		public AntiCheatThresholds Thresholds;

		public CheatDetector(AntiCheatThresholds thresholds)
		{
			Thresholds = thresholds;
		}

		/// <summary>
		/// Gets a value indicating whether this
		/// instance has detected cheats during
		/// this game session.
		/// </summary>
		public bool HasDetectedCheat { get; private set; }

		/// <summary>
		/// Occurs when some kind of "cheat" is detected.
		/// </summary>
		public event CheatDetectionHandler OnDetected;

		public delegate void CheatDetectionHandler(CheatType cheatType, bool isFirstDetection);



		public bool EvaluateScoreChange(int currentScore, int newScore)
		{
			int scoreDiff = newScore - currentScore;

			// Falling back to zero is allowed, as on a reset, but any other drop or a negative
			// total is flagged.
			if (newScore < 0 || (newScore != 0 && scoreDiff < 0))
			{
				OnDetectedInternal(CheatType.NegativeScore);

				return false;
			}

			float roundDuration = DerbyGameState.Instance.ElapsedRoundTime;

			const float oneMinute = 60f;

			// this variable is used to compensate the
			// check below when we first start the round.
			// (this is to avoid dividing by zero and
			// weird initialization issues)
			bool hasRoundStarted = Math.Abs(roundDuration) > 0.01;

			// This flag is true once the round has run over 0.01 seconds, and
			// only then is the rate cap checked.
			if (hasRoundStarted)
			{
				// The cap is total-based: at 1500 per minute, 30 seconds into the round allows a
				// score up to 750.
				float maxPossibleNewScore = Thresholds.MaxScorePerMinute * (roundDuration / oneMinute);

				if (newScore > maxPossibleNewScore)
				{
					OnDetectedInternal(CheatType.MaxScoreOverflow);

					return false;
				}
			}
			
			return true;
		}

		public bool EvaluateKills(int currentKills, int newKills)
		{
			// Kills and deaths may drop freely; only negative totals and totals above the time cap
			// are flagged.
			if (newKills < 0)
			{
				OnDetectedInternal(CheatType.NegativeKills);

				return false;
			}

			float roundDuration;

			if (TryGetRoundDuration(out roundDuration))
			{
				const float oneMinute = 60f;
				float maxPossibleNewKills = Thresholds.MaxKillsPerMinute * (roundDuration / oneMinute);

				if (newKills > maxPossibleNewKills)
				{
					OnDetectedInternal(CheatType.MaxKillsOverflow);

					return false;
				}
			}
			
			return true;
		}
		
		public bool EvaluateDeaths(int currentDeaths, int newDeaths)
		{
			if (newDeaths < 0)
			{
				OnDetectedInternal(CheatType.NegativeDeaths);

				return false;
			}
			
			float roundDuration;

			if (TryGetRoundDuration(out roundDuration))
			{
				const float oneMinute = 60f;
				float maxPossibleNewDeaths = Thresholds.MaxDeathsPerMinute * (roundDuration / oneMinute);

				if (newDeaths > maxPossibleNewDeaths)
				{
					OnDetectedInternal(CheatType.MaxDeathsOverflow);

					return false;
				}
			}
			
			return true;
		}

		/// <summary>
		/// Returns false with no game state or in the first 0.01 seconds, which keeps the rate
		/// checks off when the cap would be near zero.
		/// </summary>
		private static bool TryGetRoundDuration(out float roundDuration)
		{
			roundDuration = 0f;

			DerbyGameState gameState = DerbyGameState.Instance;
			if (gameState == null)
			{
				return false;
			}

			roundDuration = gameState.ElapsedRoundTime;

			// avoid dividing by zero and weird initialization issues when
			// starting the round by doing this check:
			return roundDuration > 0.01f;
		}
		
		private void OnDetectedInternal(CheatType cheatType)
		{
			if (Application.isEditor)
			{
				Debug.LogWarningFormat("Detected cheat of type \"{0}\".", cheatType);
			}

			// Captured before HasDetectedCheat is set, so only the first detection in the session
			// reports true.
			bool isFirstDetection = !HasDetectedCheat;

			HasDetectedCheat = true;
			
			if (OnDetected != null)
			{
				OnDetected(cheatType, isFirstDetection);
			}
		}
	}
}
