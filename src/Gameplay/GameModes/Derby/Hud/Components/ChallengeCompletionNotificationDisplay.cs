/*
 * Shows a pop-up for a completed challenge. Show fills it with the challenge's ribbon, scales it
 * in from 1.5x and fades it, and passes Hide to the effect as its final callback. While a
 * challenge is set, Update counts the XP text up from 0 to the challenge's XpReward over
 * XpCountTime seconds, and the XP text pulses once the count ends.
 */
using System.Collections;
using Derby.Progression.Challenges;
using Derby.Progression.Challenges.UI;
using AlvoLor.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Derby.Gameplay.GameModes.Derby.Hud.Components
{
    [RequireComponent(typeof(CanvasGroup))]
    public class ChallengeCompletionNotificationDisplay : MonoBehaviour
    {
        public RectTransform RibbonRoot;
        public float XpCountTime = 1;
        public string XpTextFormat = "{0} XP";
        public Text XpText;
        ChallengeRibbon ribbon;



        /// <summary>
        /// Seconds elapsed in the XP count-up; Show resets it to 0, and counting stops once it
        /// reaches XpCountTime.
        /// </summary>
        float currentXpCountTime;



        public RectTransform RectTransform { get; private set; }
        public CanvasGroup CanvasGroup { get; private set; }
        public Challenge Challenge { get; private set; }


        protected float Alpha { get { return CanvasGroup.alpha; } set { CanvasGroup.alpha = value; } }
        public bool IsShowing { get { return gameObject.activeSelf; } }


        protected virtual void Awake()
        {
            RectTransform = GetComponent<RectTransform>();
            CanvasGroup = GetComponent<CanvasGroup>();

            // The pop-up starts invisible; the effect started in Show sets the alpha through
            // UpdatePose.
            Alpha = 0;
        }

        protected virtual void Update()
        {
            UpdateXpCounter();
        }

        void UpdateXpCounter()
        {
            // If XpCountTime is 0 or less, the count never runs, so the text keeps the "0" written
            // by Show and no pulse plays.
            if (Challenge == null || currentXpCountTime >= XpCountTime)
            {
                return;
            }

            currentXpCountTime += Time.deltaTime;

            // For example, with XpCountTime 1 and XpReward 250, after 0.4 s this gives round(0.4 ×
            // 250) = 100, shown as "100 XP"; the clamp makes the last frame land exactly on the
            // reward.
            float normalizedTime = Mathf.Clamp01(currentXpCountTime/XpCountTime);
            var count = Mathf.RoundToInt(normalizedTime*Challenge.XpReward);

            XpText.text = string.Format(XpTextFormat, count);

            if (currentXpCountTime >= XpCountTime)
            {
                OnXpCounterFinished();
            }
        }

        void UpdatePose(float colorAlpha, Vector3 localScale)
        {
            Alpha = colorAlpha;
            RectTransform.localScale = localScale;
        }

        void UpdatePose(Vector3 localScale)
        {
            RectTransform.localScale = localScale;
        }



        public void Show(Challenge challenge)
        {
            gameObject.SetActive(true);

            Challenge = challenge;

            // Clears the ribbon of an earlier challenge; a challenge without a ribbon prefab
            // leaves this area empty.
            RibbonRoot.DestroyChildren();

            var prefab = challenge.RibbonPrefab;

            if (prefab != null)
            {
                ribbon = Instantiate(prefab);

                var ribbonRt = ribbon.RectTransform;
                ribbonRt.SetParent(RibbonRoot, false);
                ribbonRt.FullStretch();

                ribbon.Challenge = Challenge;
            }

            XpText.text = "0";
            currentXpCountTime = 0;

            // Stopping the running effect first lets a repeated Show restart the animation instead
            // of overlapping it.
            UiManager.StopUiCoroutines(gameObject);
            IEnumerator coroutine = UiEffects.FadeInOut(0.15f, 0.15f, 3.0f, Vector3.one * 1.5f, Vector3.one, UpdatePose, Hide);
            UiManager.StartUiCoroutine(coroutine, gameObject);
        }

        void OnXpCounterFinished()
        {
            if (!gameObject.activeSelf)
            {
                return;
            }

            UiManager.StopUiCoroutines(XpText.gameObject);
            IEnumerator coroutine = 
                UiEffects.Pulsate(0.3f, 1.0f, Vector3.one * 1.3f, 
                    scale => XpText.rectTransform.localScale = scale, null);
            UiManager.StartUiCoroutine(coroutine, XpText.gameObject);
        }

        public void Hide()
        {
            UiManager.StopUiCoroutines(gameObject);

            gameObject.SetActive(false);
        }
    }
}
