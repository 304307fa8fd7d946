/*
 * Builds the challenges screen: one ribbon is cloned from a hidden template for each challenge in
 * ChallengeManager.Challenges, and a detail ribbon shows the selected challenge. Awake creates the
 * ribbons. Start then shows the first challenge without animation. Clicking a ribbon swaps the
 * detail view and plays a fade-in.
 */
using Derby.Progression.ChallengeModel.UI;
using Derby.Progression.Challenges;
using AlvoLor.UI;
using AlvoLor.UI.Components;
using AlvoLor.UI.Menus;
using UnityEngine;
using UnityEngine.Events;

namespace Derby.Progression
{
	public class ChallengesMenu : Menu
	{
		public ChallengeRibbonDisplay ChallengeRibbonTemplate;
		public ChallengeRibbonDisplay DetailChallengeRibbonDisplay;

		public Transform ChallengeRibbonRoot { get; private set; }

		protected override void Awake()
		{
			base.Awake();

			// The template is hidden so it never shows as a ribbon itself, and its parent becomes
			// the container for the clones.
			ChallengeRibbonTemplate.gameObject.SetActive(false);
			ChallengeRibbonRoot = ChallengeRibbonTemplate.transform.parent;

			Challenge[] challenges = ChallengeManager.Challenges;
			for (int i = 0; i < challenges.Length; i++)
				AddChallengeRibbon(challenges[i]);
		}

		protected override void Start()
		{
			base.Start();

			Challenge[] challenges = ChallengeManager.Challenges;
			// With no challenges the detail ribbon keeps whatever it showed before.
			if (challenges.Length > 0)
				SetDetailedChallenge(challenges[0], false);
		}

		private void AddChallengeRibbon(Challenge challenge)
		{
			ChallengeRibbonDisplay ribbonDisplay = Instantiate(ChallengeRibbonTemplate);
			ribbonDisplay.gameObject.SetActive(true);
			ribbonDisplay.RectTransform.SetParent(ChallengeRibbonRoot, false);
			ribbonDisplay.Challenge = challenge;

			// Add click listener
			var image = ribbonDisplay.Ribbon.RibbonImage;
			// The ribbon image must be a raycast target, or the button added below would never get
			// clicks.
			image.raycastTarget = true;

			var button = image.TryAddComponent<NpButton>();
			// The lambda captures this ribbon's challenge, so each button opens its own challenge.
			button.onClick.AddListener(() => SetDetailedChallenge(challenge, true));
		}

		private void SetDetailedChallenge(Challenge challenge, bool animate)
		{
			DetailChallengeRibbonDisplay.Challenge = challenge;

			if (animate)
			{
				var ribbonImage = DetailChallengeRibbonDisplay.Ribbon.RibbonImage;
				// The detail ribbon starts at 1.5 times its size and fades in over 0.2.
				var startScale = Vector3.one * 1.5f;
				UiEffects.FadeIn(ribbonImage, 0.2f, startScale);
			}
		}
	}
}
