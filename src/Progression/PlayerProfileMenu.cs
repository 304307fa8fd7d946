/*
 * Shows the player's statistics, rank badge and xp bar from DerbyPlayerProfile.Instance, and opens
 * the change-name and challenges menus. Texts are filled once each time the menu is enabled. The
 * xp bar is reset to empty on enable and then eased toward LevelProgress every frame, so it
 * animates up when the menu opens.
 */
using Derby.Progression;
using Derby.UI.Menus;
using AlvoLor.UI;
using AlvoLor.UI.Menus;
using UnityEngine;
using UnityEngine.UI;
using Derby.UI.Components;

namespace Derby.Progression
{
	public class PlayerProfileMenu : Menu
	{
		public Text PlayerNameText;
		public Text KillsText;
		public Text DeathsText;
		public Text KillDeathRatioText;
		public Text XpText;
		public Text NextRankText;
		public Text PlayTimeText;
		public Text ScorePerMinuteText;
		public Text MatchesPlayedText;
		public Text MatchesWonText;
		public Text MatchCompletionRatio;

		public Image XpBarFill;
		public float XpBarSpeed = 8f;

		public Button ChangeNameButton;
		public Button ChallengesButton;

		public RankBadgeDisplay RankBadgeDisplay;

		protected DerbyPlayerProfile Profile
		{
			get { return DerbyPlayerProfile.Instance; }
		}

		protected override void Awake()
		{
			base.Awake();

			ChangeNameButton.onClick.AddListener(OnChangeNameButtonClicked);
			ChallengesButton.onClick.AddListener(OnChallengesButtonClicked);
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			// Starting from 0 makes the bar fill up from empty on every opening.
			XpBarFill.fillAmount = 0f;
			UpdateDetails();
		}

		protected override void Update()
		{
			base.Update();

			var profile = DerbyPlayerProfile.Instance;
			var xpProgress = profile.LevelProgress;
			// Each frame closes a share of the gap equal to deltaTime × XpBarSpeed. At 0.016 s and
			// speed 8, an empty bar aiming at 0.5 moves to 0.064. It stops once within 0.01.
			if (Mathf.Abs(xpProgress - XpBarFill.fillAmount) > 0.01f)
				XpBarFill.fillAmount = Mathf.Lerp(XpBarFill.fillAmount, xpProgress, Time.deltaTime*XpBarSpeed);
		}

		protected virtual void UpdateDetails()
		{
			PlayerNameText.text = Profile.PlayerName.ToRichText();
			KillsText.text = Profile.Kills.ToString();
			DeathsText.text = Profile.Deaths.ToString();
			KillDeathRatioText.text = string.Format("{0:0.00}", Profile.KillDeathRatio);
			MatchesPlayedText.text = Profile.MatchesPlayed.ToString();
			MatchesWonText.text = Profile.MatchesWon.ToString();
			UpdateMatchCompletionRatio();
			// NextRank is only read below max level, where it may still be null if a rank asset is
			// missing.
			NextRankText.text = Profile.HasReachedMaxLevel
				? "Max rank reached"
				: string.Format("Next rank: {0}", Profile.NextRank.Name);
			XpText.text = Profile.HasReachedMaxLevel
				? "N/A"
				: string.Format("{0:n0}/{1:n0}", Profile.Xp, Profile.Rank.MaxXp);

			RankBadgeDisplay.Rank = DerbyPlayerProfile.Instance.Rank;

			UpdatePlayTime();
			UpdateScorePerMinute();
		}

		private void UpdateMatchCompletionRatio()
		{
			var ratio = 0f;

			// With no matches played the ratio shows as 1.00. With 3 completed out of 4 it shows
			// 0.75.
			if (Profile.MatchesPlayed > 0)
			{
				if (Profile.MatchesCompleted == 0)
				{
					ratio = 0;
				}
				else
				{
					ratio = (float) Profile.MatchesCompleted/Profile.MatchesPlayed;
				}
			}
			else
			{
				ratio = 1;
			}

			MatchCompletionRatio.text = string.Format("{0:0.00}", ratio);
		}

		private void UpdatePlayTime()
		{
			var seconds = Profile.PlayTime;
			// The time is in seconds, so 3725 s gives 1 hour with 125 s left over, shown as "1h
			// 2m".
			var hours = Mathf.FloorToInt(seconds/3600);
			var minutesSeconds = seconds%3600;
			var minutes = Mathf.FloorToInt(minutesSeconds/60);

			PlayTimeText.text = string.Format("{0}h {1}m", hours, minutes);
		}

		private void UpdateScorePerMinute()
		{
			var score = 0f;

			// PlayTime / 60 counts whole minutes; under a minute the display stays 0.
			var minutes = Mathf.FloorToInt(Profile.PlayTime/60);
			if (minutes != 0 && Profile.Score != 0)
				score = (float) Profile.Score/minutes;

			// Rounded to whole points. For example, 1200 score over 150 s counts 2 minutes and
			// shows 600.
			ScorePerMinuteText.text = string.Format("{0:0}", score);
		}

		private static void OnChangeNameButtonClicked()
		{
			var menu = MenuManager.ActivateMenu<ChangeNameMenu>();
			// The back button is left enabled so the player can return from renaming.
			menu.DisableBackButton = false;
		}

		private static void OnChallengesButtonClicked()
		{
			MenuManager.ActivateMenu<ChallengesMenu>();
		}
	}
}
