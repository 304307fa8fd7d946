// Stand-in for the Unity engine (UnityEngine): Component, Behaviour and MonoBehaviour (lifecycle messages, coroutines, Invoke).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject go;

        internal static Component Make(Type t, GameObject g)
        {
            var c = (Component)RuntimeHelpers.GetUninitializedObject(t);
            c.go = g;
            var ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (ctor == null) throw new MissingMethodException(t.FullName + " has no parameterless constructor");
            ctor.Invoke(c, null);
            return c;
        }

        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go.tr; } }
        /// <summary>
        /// A plain string comparison, so a tag that is not defined simply gives false here, whereas
        /// Unity reports an error for an undefined tag.
        /// </summary>
        public bool CompareTag(string t) { return go.tag == t; }
        public T GetComponent<T>() { return go.GetComponent<T>(); }
        public T[] GetComponents<T>() { return go.GetComponents<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return go.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return go.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return go.GetComponentInParent<T>(); }
    }

    public class Behaviour : Component
    {
        internal bool en = true, awoken, on;

        public bool enabled
        {
            get { return en; }
            set
            {
                if (en == value) return;
                en = value;
                if (go == null || go.isAsset || !awoken || !go.activeInHierarchy || EngineHost.hold > 0) return;
                if (value && !on) { on = true; Send("OnEnable"); }
                else if (!value && on) { on = false; Send("OnDisable"); }
            }
        }

        public bool isActiveAndEnabled { get { return en && go.activeInHierarchy; } }

        internal void Activate()
        {
            if (!awoken)
            {
                awoken = true;
                Send("Awake");
                if (destroyed || !go.activeInHierarchy) return;
            }
            if (en && !on) { on = true; Send("OnEnable"); }
        }

        internal void Deactivate()
        {
            if (on) { on = false; Send("OnDisable"); }
            if (this is MonoBehaviour m) m.StopAllCoroutines();
        }

        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();

        internal static MethodInfo Find(Type type, string name, int argc)
        {
            lock (methods)
            {
                if (methods.TryGetValue((type, name, argc), out var m)) return m;
                for (var t = type; m == null && t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour)
                     && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
                    foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (mi.Name == name && mi.GetParameters().Length == argc && !mi.IsGenericMethodDefinition) { m = mi; break; }
                return methods[(type, name, argc)] = m;
            }
        }

        /// <summary>Calls a Unity message by reflection (any access level); exceptions are logged like Unity does.</summary>
        internal bool Send(string name, object[] args = null)
        {
            var m = Find(GetType(), name, args?.Length ?? 0);
            if (m == null && args != null) m = Find(GetType(), name, 0);
            if (m == null) return false;
            Invoke(this, m, m.GetParameters().Length == 0 ? null : args);
            return true;
        }

        internal static void Invoke(object target, MethodInfo m, object[] args)
        {
            try
            {
                var r = m.Invoke(target, args);
                // Any reflected message whose method returns an IEnumerator is started as a
                // coroutine here, Update and Awake included, whereas Unity reports an error for
                // messages such as Update or Awake written as coroutines.
                if (r is IEnumerator e && target is MonoBehaviour mb) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
        internal readonly List<Coroutine> cos = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (destroyed || !go.activeInHierarchy || go.isAsset)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            cos.Add(co);
            EngineHost.coroutines.Add(co);
            co.Advance();
            return co;
        }

        public void StopAllCoroutines() { foreach (var c in cos.ToArray()) c.Finish(); }
    }
}
