/*
 * Slides a countdown box in for each new second once the round time left is at or below
 * ShowFromTimeLeft, and slides it back out 0.65 s later. SetRoundTimeLeft sets the target position
 * and restarts the hide delay, while Update eases the box's anchored Y toward that target in units
 * of its own height.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Derby.Gameplay.GameModes.Derby.Hud.Components
{
    public class RoundTimePopoutBox : MonoBehaviour
    {
        public Text RoundTimeText;
        public int ShowFromTimeLeft = 10;


        public RectTransform RectTransform { get; private set; }

        /// <summary>
        /// This starts at int.MaxValue so the first shown value always differs from it and updates
        /// the text.
        /// </summary>
        int prevTimeLeft = Int32.MaxValue;


        /// <summary>
        /// The target offset as a fraction of the box height: 0 is the rest position and 1 is one
        /// full height up.
        /// </summary>
        float targetNormalizedY = 1;



        protected virtual void Awake()
        {
            RectTransform = GetComponent<RectTransform>();
        }

        protected virtual void OnEnable()
        {
            targetNormalizedY = 0;
            SetY(1);
        }

        protected virtual void Update()
        {
            float currentY = RectTransform.anchoredPosition.y;
            float currentNormalizedY = currentY/RectTransform.rect.height;

            if (Math.Abs(targetNormalizedY - currentNormalizedY) < 0.01f)
            {
                return;
            }

            // Each frame, the box covers 18 × deltaTime of the remaining gap; at 60 fps, going
            // from 1 toward 0, it moves to 0.7 and then to 0.49.
            SetY(Mathf.Lerp(currentNormalizedY, targetNormalizedY, Time.deltaTime * 18));
        }

        void SetY(float normalizedY)
        {
            var height = RectTransform.rect.height;
            var pos = RectTransform.anchoredPosition;
            pos.y = normalizedY*height;
            RectTransform.anchoredPosition = pos;
        }

        public void SetRoundTimeLeft(int timeLeft)
        {
            bool show = timeLeft <= ShowFromTimeLeft;

            if (show && !gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }
            else if (!show && gameObject.activeSelf)
            {
                gameObject.SetActive(false);
            }

            if (!show)
            {
                return;
            }

            // A repeated value restarts neither the slide nor the hide timer.
            if (timeLeft == prevTimeLeft)
            {
                return;
            }

            RoundTimeText.text = string.Format("{0}", timeLeft);

            prevTimeLeft = timeLeft;

            targetNormalizedY = 0;
            

            StopAllCoroutines();
            StartCoroutine(DelayedHide());
        }

        IEnumerator DelayedHide()
        {
            yield return new WaitForSeconds(0.65f);

            targetNormalizedY = 1;
        }
    }
}
