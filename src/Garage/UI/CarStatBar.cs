/*
 * UI bar showing one car stat's rating, optionally compared against another rating. SetRating sets
 * the target and clears any comparison, and CompareRatings sets the deviation to the other rating
 * minus this one, so call it after SetRating. Each Update eases the displayed rating and deviation
 * toward their targets, then UpdateUi redraws the text and two image fills: for a gain the
 * background bar reaches past the main bar in the positive color, and for a loss the main bar
 * shrinks while the background keeps the old length in the negative color. Ratings are used
 * directly as fill amounts.
 */
using Derby.Garage.Tuning;
using UnityEngine;
using UnityEngine.UI;

namespace Derby.Garage.UI
{
    public class CarStatBar : MonoBehaviour
    {
        public Text StatNameText;
        public Text RatingText;
        public Image RatingBarBackground;
        public Image RatingBar;

        private CarStatType statType;

        private float rating;

        private Color defaultRatingBarColor;

        /// <summary>
        /// Targets set by SetRating and CompareRatings; the current values are the eased ones drawn
        /// each frame.
        /// </summary>
        private float targetRating;
        private float currentRating;
        private float ratingDeviation;
        private float currentRatingDeviation;
        /// <summary>
        /// Eased deviation from the previous text update, used to stop rewriting the text once the
        /// easing settles.
        /// </summary>
        private float prevRatingDeviation;

        public bool UseLerping = true;

        public Color PositiveDeviationColor = Color.green;

        public Color NegativeDeviationColor = Color.red;

        public float RatingLerpSpeed = 4f;

        public CarStatType StatType
        {
            get { return statType; }
            set { SetStatType(value); }
        }

        public float Rating
        {
            get { return rating; }
            set { SetRating(value); }
        }

        protected virtual void Awake()
        {
            // Kept so the main bar can return to its original color after a comparison has tinted
            // it.
            defaultRatingBarColor = RatingBar.color;
            // Both bars start empty, so the first rating fills in from zero.
            RatingBar.fillAmount = 0f;
            RatingBarBackground.fillAmount = 0f;
        }

        private void SetStatType(CarStatType newStatType)
        {
            statType = newStatType;

            var carStat = CarManager.GetCarStat(statType);
            // Falls back to the enum name when CarManager has no stat registered for the type.
            StatNameText.text = carStat != null ? carStat.Name : newStatType.ToString();
        }

        public void SetRating(float newRating, bool skipLerp = false)
        {
            rating = newRating;
            targetRating = rating;
            // Snaps only the number; the bars still ease, since LerpBar eases from each bar's own
            // fillAmount.
            if (skipLerp)
            {
                currentRating = rating;
            }

            SetRatingDeviation(0f);
            UpdateUi();
        }

        public void CompareRatings(float otherRating)
        {
            // With this rating 0.6 and the other 0.8, the deviation is +0.2 and the
            // positive-colored background extends to 0.8.
            SetRatingDeviation(otherRating - rating);
        }

        private void SetRatingDeviation(float newDeviation)
        {
            ratingDeviation = newDeviation;
        }

        protected virtual void Update()
        {
            if (UseLerping)
            {
                // Each frame closes a deltaTime * RatingLerpSpeed share of the remaining gap; at
                // 60 fps with a speed of 4 that is about 6.7 percent per frame.
                currentRating = Mathf.Lerp(currentRating, targetRating, Time.deltaTime * RatingLerpSpeed);
                currentRatingDeviation = Mathf.Lerp(currentRatingDeviation, ratingDeviation, Time.deltaTime * RatingLerpSpeed);
            }
            else
            {
                currentRating = targetRating;
                currentRatingDeviation = ratingDeviation;
            }

            UpdateUi();
        }

        private void UpdateUi()
        {
            UpdateRatingText();

            // The branch follows the sign of the target deviation, while bar lengths use the eased
            // values; a zero deviation takes the positive branch.
            var isPositiveDeviation = ratingDeviation >= 0f;
            if (isPositiveDeviation)
            {
                LerpRatingBar(currentRating);
                LerpRatingBackgroundBar(currentRating + currentRatingDeviation, PositiveDeviationColor);
            }
            else
            {
                // With rating 0.6 and deviation -0.2, the main bar goes to 0.4 and the background
                // stays at 0.6 in the negative color.
                LerpRatingBar(currentRating + currentRatingDeviation);
                LerpRatingBackgroundBar(currentRating, NegativeDeviationColor);
            }
        }

        private void UpdateRatingText()
        {
            string newText = null;

            // While deviation cited in text value is higher than reference value, keep updating.
            var isShowingDeviation = Mathf.Abs(currentRatingDeviation) > 0f;
            // Text is rewritten only while the eased deviation still moves by more than 0.001 per
            // frame, so a settled comparison is not reformatted every frame; a 0.6 rating with a
            // +0.2 gain reads "0.6  +0.2".
            if (isShowingDeviation && Mathf.Abs(currentRatingDeviation - prevRatingDeviation) > 0.001f)
            {
                newText = string.Format("{0:0.0}", currentRating);

                // Tack on deviation.
                var deviationText = string.Format("{0}{1:0.0}", currentRatingDeviation > 0f ? "+" : "-", Mathf.Abs(currentRatingDeviation));
                var deviationColor = currentRatingDeviation >= 0f ? "green" : "red";
                newText += string.Format("  <color={0}>{1}</color>", deviationColor, deviationText);
            }
            else if ((Mathf.Abs(ratingDeviation) < 0.001f && Mathf.Abs(prevRatingDeviation) > 0.001f) ||
                     Mathf.Abs(rating - currentRating) > 0.01f)
            {
                newText = string.Format("{0:0.0}", currentRating);
            }

            if (newText != null)
            {
                RatingText.text = newText;
            }

            // Recorded every frame, so the change test above compares consecutive frames.
            prevRatingDeviation = currentRatingDeviation;
        }

        private void LerpRatingBackgroundBar(float lerpRating, Color color)
        {
            LerpBar(RatingBarBackground, lerpRating, color);
        }

        private void LerpRatingBar(float lerpRating)
        {
            LerpBar(RatingBar, lerpRating, defaultRatingBarColor);
        }

        private void LerpBar(Image bar, float lerpRating, Color color)
        {
            // Differences of 0.001 or less are left alone, which stops the easing from creeping on
            // forever.
            var doLerpAmount = Mathf.Abs(lerpRating - bar.fillAmount) > 0.001f;
            if (UseLerping && doLerpAmount)
            {
                bar.fillAmount = Mathf.Lerp(bar.fillAmount, lerpRating, Time.deltaTime * RatingLerpSpeed);
                bar.color = Color.Lerp(bar.color, color, Time.deltaTime * RatingLerpSpeed);
            }
            else
            {
                // Without easing, the fill snaps to the target and the color is set directly.
                if (doLerpAmount)
                {
                    bar.fillAmount = lerpRating;
                }

                bar.color = color;
            }
        }

        /// <summary>
        /// Context menu helper that shows a fixed 0.7 top-speed rating in the editor.
        /// </summary>
        [ContextMenu("Test set rating")]
        private void TestRating()
        {
            SetStatType(CarStatType.TopSpeed);
            SetRating(0.7f);
        }

        [ContextMenu("Test show deviation")]
        private void TestRatingDeviation()
        {
            // Picks a magnitude between 0.1 and 0.3; the integer Range(0, 2) returns 0 or 1, so
            // the sign is a coin flip.
            var deviation = Random.Range(0.1f, 0.3f);
            var multiplier = Random.Range(0, 2) == 1 ? 1f : -1f;
            SetRatingDeviation(deviation * multiplier);
        }
    }
}
