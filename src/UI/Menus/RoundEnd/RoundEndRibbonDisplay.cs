/*
 * Shows one completed challenge: a clone of the challenge's ribbon prefab, stretched over
 * RibbonRoot, and a text giving the challenge's XP reward and how many times it was completed.
 */
using Derby.Progression.Challenges;
using Derby.Progression.Challenges.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Derby.UI.Menus.RoundEnd
{
    public class RoundEndRibbonDisplay : MonoBehaviour
    {
        public RectTransform RibbonRoot;
        public Text QuantityText;

        Challenge challenge;
        ChallengeRibbon ribbon;

        public string QuantityTextFormat = "<color=orange>{0}</color> x{1}";

        public RectTransform RectTransform { get; private set; }

        public Challenge Challenge { get { return challenge; } }

        protected virtual void Awake()
        {
            RectTransform = GetComponent<RectTransform>();
        }

        public void SetChallenge(Challenge newChallenge, int quantity)
        {
            challenge = newChallenge;

            // Old children are cleared first, so each call replaces the ribbon; with no prefab the
            // method returns and QuantityText is left unchanged.
            RibbonRoot.DestroyChildren();

            var ribbonPrefab = newChallenge.RibbonPrefab;
            if (ribbonPrefab == null)
                return;

            ribbon = Instantiate(ribbonPrefab);
            var ribbonRT = ribbon.RectTransform;
            ribbonRT.SetParent(RibbonRoot, false);
            ribbonRT.FullStretch();
            ribbon.Challenge = challenge;

            // Example: a reward of 50 and a quantity of 2 give "<color=orange>50</color> x2".
            QuantityText.text = string.Format(QuantityTextFormat, challenge.XpReward, quantity);
        }
    }
}
