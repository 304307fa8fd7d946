/*
 * Profile manager for one save slot. It loads Rank assets into an array indexed by level, creates
 * DerbyPlayerProfile instances, and picks a default car when none is stored. It passes level-ups
 * on to analytics and to a static event. Profiles depend on it: their SetLevel calls GetRank,
 * which reads Ranks through Instance, so ranks must load before any profile is built. It also
 * registers console commands that print the profile's node tree and load, save, delete or level up
 * the profile.
 */
using System;
using System.Text;
using Derby.Garage;
using Derby.Tools;
using GameAnalyticsSDK;
using AlvoLor.Core;
using AlvoLor.Core.Commands;
using AlvoLor.Gameplay;
using AlvoLor.IO.Formats.NP;
using AlvoLor.Tools;
using UnityEngine;
using Console = AlvoLor.Core.Console;

namespace Derby.Progression
{
	public class DerbyPlayerProfileManager : PlayerProfileManager
	{
		private static DerbyPlayerProfileManager instance;

		private DerbyPlayerProfile playerProfile;

		public int StartingLevel = 1;
		public int MaxLevel = 50;

		public int XpCurveStartingXp = 1000;
		public float XpCurveScale = 50f;
		public float XpCurveSteepness = 1f;
		
		public static DerbyPlayerProfileManager Instance
		{
			// Caches the base manager's singleton cast to this type on first access.
			get { return instance ?? (instance = (DerbyPlayerProfileManager) Manager<PlayerProfileManager>.Instance); }
		}

		public static DerbyPlayerProfile PlayerProfile
		{
			get { return Instance.playerProfile; }
		}

		public Rank[] Ranks { get; private set; }

		protected override void AwakeManager()
		{
			MaxSlots = 1;

			// Load ranks
			LoadRanks();

			base.AwakeManager();

			if (playerProfile == null)
				LoadProfile(0);

			playerProfile = (DerbyPlayerProfile) PlayerProfileManager.PlayerProfile;

			// Set the selected car id if no car id is currently stored
			if (playerProfile.SelectedCar == null)
			{
				var cars = CarManager.GetCars();
				if (cars.Count > 0)
					playerProfile.SelectedCar = cars[0];
			}
		}

		protected virtual void LoadRanks()
		{
			// Ranks are indexed directly by level, so the array holds MaxLevel + 1 slots. Slot 0
			// stays empty unless a rank declares level 0.
			Ranks = new Rank[MaxLevel + 1];

			var allRanks = ResourcesManager.LoadAll<Rank>("Ranks");
			foreach (var rank in allRanks)
			{
				if (rank.Level < 0 || rank.Level > MaxLevel)
				{
					Debug.LogWarningFormat("Rank \"{0}\" has an invalid level ({1}). Make sure the level is below the " +
					                      "max level of {2}.", rank.name, rank.Level, MaxLevel);
					continue;
				}

				// If two assets share a level, the one loaded later replaces the earlier one.
				Ranks[rank.Level] = rank;
			}

			// Some debuggin' n' stuffs
			for (var i = 0; i < Ranks.Length; i++)
			{
				if (Ranks[i] == null)
				{
					// Only gaps in the playable StartingLevel–MaxLevel range are reported.
					if (i >= StartingLevel && i <= MaxLevel)
						Debug.LogWarningFormat("Rank for level {0} is missing!", i);
				}
			}
		}

		protected override PlayerProfile CreatePlayerProfile(int index)
		{
			return new DerbyPlayerProfile(index);
		}

		public static Rank GetRank(int level)
		{
			// Out-of-range levels return null. With MaxLevel 50, GetRank(51) is null, which is
			// what NextRank becomes at the top level.
			if (level < 0 || level > Instance.Ranks.Length - 1)
				return null;

			return Instance.Ranks[level];
		}

		public static event Action<DerbyPlayerProfile> OnPlayerLeveledUp;

		protected override void OnProfileAdded(PlayerProfile profile)
		{
			base.OnProfileAdded(profile);
			var derbyProfile = (DerbyPlayerProfile) profile;

			// Hook listener
			derbyProfile.OnLevelChanged += OnPlayerLevelChanged;
		}

		private void OnPlayerLevelChanged(DerbyPlayerProfile profile)
		{
			GameAnalytics.NewDesignEvent("player:profile:leveledup", profile.Level);

			if (OnPlayerLeveledUp != null)
				OnPlayerLeveledUp(profile);
		}

		protected override void OnProfileLoadFailed(int profileIndex)
		{
			base.OnProfileLoadFailed(profileIndex);

			GameAnalytics.NewDesignEvent("player:profile:loadfailed");
		}

		protected override void OnProfileLoaded(PlayerProfile profile)
		{
			base.OnProfileLoaded(profile);

			GameAnalytics.NewDesignEvent("player:profile:loaded");
		}

		public static ConCommand CommandProfileHierarchy =
			new ConCommand("profile_hierarchy", CmdProfileHierarchy, flags: ConFlags.DontRecord);

		private static void CmdProfileHierarchy()
		{
			ShowNodes(PlayerProfile.RootDir, 0);
		}

		/// <summary>
		/// Prints nodes depth-first with one dash per depth level, so a child two levels down
		/// prints as "-- name". Directories are coloured lime and recursed into. Plain nodes end
		/// the recursion.
		/// </summary>
		private static void ShowNodes(Node node, int indentLevel)
		{
			var indent = new StringBuilder();
			for (var i = 0; i < indentLevel; i++)
				indent.Append('-');

			var name = node.IsDirectory ? string.Format("<color=lime>{0}</color>", node.Name) : node.Name;
			Console.PrintFormatted("{0} {1}", indent.ToString(), name);

			if (!node.IsDirectory)
				return;

			foreach (var childNode in node.Nodes)
				ShowNodes(childNode, indentLevel + 1);
		}

		public static ConCommand CommandProfileLoad =
			new ConCommand("profile_load", CmdLoadProfile, "Loads the player profile.", ConFlags.DontRecord);

		private static void CmdLoadProfile()
		{
			Instance.LoadProfile(0, false);
		}

		public static ConCommand CommandProfileSave =
			new ConCommand("profile_save", CmdSaveProfile, "Saves the player profile.", ConFlags.DontRecord);

		private static void CmdSaveProfile()
		{
			Instance.SaveProfile(PlayerProfile);
		}

		public static ConCommand CommandProfileDelete =
			new ConCommand("profile_delete", CmdDeleteProfile, "Deletes the player profile.", ConFlags.DontRecord);

		private static void CmdDeleteProfile()
		{
			Instance.DeleteProfile(PlayerProfile);
		}

		public static ConCommand CommandProfileLevelUp = new ConCommand("profile_levelup", CmdLevelUp);

		private static void CmdLevelUp()
		{
			// Goes through SetLevel, so it clamps at MaxLevel and resets xp to 0.
			PlayerProfile.Level++;
		}
	}
}
