/*
 * Shows short text messages on the HUD with a fade-and-shrink effect. The fixed messages for an
 * expired contact timer, being wrecked and a match winner all route through ShowNotification.
 */
using AlvoLor.Networking;
using AlvoLor.UI;
using AlvoLor.UI.Hud.Parts;
using UnityEngine;
using UnityEngine.UI;

namespace Derby.UI.HudParts
{
    public class NotificationHudPart : HudPart
    {
        public Text Text;

        /// <summary>
        /// The {0} placeholder receives either "YOU" or the winner's rich-text name.
        /// </summary>
        public string WinnerTextFormat = "{0} WON!";

        public void ShowNotification(string text, float stayTime = 3.0f)
        {
            Text.text = text;
            // The text fades in over 0.3 seconds, stays for stayTime (3 seconds by default), then
            // fades out over 0.3 seconds, shrinking from 1.5 times its size to normal scale.
            UiEffects.FadeInOut(Text, fadeInTime: 0.3f, fadeOutTime: 0.3f, stayTime: stayTime, startScale: Vector3.one * 1.5f, endScale: Vector3.one);
        }

        public void ShowContactTimerExpiredNotification()
        {
            const string text = "Your contact timer expired!";
            
            ShowNotification(text);
        }

        public void ShowWreckedNotification()
        {
            const string text = "You're wrecked!";

            ShowNotification(text);
        }

        public void ShowWinnerNotification(PlayerState winner)
        {
            // The local player sees "YOU", so the default format reads "YOU WON!"; other winners'
            // names are converted to rich text before being inserted.
            string playerText = winner.isLocalPlayer ? "YOU" : winner.Name.ToRichText();
            string text = string.Format(WinnerTextFormat, playerText);

            ShowNotification(text);
        }
    }
}
