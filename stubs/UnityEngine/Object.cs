// Stand-in for the Unity engine (UnityEngine): Object, the base of engine objects, with Unity's fake null.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        static int lastId;
        internal bool destroyed;
        internal string objName = "";
        readonly int id = ++lastId;

        public string name
        {
            get { return this is Component c && c.go != null ? c.go.objName : objName; }
            set { if (this is Component c && c.go != null) c.go.objName = value; else objName = value; }
        }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }
        public override bool Equals(object o) { return ReferenceEquals(this, o) || (o is null && destroyed); }
        public override int GetHashCode() { return id; }

        internal static bool Dead(Object o) { return o is null || o.destroyed; }
        public static bool operator ==(Object a, Object b) { return Dead(a) ? Dead(b) : !Dead(b) && ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Instantiate(original, null, false, null, null); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return Instantiate(original, parent, false); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        { return (T)Cloner.Instantiate(original, parent, worldPositionStays, null, null); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        { return (T)Cloner.Instantiate(original, null, true, position, rotation); }

        /// <summary>Destroys at the end of the frame (or t seconds later).</summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            if (Dead(obj)) return;
            if ((obj as GameObject ?? (obj as Component)?.go)?.isAsset == true) Debug.LogError("Destroying assets is not permitted: " + obj.name);
            else EngineHost.destroys.Add((obj, Time.time + t));
        }

        public static void DestroyImmediate(Object obj) { EngineHost.DestroyNow(obj); }

        public static void DontDestroyOnLoad(Object target)
        {
            var g = target is Component c ? c.go : target as GameObject;
            if (Dead(g)) return;
            g = g.transform.root.go;
            g.ddol = true;
        }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
        public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }

        public static Object[] FindObjectsOfType(Type type)
        {
            var r = new List<Object>();
            foreach (var g in EngineHost.objects.ToArray())
            {
                if (g.destroyed || !g.activeInHierarchy) continue;
                if (type.IsInstanceOfType(g)) r.Add(g);
                foreach (var c in g.comps)
                    if (type.IsInstanceOfType(c) && (!(c is Behaviour b) || b.enabled)) r.Add(c);
            }
            return r.ToArray();
        }
    }
}
