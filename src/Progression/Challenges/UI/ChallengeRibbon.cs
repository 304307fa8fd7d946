/*
 * Visual ribbon for one challenge. Setting Challenge copies the challenge's ribbon sprite and name
 * into the image and text. The RectTransform is cached in Awake, and ChallengeRibbonDisplay uses
 * it to parent and stretch the ribbon.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Derby.Progression.Challenges.UI
{
	public class ChallengeRibbon : MonoBehaviour
	{
		public Image RibbonImage;
		public Text ChallengeNameText;


		public RectTransform RectTransform { get; private set; }

		private Challenge challenge;
		public Challenge Challenge { get { return challenge; } set { SetChallenge(value); } }


		protected virtual void Awake()
		{
			RectTransform = GetComponent<RectTransform>();
		}

		protected virtual void SetChallenge(Challenge newChallenge)
		{
			challenge = newChallenge;
			RibbonImage.sprite = newChallenge.RibbonSprite;
			ChallengeNameText.text = newChallenge.Name;
		}
	}
}
