// Stand-in for the Unity engine (UnityEngine): EngineHost, the host's handle on the engine loop. Time is simulated: Step runs one
// frame of FrameTime seconds without sleeping.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Rigidbody> bodies = new List<Rigidbody>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<(Object obj, float at)> destroys = new List<(Object, float)>();
        internal static int assetMode, hold;
        internal static bool inStep;

        public static string ResourcesPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");
        public static string DataPath { get; set; } = Environment.GetEnvironmentVariable("DERBY_DATA")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Derby");
        public static float FrameTime { get; set; } = 1f / 30f;
        /// <summary>Set by Application.Quit.</summary>
        public static bool QuitRequested { get; set; }
        /// <summary>URLs passed to Application.OpenURL.</summary>
        public static List<string> OpenedUrls { get; } = new List<string>();

        /// <summary>Key down in the coming frame, up in the one after.</summary>
        public static void PressKey(KeyCode key) { lock (Input.pending) Input.pending.Add(key); }

        /// <summary>Sends OnApplicationPause(paused) to every live MonoBehaviour.</summary>
        public static void Pause(bool paused) { Broadcast("OnApplicationPause", paused); }

        internal static void Broadcast(string message, params object[] args)
        {
            foreach (var b in behaviours.ToArray())
                if (!b.destroyed && b.awoken) b.Send(message, args.Length == 0 ? null : args);
        }

        public static void Run(float seconds)
        {
            for (float end = Time.unscaledTime + seconds - 1e-5f; Time.unscaledTime < end;) Step();
        }

        /// <summary>One frame: scene load, FixedUpdate + physics, Update, coroutines, LateUpdate, end-of-frame
        /// coroutines, destroys; then time advances. A new object's Start runs before its first physics step or Update.</summary>
        public static void Step()
        {
            inStep = true;
            try { Frame(); }
            finally { inStep = false; }
        }

        static void Frame()
        {
            Time.dt = FrameTime * Time.timeScale;
            Time.udt = FrameTime;
            Input.BeginFrame();
            if (SceneManager.pending != null) SceneManager.LoadPending();

            // Catch-up is capped at 20 fixed steps per frame, and the check below then drops any
            // leftover fixed time, whereas Unity limits catch-up through Time.maximumDeltaTime.
            for (int n = 0; Time.timeScale > 0f && Time.ft + Time.fixedDeltaTime <= Time.t + 1e-5f && n < 20; n++)
            {
                StartNew();
                Time.ft += Time.fixedDeltaTime;
                Time.inFixed = true;
                try
                {
                    Each(b => b.started, "FixedUpdate");
                    Physics.Tick(Time.fixedDeltaTime);
                }
                finally { Time.inFixed = false; }
            }
            if (Time.timeScale > 0f && Time.ft + Time.fixedDeltaTime <= Time.t) Time.ft = Time.t;

            StartNew();
            Each(b => b.started, "Update");
            Tick(false);
            Each(b => b.started, "LateUpdate");
            Tick(true);

            foreach (var d in destroys.ToArray())
                if (d.at <= Time.t) { destroys.Remove(d); DestroyNow(d.obj); }
            behaviours.RemoveAll(b => b.destroyed);
            bodies.RemoveAll(b => b.destroyed);

            Time.t += Time.dt;
            Time.ut += Time.udt;
            Time.frames++;
        }

        static void StartNew()
        {
            foreach (var b in behaviours.ToArray())
                if (b.on && !b.started && !b.destroyed) { b.started = true; b.Send("Start"); }
        }

        static void Each(Func<MonoBehaviour, bool> when, string message)
        {
            foreach (var b in behaviours.ToArray())
                if (b.on && !b.destroyed && when(b)) b.Send(message);
        }

        static void Tick(bool endOfFrame)
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.done) continue;
                if (Object.Dead(co.owner)) { co.Finish(); continue; }
                if (co.Ready(endOfFrame)) co.Advance();
            }
            coroutines.RemoveAll(c => c.done);
        }

        internal static void DestroyNow(Object o)
        {
            if (Object.Dead(o)) return;
            if (o is GameObject g)
            {
                if (g.activeInHierarchy && !g.isAsset) g.DeactivateTree();
                Kill(g);
                g.tr.par?.kids.Remove(g.tr);
            }
            else if (o is Transform) Debug.LogError("Destroying the transform component is not allowed.");
            else if (o is Component c)
            {
                if (c is Behaviour b) { b.Deactivate(); if (b.awoken) b.Send("OnDestroy"); }
                c.destroyed = true;
                c.go.comps.Remove(c);
            }
            else
            {
                if (o is ScriptableObject so) { so.Call("OnDisable"); so.Call("OnDestroy"); }
                o.destroyed = true;
            }
        }

        static void Kill(GameObject g)
        {
            foreach (var c in g.comps.ToArray())
                if (c is Behaviour b && b.awoken && !b.destroyed) { if (b is MonoBehaviour m) m.StopAllCoroutines(); b.Send("OnDestroy"); }
            foreach (var k in g.tr.kids.ToArray()) Kill(k.go);
            foreach (var c in g.comps) c.destroyed = true;
            g.destroyed = true;
            objects.Remove(g);
        }
    }
}
