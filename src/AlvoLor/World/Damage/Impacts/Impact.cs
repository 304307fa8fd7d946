using UnityEngine;

namespace AlvoLor.World.Damage.Impacts
{
    /// <summary>
    /// Damage from a collision: speed along the contact normal above a threshold, scaled.
    /// </summary>
    public static class Impact
    {
        public static int GetDamage(Vector3 relativeVelocity, Vector3 normal, float minSpeed, float damagePerSpeed, float multiplier)
        {
            float speed = Mathf.Abs(Vector3.Dot(relativeVelocity, normal));
            return speed <= minSpeed ? 0 : Mathf.RoundToInt((speed - minSpeed) * damagePerSpeed * multiplier);
        }
    }
}
