using UnityEngine;

namespace AlvoLor.Graphics.Effects.Shaking
{
    /// <summary>
    /// Marks the transform that impact shakes move (the HUD root).
    /// </summary>
    public class ImpactShaker : MonoBehaviour
    {
    }
}
