/*
 * Counts down whole seconds to the return to lobby by comparing ReturnToLobbyTime with network
 * time, and replays a fade-in each time the shown number changes.
 */
using Derby.Gameplay.GameModes.Derby;
using AlvoLor.Networking;
using AlvoLor.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Derby.UI.Menus.RoundEnd
{
    public class RoundEndTimeLeftDisplay : MonoBehaviour
    {
        public Text Text;

        int prevSecond;

        protected virtual void Update()
        {
            var dgs = DerbyGameState.Instance;
            var t = dgs.ReturnToLobbyTime;

            float timeLeft = Mathf.Max(t - NetplayManager.Time, 0f);
            // Rounds up, so 2.3 seconds left shows 3; the clamp holds the display at 0 once the
            // time has passed.
            int second = Mathf.CeilToInt(timeLeft);
            if (second == prevSecond)
                return;

            Text.text = second.ToString();
            prevSecond = second;

            UiEffects.FadeIn(Text, 0.3f, Vector3.one * 2f);
        }
    }
}
