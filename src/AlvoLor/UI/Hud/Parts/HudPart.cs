using UnityEngine;

namespace AlvoLor.UI.Hud.Parts
{
    /// <summary>
    /// A part of the heads-up display, placed under HudManager.HudTransform.
    /// </summary>
    public class HudPart : MonoBehaviour
    {
        protected virtual void Awake()
        {
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void Update()
        {
        }
    }
}
