/*
 * Shows the local profile's name, level, rank badge and experience bar, refreshed by the profile's
 * name, level and experience events. Each frame it slides its vertical anchored position toward
 * OffsetFromTop and eases the experience bar toward the profile's level progress. It moves itself
 * to the last sibling whenever a menu is stacked on the main window, and the most recent Awake
 * sets the static Instance.
 */
namespace Derby.UI.Components
{
	using Derby.Progression;
	using AlvoLor.Gameplay;
	using AlvoLor.UI;
	using AlvoLor.UI.Menus;
	using UnityEngine;
	using UnityEngine.UI;

	public class PlayerProfileBar : MonoBehaviour
	{
		/// <summary>
		/// Target y of the anchored position that Update eases toward.
		/// </summary>
		public float OffsetFromTop = -110.0f;
		
		public float AnimationSpeed = 8.0f;

		public float XpBarAnimationSpeed = 3.0f;

		public Text NameText;

		public Text LevelText;

		public RankBadgeDisplay RankBadgeDisplay;

		public Image XpBar;

		public static PlayerProfileBar Instance
		{
			get;
			private set;
		}

		public RectTransform RectTransform
		{
			get;
			private set;
		}
		
		protected virtual void Awake()
		{
			PlayerProfileBar.Instance = this;

			this.RectTransform = this.GetComponent<RectTransform>();

			// Put on top of all stacked menus!
			Window window = MenuManager.MainWindow;
			window.View.OnMenuStacked += this.OnMenuStacked;

			DerbyPlayerProfile profile = DerbyPlayerProfile.Instance;
			profile.OnPlayerNameChanged += this.OnPlayerNameChanged;
			profile.OnLevelChanged += this.OnPlayerLevelChanged;
			profile.OnXpChanged += this.OnPlayerXpChanged;

			// Starts empty so the bar animates up to the current progress.
			this.XpBar.fillAmount = 0.0f;

			this.UpdatePlayerDetails();
		}

		protected virtual void Start()
		{
		}

		protected virtual void OnDestroy()
		{
			Window window = MenuManager.MainWindow;
			if (window != null)
				window.View.OnMenuStacked -= this.OnMenuStacked;

			DerbyPlayerProfile profile = DerbyPlayerProfile.Instance;
			profile.OnPlayerNameChanged -= this.OnPlayerNameChanged;
			profile.OnLevelChanged -= this.OnPlayerLevelChanged;
			profile.OnXpChanged -= this.OnPlayerXpChanged;
		}

		protected virtual void Update()
		{
			this.UpdateVerticalPosition();
			this.UpdateXpBar();
		}

		private void UpdateVerticalPosition()
		{
			float currentOffset = this.RectTransform.anchoredPosition.y;

			// Example: from 0 toward -110 with speed 8 and a 0.016 second frame, t is 0.128 and
			// the new offset is -14.08.
			float newOffset = Mathf.Lerp(currentOffset, this.OffsetFromTop, Time.deltaTime * this.AnimationSpeed);

			this.SetVerticalOffset(newOffset);
		}

		private void UpdateXpBar()
		{
			DerbyPlayerProfile profile = DerbyPlayerProfile.Instance;
			
			// The values match, little work to do!
			if (System.Math.Abs(this.XpBar.fillAmount - profile.LevelProgress) < 0.001f)
			{
				return;
			}

			// With speed 3 and a 0.016 second frame the bar closes 4.8 percent of the remaining
			// gap, for example going from 0 to 0.024 toward 0.5.
			this.XpBar.fillAmount = Mathf.Lerp(this.XpBar.fillAmount, profile.LevelProgress, Time.deltaTime * this.XpBarAnimationSpeed);
		}

		private void OnMenuStacked(Menu menu)
		{
			// The last sibling draws over earlier siblings, so the bar stays above the newly
			// stacked menu.
			this.RectTransform.SetAsLastSibling();
		}

		[ContextMenu("Reset vertical offset")]
		private void ResetVerticalOffset()
		{
			this.SetVerticalOffset(0.0f);
		}

		protected void SetVerticalOffset(float offset)
		{
			Vector2 position = this.RectTransform.anchoredPosition;
			position.y = offset;

			this.RectTransform.anchoredPosition = position;
		}

		protected void UpdatePlayerDetails()
		{
			DerbyPlayerProfile profile = DerbyPlayerProfile.Instance;

			this.NameText.text = TextTools.ToRichText(profile.PlayerName);
			this.LevelText.text = profile.Level.ToString();
			this.RankBadgeDisplay.Rank = profile.Rank;
		}

		private void OnPlayerNameChanged(PlayerProfile profile)
		{
			this.UpdatePlayerDetails();
		}

		private void OnPlayerLevelChanged(DerbyPlayerProfile profile)
		{
			this.UpdatePlayerDetails();
		}

		private void OnPlayerXpChanged(DerbyPlayerProfile profile)
		{
			// Only the text and badge change here; Update animates the bar from LevelProgress.
			this.UpdatePlayerDetails();
		}
	}
}
