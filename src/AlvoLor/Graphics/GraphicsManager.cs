/*
 * Stores a frame-rate limit, 30 by default, and pushes it to Application.targetFrameRate whenever
 * it is set and once when the manager wakes.
 */
using AlvoLor.Core;
using UnityEngine;

namespace AlvoLor.Graphics
{
    public class GraphicsManager : Manager<GraphicsManager>
    {
        private static int maxFps = 30;

        /// <summary>
        /// The frame-rate limit, applied to Application.targetFrameRate.
        /// </summary>
        public static int MaxFps
        {
            get { return maxFps; }
            set
            {
                maxFps = value;
                Application.targetFrameRate = value;
            }
        }

        protected override void AwakeManager()
        {
            base.AwakeManager();
            // Applies the default of 30 at startup even if the setter is never used.
            MaxFps = maxFps;
        }
    }
}
