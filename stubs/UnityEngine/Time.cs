// Stand-in for the Unity engine (UnityEngine): Time (simulated; EngineHost advances it) and Random (own seeded generator).
using System;

namespace UnityEngine
{
    public static class Time
    {
        internal static float t, ft, dt, ut, udt;
        internal static int frames;
        internal static bool inFixed;
        static float scale = 1f;

        public static float time { get { return inFixed ? ft : t; } }
        public static float deltaTime { get { return inFixed ? fixedDeltaTime : dt; } }
        public static float unscaledTime { get { return ut; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get { return frames; } }
        public static float timeScale { get { return scale; } set { scale = Math.Max(0f, value); } }
    }

    public static class Random
    {
        static System.Random rng = new System.Random();

        public static void InitState(int seed) { rng = new System.Random(seed); }
        /// <summary>
        /// NextDouble stays below 1, so max itself never comes back, while Unity's float Range
        /// includes max.
        /// </summary>
        public static float Range(float min, float max) { return min + (float)rng.NextDouble() * (max - min); }
        public static int Range(int min, int max) { return max <= min ? min : rng.Next(min, max); }
    }
}
