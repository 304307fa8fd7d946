/*
 * Coroutine helper that checks NetplayManager.Time once per frame. It invokes the optional
 * callback on the first frame the time is at or past the target, including the first frame if it
 * already is.
 */
using System;
using System.Collections;

namespace AlvoLor.Networking.Tools
{
    public static class NetworkTools
    {
        /// <summary>
        /// Waits until NetplayManager.Time reaches targetTime, then calls onReached.
        /// </summary>
        public static IEnumerator WaitForTimeReached(float targetTime, Action onReached = null)
        {
            while (NetplayManager.Time < targetTime)
            {
                yield return null;
            }
            if (onReached != null)
            {
                onReached();
            }
        }
    }
}
