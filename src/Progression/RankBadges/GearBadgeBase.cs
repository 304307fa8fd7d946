/*
 * Draws a gear badge for levels 1–10 from sprites and a hidden star template. Setting Level clamps
 * the value and derives the centre star, a row of 0–3 stars cloned from the template, and a
 * background sprite used for the top levels. SetStarCount destroys earlier stars before cloning
 * new ones. In edit mode it destroys them immediately, so context-menu updates also work outside
 * play mode.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Derby.Progression.RankBadges
{
	public class GearBadgeBase : MonoBehaviour
	{
		public Image BackgroundImage;
		public Image GearImage;
		public Image CenterStarImage;
		public Image StarsBarImage;
		public RectTransform StarsRoot;
		public Image StarTemplate;
		public Sprite[] BackgroundSprites;

		private int level;

		public RectTransform RectTransform { get; private set; }
		public Image[] Stars { get; private set; }

		public int Level
		{
			get { return level; }
			set { SetLevel(value); }
		}

		public bool IsCenterStarEnabled
		{
			get { return CenterStarImage.gameObject.activeSelf; }
			set { CenterStarImage.gameObject.SetActive(value); }
		}

		protected virtual void Awake()
		{
			RectTransform = GetComponent<RectTransform>();

			// The template stays hidden; only its clones are shown.
			StarTemplate.gameObject.SetActive(false);
		}

		public void SetStarSprite(Sprite sprite)
		{
			StarTemplate.sprite = sprite;

			if (Stars != null)
			{
				for (var i = 0; i < Stars.Length; i++)
				{
					var star = Stars[i];
					star.sprite = sprite;
				}
			}
		}

		public void SetGearSprite(Sprite sprite)
		{
			GearImage.sprite = sprite;
		}

		public void SetCenterStarSprite(Sprite sprite)
		{
			CenterStarImage.sprite = sprite;
		}

		public void SetStarCount(int count)
		{
			if (Stars != null)
			{
				for (var i = 0; i < Stars.Length; i++)
				{
					var star = Stars[i];

					if (!Application.isPlaying)
						DestroyImmediate(star.gameObject);
					else
						Destroy(star.gameObject);
				}
			}

			// The star bar is hidden when there are no stars.
			StarsBarImage.gameObject.SetActive(count > 0);

			Stars = new Image[count];
			for (var i = 0; i < count; i++)
				Stars[i] = CreateStar();
		}

		private void SetLevel(int newLevel)
		{
			// The centre star appears from level 2. Stars are 0 at levels 1–2, 1 at level 3, 2 at
			// level 4 and 3 from level 5.
			level = Mathf.Clamp(newLevel, 1, 10);

			IsCenterStarEnabled = level > 1;

			// Update stars
			var stars = 0;
			if (level >= 3 && level <= 4)
			{
				switch (level)
				{
					case 3:
						stars = 1;
						break;
					case 4:
						stars = 2;
						break;
				}
			}
			else if (level > 4)
				stars = 3;

			SetStarCount(stars);

			// Update background
			BackgroundImage.enabled = level >= 6;
			// Levels 6–10 map to BackgroundSprites indices 0–4, so five sprites are needed for the
			// top level.
			if (level >= 6)
				BackgroundImage.sprite = BackgroundSprites[level - 6];
		}

		private Image CreateStar()
		{
			var newStar = Instantiate(StarTemplate);
			newStar.gameObject.SetActive(true);

			var starRectTransform = newStar.GetComponent<RectTransform>();
			starRectTransform.SetParent(StarsRoot);
			// Position and scale are reset after parenting, so each star takes its place from
			// StarsRoot's layout.
			starRectTransform.localPosition = Vector3.zero;
			starRectTransform.localScale = Vector3.one;

			return newStar;
		}
	}
}
