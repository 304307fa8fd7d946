/*
 * Starts coroutines on the manager instance wrapped by Run, and tracks each as a Job flag under
 * its owner GameObject. StopUiCoroutines sets every flag for an owner and forgets that owner's
 * list; each wrapper checks its flag before advancing its routine, then removes its own job.
 */
using System.Collections;
using System.Collections.Generic;
using AlvoLor.Core;
using UnityEngine;

namespace AlvoLor.UI
{
    /// <summary>
    /// Runs UI coroutines on this persistent manager, keyed by an owner object so they can be
    /// stopped per owner.
    /// </summary>
    public class UiManager : Manager<UiManager>
    {
        public Camera UiCamera;

        private readonly Dictionary<GameObject, List<Job>> jobs = new Dictionary<GameObject, List<Job>>();

        private class Job
        {
            public bool Stopped;
        }

        public static void StartUiCoroutine(IEnumerator routine, GameObject owner)
        {
            var m = Instance;
            List<Job> list;
            if (!m.jobs.TryGetValue(owner, out list))
                m.jobs[owner] = list = new List<Job>();
            var job = new Job();
            list.Add(job);
            m.StartCoroutine(m.Run(routine, owner, job));
        }

        public static void StopUiCoroutines(GameObject owner)
        {
            var m = Instance;
            List<Job> list;
            // Matches the owner by reference, so it works even after the owner has been destroyed.
            if (m == null || owner is null || !m.jobs.TryGetValue(owner, out list))
                return;
            m.jobs.Remove(owner);
            foreach (var job in list)
                job.Stopped = true;
        }

        private IEnumerator Run(IEnumerator routine, GameObject owner, Job job)
        {
            // Ends when stopped or once the owner is destroyed.
            while (!job.Stopped && owner != null && routine.MoveNext())
                yield return routine.Current;
            List<Job> list;
            // After a stop the owner may have a new list; Remove then fails for the old job,
            // leaving the new list intact.
            if (jobs.TryGetValue(owner, out list) && list.Remove(job) && list.Count == 0)
                jobs.Remove(owner);
        }
    }
}
