/*
 * Shows a level-up badge for a rank, scaling it in from 1.5x and setting its alpha through
 * UpdatePose, with Hide passed to the effect as its final callback. If a parent is inactive, Show
 * only stores the rank and sets IsShowPending, and OnEnable replays Show once the object becomes
 * active.
 */
using System.Collections;
using Derby.Progression;
using Derby.UI.Components;
using AlvoLor.UI;
using UnityEngine;

namespace Derby.Gameplay.GameModes.Derby.Hud.Components
{
    [RequireComponent(typeof(CanvasGroup))]
    public class LeveledUpNotificationDisplay : MonoBehaviour
    {
        public RankBadgeDisplay RankBadgeDisplay;



        public RectTransform RectTransform { get; private set; }
        public CanvasGroup CanvasGroup { get; private set; }

        public bool IsShowPending { get; private set; }
        public bool IsShowing { get { return gameObject.activeSelf; } }



        /// <summary>
        /// The rank is stored on the badge display itself, which is what lets OnEnable replay Show
        /// with it.
        /// </summary>
        public Rank Rank { get { return RankBadgeDisplay.Rank; } set { RankBadgeDisplay.Rank = value; } }



        protected virtual void Awake()
        {
            RectTransform = GetComponent<RectTransform>();
            CanvasGroup = GetComponent<CanvasGroup>();
        }

        protected virtual void OnEnable()
        {
            if (IsShowPending)
            {
                Show(Rank);
            }
        }

        public void Show(Rank newRank)
        {
            gameObject.SetActive(true);

            Rank = newRank;

            // SetActive only affects this object, so if a parent is inactive, the object is still
            // not active in the hierarchy and the effect waits for OnEnable.
            if (!gameObject.activeInHierarchy)
            {
                IsShowPending = true;
                return;
            }

            IsShowPending = false;

            UiManager.StopUiCoroutines(gameObject);
            IEnumerator coroutine =
                UiEffects.FadeInOut(0.2f, 0.2f, 3.0f, Vector3.one*1.5f, Vector3.one, UpdatePose, Hide);
            UiManager.StartUiCoroutine(coroutine, gameObject);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        protected virtual void UpdatePose(float alpha, Vector3 localScale)
        {
            CanvasGroup.alpha = alpha;
            RectTransform.localScale = localScale;
        }
    }
}
