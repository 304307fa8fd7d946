/*
 * Gives typed, cached access to the base HUD manager singleton. After each scene change it fetches
 * the ImpactShaker on the HUD transform again, so effects can shake the HUD.
 */
using AlvoLor.Graphics.Effects.Shaking;
using UnityEngine;

namespace Derby.UI
{
    public class DerbyHudManager : AlvoLor.UI.Hud.HudManager
    {
        private static DerbyHudManager instance;

        public static new DerbyHudManager Instance
        {
            // The explicit cast throws if the registered manager is another type. A null result is
            // not cached, so the next read asks the base singleton again.
            get { return instance ?? (instance = (DerbyHudManager) AlvoLor.Core.Manager<AlvoLor.UI.Hud.HudManager>.Instance); }
        }

        public ImpactShaker Shaker { get; private set; }

        public override void OnSceneChanged()
        {
            base.OnSceneChanged();

            // Runs after the base handler, so it reads HudTransform in whatever state that handler
            // leaves it for the new scene.
            Shaker = HudTransform.GetComponent<ImpactShaker>();
        }
    }
}
