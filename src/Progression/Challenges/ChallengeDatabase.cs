/*
 * Keeps the "CHALLENGES" node that holds every challenge's save file inside the player profile's
 * root directory. The constructor starts with an empty node. Load swaps in the profile's node when
 * one exists and then has each challenge read or create its file in it. Save adds the node back to
 * the root. Both operations need Profile.RootDir to be non-null and return with a warning
 * otherwise.
 */
using AlvoLor.IO.Formats.NP;
using UnityEngine;

namespace Derby.Progression.Challenges
{
	public class ChallengeDatabase
	{
		private const string ChallengesNodeName = "CHALLENGES";


		public DerbyPlayerProfile Profile { get; private set; }


		private Node challengesNode;


		public ChallengeDatabase(DerbyPlayerProfile profile)
		{
			Profile = profile;
			challengesNode = new Node(ChallengesNodeName, true);
		}


		public void Load()
		{
			var rootDir = Profile.RootDir;

			if (rootDir == null)
			{
				Debug.LogWarning("Can't load challenge database because the player profile is not loading.");
				return;
			}

			// When the profile has no challenges node, the empty one from the constructor is kept,
			// and each challenge adds a new file to it.
			var node = rootDir.FindNode(ChallengesNodeName);
			if (node != null)
				challengesNode = node;

			// ChallengeManager's instance must exist here, because Challenges reads through it.
			var challenges = ChallengeManager.Challenges;
			for (int i = 0; i < challenges.Length; i++)
			{
				var challenge = challenges[i];
				Load(challenge);
			}
		}

		private void Load(Challenge challenge)
		{
			challenge.Load(challengesNode);
		}


		public void Save()
		{
			var rootDir = Profile.RootDir;

			if (rootDir == null)
			{
				Debug.LogWarning("Can't save challenge database because the player profile is not saving.");
				return;
			}

			// The node is attached to the profile's root here. Persisting the root itself is left
			// to the caller.
			rootDir.AddNode(challengesNode);
		}

	}
}
