/*
 * A badge that places a GearBadgeBase clone stretched over itself and passes it this badge's
 * sprites and level. UpdateDisplay can be run from the context menu.
 */
using UnityEngine;

namespace Derby.Progression.RankBadges
{
	public class GearBadge : RankBadge
	{
		public GearBadgeBase BadgeBasePrefab;
		public Sprite BackgroundSprite;
		public Sprite CenterStarSprite;
		public Sprite StarSprite;

		private GearBadgeBase badgeBase;

		[Range(1, 10)]
		public int Level = 1;

		protected override void Awake()
		{
			base.Awake();

			badgeBase = Instantiate(BadgeBasePrefab);
			var badgeRectTransform = badgeBase.RectTransform;
			badgeRectTransform.SetParent(RectTransform, false);
			badgeRectTransform.FullStretch();

			UpdateDisplay();
		}

		[ContextMenu("Update display")]
		public void UpdateDisplay()
		{
			// Before Awake has created the base there is nothing to update.
			if (badgeBase == null)
				return;

			badgeBase.SetGearSprite(BackgroundSprite);
			badgeBase.SetCenterStarSprite(CenterStarSprite);
			// The star sprite is set before Level, because setting Level rebuilds the stars from
			// the template, which then already has the new sprite.
			badgeBase.SetStarSprite(StarSprite);
			badgeBase.Level = Level;
		}
	}
}
