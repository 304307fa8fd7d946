/*
 * Tweens run on unscaled time, so they keep moving while Time.timeScale is 0, and report progress
 * through callbacks. The Graphic overloads hand them to UiManager under the graphic's GameObject
 * after stopping whatever already runs there, so a new effect replaces the old one on that object,
 * and the replaced tween never reaches its final callback.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace AlvoLor.UI
{
    /// <summary>
    /// UI tweens. Graphic overloads run themselves through UiManager keyed to the graphic's
    /// GameObject; the others return the coroutine.
    /// </summary>
    public static class UiEffects
    {
        public static void Pulsate(Graphic graphic, float period, float duration, Vector3 peakScale)
        {
            var rect = graphic.rectTransform;
            Start(graphic, Pulsate(period, duration, peakScale, s => rect.localScale = s));
        }

        public static void FadeIn(Graphic graphic, float duration, Vector3 startScale)
        {
            Start(graphic, FadeIn(duration, startScale, (a, s) => Apply(graphic, a, s)));
        }

        public static void FadeInOut(Graphic graphic, float fadeInTime, float fadeOutTime, float stayTime, Vector3 startScale, Vector3 endScale, Action completionCallback = null)
        {
            Start(graphic, FadeInOut(fadeInTime, fadeOutTime, stayTime, startScale, endScale, (a, s) => Apply(graphic, a, s), completionCallback));
        }

        public static void FadeButton(Button button, bool usable)
        {
            button.interactable = usable;
            if (button.image != null)
            {
                var c = button.image.color;
                // Half alpha marks a disabled button; the image's colour channels are kept.
                c.a = usable ? 1f : 0.5f;
                button.image.color = c;
            }
        }

        public static IEnumerator Pulsate(float period, float duration, Vector3 peakScale, Action<Vector3> updateCallback, Action completionCallback = null)
        {
            float start = Time.unscaledTime;
            for (float t = 0f; t < duration; t = Time.unscaledTime - start)
            {
                // k runs 0 to 1 and back to 0 each period; example: period 2 at t = 0.5 gives k =
                // 0.5, halfway between one and peakScale.
                float k = 0.5f - 0.5f * Mathf.Cos(t / period * 2f * Mathf.PI);
                updateCallback(Vector3.Lerp(Vector3.one, peakScale, k));
                yield return null;
            }
            // After duration the scale snaps back to one, whatever the phase.
            updateCallback(Vector3.one);
            if (completionCallback != null)
                completionCallback();
        }

        public static IEnumerator FadeIn(float duration, Vector3 startScale, Action<float, Vector3> updateCallback)
        {
            float start = Time.unscaledTime;
            // With duration 0 the loop is skipped and only the final state is applied.
            for (float t = 0f; t < duration; t = Time.unscaledTime - start)
            {
                updateCallback(t / duration, Vector3.Lerp(startScale, Vector3.one, t / duration));
                yield return null;
            }
            updateCallback(1f, Vector3.one);
        }

        public static IEnumerator FadeInOut(float fadeInDuration, float fadeOutDuration, float displayDuration, Vector3 startScale, Vector3 endScale, Action<float, Vector3> updateCallback, Action completionCallback = null)
        {
            float start = Time.unscaledTime, hold = fadeInDuration + displayDuration;
            for (float t = 0f; t < hold + fadeOutDuration; t = Time.unscaledTime - start)
            {
                // Three phases: fade in while scaling from start to end, hold at alpha 1, then
                // fade out. Example: fadeIn 0.5, display 2, fadeOut 1 give hold 2.5, and at t = 3
                // alpha is 1 - 0.5 / 1 = 0.5.
                if (t < fadeInDuration)
                    updateCallback(t / fadeInDuration, Vector3.Lerp(startScale, endScale, t / fadeInDuration));
                else
                    updateCallback(t < hold ? 1f : 1f - (t - hold) / fadeOutDuration, endScale);
                yield return null;
            }
            updateCallback(0f, endScale);
            if (completionCallback != null)
                completionCallback();
        }

        private static void Apply(Graphic graphic, float alpha, Vector3 scale)
        {
            var c = graphic.color;
            c.a = alpha;
            graphic.color = c;
            graphic.rectTransform.localScale = scale;
        }

        private static void Start(Graphic graphic, IEnumerator routine)
        {
            // Stopping first keeps an older tween from writing to the same graphic again.
            UiManager.StopUiCoroutines(graphic.gameObject);
            UiManager.StartUiCoroutine(routine, graphic.gameObject);
        }
    }
}
