/*
 * Shows one challenge as a ribbon plus optional quantity, XP and description texts. SetChallenge
 * empties RibbonRoot, instantiates the challenge's ribbon prefab into it stretched to fill, hands
 * the ribbon the challenge, and then fills whichever texts are assigned. The quantity defaults to
 * the challenge's completion count, and the Challenge property setter uses that default.
 */
using Derby.Progression.Challenges;
using Derby.Progression.Challenges.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Derby.Progression.ChallengeModel.UI
{
	public class ChallengeRibbonDisplay : MonoBehaviour
	{
		public RectTransform RibbonRoot;
		public Text QuantityText;
		public Text XpText;
		public Text DescriptionText;

		public string QuantityTextFormat = "x{0}";
		public string XpTextFormat = "{0} XP";


		public RectTransform RectTransform { get; private set; }

		private Challenge challenge;
		public Challenge Challenge { get { return challenge; } set { SetChallenge(value); } }

		public ChallengeRibbon Ribbon { get; private set; }

		
		protected virtual void Awake()
		{
			RectTransform = GetComponent<RectTransform>();
		}

		public void SetChallenge(Challenge newChallenge)
		{
			SetChallenge(newChallenge, newChallenge.CompletionCount);
		}

		public void SetChallenge(Challenge newChallenge, int quantity)
		{
			challenge = newChallenge;
			// The old ribbon is cleared before the null check, so a challenge without a prefab
			// leaves the root empty. In that case the texts keep their previous values.
			TransformExtensions.DestroyChildren(RibbonRoot);

			var ribbonPrefab = newChallenge.RibbonPrefab;
			if (ribbonPrefab == null)
				return;

			Ribbon = Instantiate(ribbonPrefab);

			var ribbonTransform = Ribbon.RectTransform;
			ribbonTransform.SetParent(RibbonRoot, false);
			ribbonTransform.FullStretch();

			Ribbon.Challenge = challenge;
			
			// Each text field is optional and is skipped when unassigned. With the default format,
			// a quantity of 3 shows "x3".
			if (QuantityText != null)
			{
				QuantityText.text = string.Format(QuantityTextFormat, quantity);
			}

			if (XpText != null)
			{
				XpText.text = string.Format(XpTextFormat, challenge.XpReward);
			}

			if (DescriptionText != null)
			{
				DescriptionText.text = challenge.Description;
			}
		}
    }
}
