// Stand-in for the Unity engine (UnityEngine.Networking): UNet's per-frame update, run by a hidden persistent object.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    internal class NetworkUpdater : MonoBehaviour
    {
        private static NetworkUpdater instance;
        private static readonly Queue<Action> pending = new Queue<Action>();

        /// <summary>Runs action on the next frame's update.</summary>
        public static void Post(Action action)
        {
            pending.Enqueue(action);
            Ensure();
        }

        internal static void Ensure()
        {
            if (instance != null) return;
            GameObject go = new GameObject("UNetUpdater");
            DontDestroyOnLoad(go);
            instance = go.AddComponent<NetworkUpdater>();
        }

        /// <summary>Remote messages in, posted actions, the dirty objects' updates; at the frame's end, what it sent goes out.</summary>
        private void Update()
        {
            Transport.Poll();
            for (int n = pending.Count; n > 0; n--) pending.Dequeue()();
            NetworkServer.SendDirtyObjects();
        }

        private void LateUpdate()
        {
            Transport.Flush();
        }
    }
}
