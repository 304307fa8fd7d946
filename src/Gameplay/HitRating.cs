/*
 * Holds a damage threshold, a description and a star count, with stars clamped from 0 to 5.
 */
using UnityEngine;

namespace Derby.Gameplay {
    public class HitRating {
        private const int MaxStars = 5;

        public int RequiredDamage;
        public string Description;

        private int stars;

        public HitRating(int requireDamage, int stars, string description) {
            RequiredDamage = requireDamage;
            Stars = stars;
            Description = description;
        }

        /// <summary>
        /// Out-of-range values are clamped, so 7 stars become 5 and -1 becomes 0.
        /// </summary>
        public int Stars { get { return stars; } set { stars = Mathf.Clamp(value, 0, MaxStars); } }
    }
}
