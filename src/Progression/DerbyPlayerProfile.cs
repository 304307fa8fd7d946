/*
 * Keeps a player's level, xp, match statistics, selected car and input settings, and reads and
 * writes them through the base profile's Meta and Properties stores. SetXp and SetLevel call each
 * other. Gaining xp levels the player up in a loop and carries the leftover xp forward. Setting a
 * level looks up Rank and NextRank from the manager and can reset xp. Both raise change events.
 * Deserialization sets Level before Xp, so the stored xp is applied on top of the restored rank.
 */
using Derby.Actors.Cars.Derby;
using Derby.Garage;
using Derby.Input;
using Derby.Props;
using Derby.Progression.Challenges;
using AlvoLor.Gameplay;
using AlvoLor.IO.Formats.NP;
using UnityEngine;

namespace Derby.Progression
{
	public class DerbyPlayerProfile : PlayerProfile
	{
		private const string LevelKey = "LEVEL";
		private const string XpKey = "XP";
		private const string KillsKey = "KILLS";
		private const string DeathsKey = "DEATHS";
		private const string ScoreKey = "SCORE";
		private const string MatchesPlayedKey = "MATCHES_PLAYED";
		private const string MatchesCompletedKey = "MATCHES_COMPLETED";
		private const string MatchesWonKey = "MATCHES_WON";
		private const string SelectedCarKey = "SELECTED_CAR";
		private const string SteerInputModeKey = "STEER_INPUT_MODE";
		private const string AccelerometerSensitivityKey = "ACCELEROMETER_SENSITIVITY";
		private const string TimePlayedKey = "PLAY_TIME";
		private const string HavePurchasesBeenRestoredKey = "PURCHASES_RESTORED";

		private int xp;
		private int level;

		public int Kills;
		public int Deaths;
		public SteerInputMode SteerInputMode;
		public float PlayTime;

		public int Score;
		public int MatchesPlayed;
		public int MatchesCompleted;
		public int MatchesWon;
		public bool HavePurchasesBeenRestored;

		private string selectedCarId = string.Empty;
		public float AccelerometerSensitivity = 0.5f;

		/// <summary>
		/// The field level starts at 0, so this SetLevel call always applies the starting rank and
		/// resets xp. It runs before any listener can subscribe.
		/// </summary>
		public DerbyPlayerProfile(int index)
			: base(index)
		{
			ChallengeDatabase = new ChallengeDatabase(this);

			// Set default level
			SetLevel(DerbyPlayerProfileManager.Instance.StartingLevel, true);
		}

		public static DerbyPlayerProfile Instance
		{
			get { return DerbyPlayerProfileManager.PlayerProfile; }
		}

		public int Xp
		{
			get { return xp; }
			set { SetXp(value); }
		}

		public float LevelProgress
		{
			// The ratio of xp to the current rank's MaxXp, clamped to 0–1. For example, 250 of
			// 1000 gives 0.25. At max level it is 0.
			get { return HasReachedMaxLevel ? 0f : Mathf.Clamp01((float) xp/Rank.MaxXp); }
		}

		public bool HasReachedMaxLevel
		{
			get { return level >= DerbyPlayerProfileManager.Instance.MaxLevel; }
		}

		public int Level
		{
			get { return level; }
			set { SetLevel(value); }
		}

		public Rank Rank { get; private set; }
		public Rank NextRank { get; private set; }

		public float KillDeathRatio
		{
			get { return GetKillDeathRatio(); }
		}

		public DerbyCar SelectedCar
		{
			get { return CarManager.GetCar(selectedCarId); }
			// A null car is stored as an empty id.
			set { selectedCarId = value != null ? value.Id : string.Empty; }
		}

		public ChallengeDatabase ChallengeDatabase { get; private set; }

		public override void SerializeInternal(Node root)
		{
			base.SerializeInternal(root);

			// Save challenge progress
			ChallengeDatabase.Save();

			Meta.SetInt(LevelKey, level);
			Meta.SetInt(XpKey, Xp);
			Meta.SetInt(KillsKey, Kills);
			Meta.SetInt(DeathsKey, Deaths);
			Meta.SetInt(MatchesPlayedKey, MatchesPlayed);
			Meta.SetInt(MatchesCompletedKey, MatchesCompleted);
			Meta.SetInt(MatchesWonKey, MatchesWon);
			Meta.SetInt(ScoreKey, Score);
			Meta.SetFloat(TimePlayedKey, PlayTime);
			Meta.SetString(SelectedCarKey, selectedCarId ?? string.Empty);
			Meta.SetBool(HavePurchasesBeenRestoredKey, HavePurchasesBeenRestored);
			Properties.SetFloat(AccelerometerSensitivityKey, AccelerometerSensitivity);
			Properties.SetInt(SteerInputModeKey, (int) SteerInputMode);
		}

		public override void DeserializeInternal(Node root)
		{
			base.DeserializeInternal(root);

			// Load challenge progress
			ChallengeDatabase.Load();

			// Assigning Level resets xp to 0 when the level changes, so Xp must be read after it.
			// Assigning Xp then runs the level-up loop again if the stored value exceeds the
			// rank's MaxXp.
			Level = Meta.GetInt(LevelKey, DerbyPlayerProfileManager.Instance.StartingLevel);
			Xp = Meta.GetInt(XpKey);
			Kills = Meta.GetInt(KillsKey);
			Deaths = Meta.GetInt(DeathsKey);
			MatchesPlayed = Meta.GetInt(MatchesPlayedKey);
			MatchesCompleted = Meta.GetInt(MatchesCompletedKey);
			MatchesWon = Meta.GetInt(MatchesWonKey);
			Score = Meta.GetInt(ScoreKey);
			PlayTime = Meta.GetFloat(TimePlayedKey);
			selectedCarId = Meta.GetString(SelectedCarKey);
			HavePurchasesBeenRestored = Meta.GetBool(HavePurchasesBeenRestoredKey);
			AccelerometerSensitivity = Properties.GetFloat(AccelerometerSensitivityKey, 0.5f);
			SteerInputMode = (SteerInputMode) Properties.GetInt(SteerInputModeKey, 0);

			// Validate steer input mode
			var isSteerInputModeDefined = System.Enum.IsDefined(typeof(SteerInputMode), SteerInputMode);
			if (!isSteerInputModeDefined)
				SteerInputMode = SteerInputMode.Default;
		}

		private float GetKillDeathRatio()
		{
			// With no deaths the ratio is the raw kill count, so 7 kills and 0 deaths gives 7.
			if (Deaths == 0)
				return Kills;

			return (float) Kills/Deaths;
		}

		protected void SetXp(int newXp, bool ignoreLeveling = false)
		{
			// Negative xp is raised to 0, and xp is always 0 once the max level is reached.
			xp = HasReachedMaxLevel ? 0 : Mathf.Max(newXp, 0);

			if (!ignoreLeveling)
			{
				var maxLevel = DerbyPlayerProfileManager.Instance.MaxLevel;

				// We need to do a while loop here in case the player receives a lot of xp
				while (xp >= Rank.MaxXp && level < maxLevel)
				{
					// Level up
					var overflowExp = xp - Rank.MaxXp;
					// resetXp is false here, so SetLevel does not wipe the xp that the loop
					// carries over.
					SetLevel(level + 1, false);
					xp = overflowExp;
				}
				if (HasReachedMaxLevel)
					xp = 0;
			}

			// Notify listeners
			if (OnXpChanged != null)
				OnXpChanged(this);
		}

		/// <summary>
		/// Clamps to StartingLevel–MaxLevel. A change refreshes Rank and NextRank (NextRank is null
		/// past the last loaded rank) and, when resetXp is true, sets xp to 0 without checking for
		/// level-ups.
		/// </summary>
		protected void SetLevel(int newLevel, bool resetXp = true)
		{
			var minLevel = DerbyPlayerProfileManager.Instance.StartingLevel;
			var maxLevel = DerbyPlayerProfileManager.Instance.MaxLevel;
			newLevel = Mathf.Clamp(newLevel, minLevel, maxLevel);

			// Don't update if the level is the same
			if (newLevel == level)
				return;

			level = newLevel;

			// Apply new level
			Rank = DerbyPlayerProfileManager.GetRank(level);
			NextRank = DerbyPlayerProfileManager.GetRank(level + 1);

			// Reset xp
			if (resetXp)
				SetXp(0, true);

			// Notify listeners
			if (OnLevelChanged != null)
				OnLevelChanged(this);
		}

		public delegate void ProfileEventHandler(DerbyPlayerProfile profile);

		public event ProfileEventHandler OnLevelChanged;
		public event ProfileEventHandler OnXpChanged;
	}
}
