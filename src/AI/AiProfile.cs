/*
 * Holds one bot's tuning values for fleeing and for how threat builds up, and picks one of four
 * preset instances at random. Fields left out of a preset's initializer keep the defaults declared
 * below it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Derby.AI
{
    public class AiProfile
    {
        /// <summary>
        /// Each preset is a shared static instance. For example, Careful sets no
        /// ReceivedDamageToThreatMultiplier, so it keeps the default of 1, while Moderate keeps 1
        /// for all three threat multipliers.
        /// </summary>
        public static AiProfile Careful = new AiProfile
        {
            Name = "Careful",

            FleeChance = 0.4f,
            FleeHealthThreshold = 0.35f,
            FleeSpeedKmh = 75f,

            IdlerThreatGenerationMultiplier = 1.25f
        };

        public static AiProfile Moderate = new AiProfile
        {
            Name = "Moderate",

            FleeChance = 0.25f,
            FleeHealthThreshold = 0.25f,
            FleeSpeedKmh = 75f,
        };

        public static AiProfile Aggressive = new AiProfile
        {
            Name = "Aggressive",

            FleeChance = 0.15f,
            FleeHealthThreshold = 0.15f,
            FleeSpeedKmh = 85f,

            IdlerThreatGenerationMultiplier = 1f,
            ReceivedDamageToThreatMultiplier = 1.25f,
            LowHealthThreatGenerationMultiplier = 1.75f,
        };

        public static AiProfile Camper = new AiProfile
        {
            Name = "Camper",

            FleeChance = 0.7f,
            FleeHealthThreshold = 0.5f,
            FleeSpeedKmh = 80f,

            IdlerThreatGenerationMultiplier = 1.25f,
            LowHealthThreatGenerationMultiplier = 2f,
            ReceivedDamageToThreatMultiplier = 0.5f,
        };

        private static readonly List<AiProfile> DefaultProfiles = new List<AiProfile>()
        {
            Careful,
            Moderate,
            Aggressive,
            Camper
        };

        public string Name = string.Empty;

        public float FleeChance = 0.5f;
        public float FleeHealthThreshold = 0.25f;
        public float FleeSpeedKmh = 75f;
        /// <summary>
        /// The flee time bounds are stored as the x and y of a Vector2.
        /// </summary>
        public Vector2 FleeTimeRange = new Vector2(6f, 8f);

        public float IdlerThreatGenerationMultiplier = 1f;
        public float ReceivedDamageToThreatMultiplier = 1f;
        public float LowHealthThreatGenerationMultiplier = 1f;

        public static AiProfile GetRandomProfile()
        {
            // The int overload of Random.Range excludes its upper bound, so the index runs from 0
            // to Count - 1 and each of the four presets is equally likely. The shared instance
            // itself is returned, so a change to its fields reaches every bot using it.
            return DefaultProfiles[Random.Range(0, DefaultProfiles.Count)];
        }
    }
}
