/*
 * Abstract ScriptableObject base for challenges. It holds display data, an XP reward and a
 * completion count that is persisted in a file node named by the subclass. Load resets the count
 * and then reads an existing node or creates and registers a new one. Subclasses react to the kill
 * and round hooks, which the tracker forwards, by incrementing CompletionCount, and every change
 * raises OnCompleted.
 */
using System;
using Derby.Gameplay;
using Derby.Progression.Challenges.Files;
using Derby.Progression.Challenges.UI;
using AlvoLor.IO.Formats.NP;
using AlvoLor.Networking;
using UnityEngine;

namespace Derby.Progression.Challenges
{
	public abstract class Challenge : ScriptableObject
	{
		public string Name = "New challenge";
		public string Description = string.Empty;
		public int XpReward;

		public ChallengeRibbon RibbonPrefab;
		public Sprite RibbonSprite;

		private int completionCount;


		public event ChallengeCompletionHandler OnCompleted;

		public delegate void ChallengeCompletionHandler(Challenge challenge);

		public NpInternalFile File { get; private set; }

		public bool RequiresUpdate    { get; protected set; }
		public bool IsRepeatable      { get; protected set; }
		public int CompletionCount    { get { return completionCount; } set { SetCompletionCount(value); } }
		/// <summary>
		/// True once the count is 1 or more, and never true after a reset.
		/// </summary>
		public bool HasBeenCompleted  { get { return CompletionCount > 0; } }

		/// <summary>
		/// The default is 1 when completed at least once and 0 otherwise; subclasses may override
		/// GetProgress.
		/// </summary>
		public float Progress { get { return GetProgress(); } }


		protected Challenge(bool isRepeatable, bool requiresUpdate)
		{
			IsRepeatable   = isRepeatable;
			RequiresUpdate = requiresUpdate;
		}

		public void Load(Node challengesNode)
		{
			// The count is reset through the field, so no event fires here. Reading a stored value
			// then goes through the setter: a stored 3 differs from 0, so OnCompleted fires once
			// during load.
			ResetProgress();

			// The lookup key is the subclass's file name. If no node has that name, a fresh file
			// with the current count is added to challengesNode.
			var node = challengesNode.FindNode(GetFileName());
			if (node != null)
				File = ReadFile(node);
			else
			{
				File = CreateFile();
				challengesNode.AddFile(File);
			}
		}


		public abstract void ResetTracking();


		protected virtual float GetProgress()
		{
			return HasBeenCompleted ? 1f : 0f;
		}

		protected virtual void SetCompletionCount(int count)
		{
			// Non-repeatable challenges keep a count of 0 or 1, so setting 5 stores 1.
			if (!IsRepeatable)
				count = Mathf.Clamp(count, 0, 1);

			// Identical counts raise no event, so re-reading the same value is silent.
			if (count == completionCount)
				return;
			
			completionCount = count;

			// Fires on any change, including a decrease or a reset through the setter.
			if (OnCompleted != null)
				OnCompleted(this);
		}

		protected virtual void ResetProgress()
		{
			completionCount = 0;
		}

		protected virtual NpInternalFile CreateFile()
		{
			// The file wraps this challenge and writes and reads its CompletionCount.
			return new ChallengeFile<Challenge>(this, GetFileName());
		}

		protected virtual NpInternalFile ReadFile(Node fileNode)
		{
			var challengeFile = new ChallengeFile<Challenge>(this, GetFileName());
			fileNode.ReadFile(challengeFile);

			return challengeFile;
		}


		protected abstract string GetFileName();


		/// <summary>
		/// The default hooks do nothing, and subclasses override only the events they track.
		/// </summary>
		public virtual void OnPlayerKilled(PlayerState receiver, PlayerState instigator, DeathFlags deathFlags)
		{
		}

		public virtual void OnRoundStarted()
		{
		}

		public virtual void OnRoundEnded()
		{
		}
	}
}
