/*
 * Per-minute caps on score, kills and deaths, which CheatDetector scales by the elapsed round
 * time.
 */
namespace Derby.Gameplay.GameModes.Derby.AntiCheat
{
	[System.Serializable]
	public class AntiCheatThresholds
	{
		/// <summary>
		/// After 30 seconds the score cap is 1500 × 0.5 = 750.
		/// </summary>
		public int MaxScorePerMinute = 1500;
		public int MaxKillsPerMinute = 15;
		public int MaxDeathsPerMinute = 15;
	}
}
