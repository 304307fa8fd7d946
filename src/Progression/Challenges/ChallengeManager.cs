/*
 * Persistent manager that owns every Challenge asset and the optional gameplay tracker.
 * AwakeManager loads the assets from the "Challenges" resources folder, sorts them by name and
 * indexes them by concrete type. StartManager then subscribes to each challenge's completion
 * event, logging and re-raising it as the static OnChallengeCompleted, and OnDestroy unsubscribes.
 * StartTracking and StopTracking create and dispose a ChallengeTracker that forwards game events
 * to the challenges. The static accessors all go through Instance.
 */
using System;
using System.Collections.Generic;
using AlvoLor.Core;
using AlvoLor.Core.Commands;
using AlvoLor.Tools;
using UnityEngine;

namespace Derby.Progression.Challenges
{
	public class ChallengeManager : Manager<ChallengeManager>
	{
		/// <summary>
		/// Cheat-protected console command that prints each challenge's name, count and progress.
		/// </summary>
		public static ConCommand CommandListChallenges = new ConCommand(
			"listchallenges", CmdListChallenges, "Lists all challenges and their progress.", ConFlags.CheatProtected
		);

		private Challenge[] challenges;


		public static event Challenge.ChallengeCompletionHandler OnChallengeCompleted;
		public static Challenge[] Challenges { get { return Instance.challenges; } }

		public ChallengeTracker ChallengeTracker { get; private set; }
		public static bool IsTracking { get { return Instance.ChallengeTracker != null; } }

		public override bool IsPersistentManager() { return true; }


		protected override void AwakeManager()
		{
			base.AwakeManager();
			challenges = ResourcesManager.LoadAll<Challenge>("Challenges");

			// The ordinal comparison sorts by character code, so "Zeta" sorts before "alpha". This
			// order is also the order in which the tracker notifies challenges.
			Array.Sort(challenges, (x, y) => string.Compare(x.Name, y.Name, StringComparison.Ordinal));

			// Keys are concrete runtime types. If two assets share a type, the later one in sorted
			// order replaces the earlier.
			challengesByType = new Dictionary<Type, Challenge>();
			for (int i = 0; i < Challenges.Length; i++)
			{
				var challenge = Challenges[i];
				challengesByType[challenge.GetType()] = challenge;
			}
		}

		protected override void StartManager()
		{
			base.StartManager();
			BindChallengeEvents();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			UnbindChallengeEvents();
		}


		protected virtual void BindChallengeEvents()
		{
			for (int i = 0; i < Challenges.Length; i++)
			{
				var challenge = Challenges[i];
				challenge.OnCompleted += OnChallengeCompletedInternal;
			}
		}

		protected virtual void UnbindChallengeEvents()
		{
			for (int i = 0; i < Challenges.Length; i++)
			{
				var challenge = Challenges[i];
				challenge.OnCompleted -= OnChallengeCompletedInternal;
			}
		}

		private Dictionary<Type, Challenge> challengesByType;

		public T GetChallenge<T>() where T : Challenge
		{
			Challenge challenge;
			// Only an exact type match is found, so asking for an abstract base such as
			// KillstreakChallenge returns null.
			return challengesByType.TryGetValue(typeof(T), out challenge) ? (T)challenge : null;
		}

		public static void StartTracking()
		{
			// The previous tracker is disposed first so its game-state handlers are removed and no
			// event is forwarded twice.
			StopTracking();
			Instance.ChallengeTracker = new ChallengeTracker();
		}

		public static void StopTracking()
		{
			if (Instance.ChallengeTracker == null)
				return;

			Instance.ChallengeTracker.Destroy();
			Instance.ChallengeTracker = null;
		}

		/// <summary>
		/// Clears only the per-session counters of each challenge; completion counts are untouched.
		/// </summary>
		public static void ResetChallengeTracking()
		{
			for (int i = 0; i < Challenges.Length; i++)
			{
				Challenges[i].ResetTracking();
			}
		}

		private static void OnChallengeCompletedInternal(Challenge challenge)
		{
			Debug.LogFormat("Completed challenge \"{0}\".", challenge.Name);

			if (OnChallengeCompleted != null)
				OnChallengeCompleted(challenge);
		}


		private static void CmdListChallenges()
		{
			var sb = new System.Text.StringBuilder();

			for (int i = 0; i < Challenges.Length; i++)
			{
				var challenge = Challenges[i];
				// A challenge completed twice with full progress prints "Name\t\t2x (100%)".
				sb.AppendFormat("{0}\t\t{1}x ({2:0}%)\n", challenge.Name, challenge.CompletionCount, challenge.Progress * 100f);
			}

			AlvoLor.Core.Console.Print(sb.ToString());
		}
	}
}
