/*
 * Shows a rank as a badge instance plus optional name and level texts; assigning Rank replaces
 * everything shown.
 */
namespace Derby.UI.Components
{
	using Derby.Progression;
	using AlvoLor;
	using UnityEngine;
	using UnityEngine.UI;

	public class RankBadgeDisplay : MonoBehaviour
	{
		private const string Format = "{0}";

		public RectTransform BadgeRoot;

		public Text RankNameText;

		public Text LevelText;

		private Rank rank;

		public RectTransform RectTransform
		{
			get;
			private set;
		}

		public Rank Rank
		{
			get
			{
				return this.rank;
			}
			set
			{
				this.SetRank(value);
			}
		}
		
		protected virtual void Awake()
		{
			this.RectTransform = this.GetComponent<RectTransform>();
		}

		private void SetRank(Rank newRank)
		{
			this.rank = newRank;

			// Update models.
			this.BadgeRoot.DestroyChildren();

			// A rank without a badge prefab leaves BadgeRoot empty.
			if (this.rank != null && this.rank.BadgePrefab != null)
			{
				RectTransform badgePrefab = this.rank.BadgePrefab;
				RectTransform badgeInstance = Object.Instantiate(badgePrefab);
				RectTransform badgeTransform = badgeInstance.GetComponent<RectTransform>();

				badgeTransform.SetParent(this.BadgeRoot);
              
				// SetParent keeps world values by default, so the local transform is reset before
				// FullStretch is applied.
				badgeTransform.localPosition = Vector3.zero;
				badgeTransform.localRotation = Quaternion.identity;
				badgeTransform.localScale = Vector3.one;

				badgeTransform.FullStretch();
			}

			// Update text.
			if (this.RankNameText != null)
			{
				// A null rank clears both texts; either text field may be left unset.
				this.RankNameText.text = this.rank != null ? string.Format(Format, this.rank.Name) : string.Empty;
			}

			if (this.LevelText != null)
			{
				this.LevelText.text = this.rank != null ? this.rank.Level.ToString() : string.Empty;
			}
		}
	}
}
