// Stand-in for the Unity engine (UnityEngine): GameObject, its components, activation and lifecycle hooks.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> comps = new List<Component>();
        internal Transform tr;
        internal bool self = true, isAsset, ddol;

        /// <summary>
        /// A plain field that accepts any int, whereas Unity reports an error for a layer outside 0
        /// to 31.
        /// </summary>
        public int layer;
        public bool isStatic;
        /// <summary>
        /// A plain field that accepts any string, whereas Unity reports an error when an undefined
        /// tag is assigned.
        /// </summary>
        public string tag = "Untagged";

        public GameObject(string name) : this(name, Type.EmptyTypes) { }

        public GameObject(string name, params Type[] components)
        {
            objName = name;
            isAsset = EngineHost.assetMode > 0;
            tr = (Transform)Component.Make(components.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform), this);
            comps.Add(tr);
            if (!isAsset)
                EngineHost.objects.Add(this);
            foreach (var t in components)
                if (t != typeof(Transform) && t != typeof(RectTransform)) AddComponent(t);
        }

        public Transform transform { get { return tr; } }
        public bool activeSelf { get { return self; } }
        public bool activeInHierarchy { get { return self && (tr.par == null || tr.par.go.activeInHierarchy); } }

        public void SetActive(bool value)
        {
            if (self == value) return;
            bool was = activeInHierarchy;
            self = value;
            Changed(was);
        }

        internal void Changed(bool was)
        {
            bool now = activeInHierarchy;
            if (was == now || isAsset || EngineHost.hold > 0) return;
            if (now) ActivateTree(); else DeactivateTree();
        }

        internal void ActivateTree()
        {
            foreach (var c in comps.ToArray())
            {
                if (destroyed || !activeInHierarchy) return;
                if (c is Behaviour b && !b.destroyed) b.Activate();
            }
            foreach (var k in tr.kids.ToArray())
                if (k.go.self && !k.destroyed) k.go.ActivateTree();
        }

        internal void DeactivateTree()
        {
            foreach (var c in comps.ToArray())
                if (c is Behaviour b) b.Deactivate();
            foreach (var k in tr.kids.ToArray())
                if (k.go.self) k.go.DeactivateTree();
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                    if (t != null && GetComponent(t) == null) AddComponent(t);
            var c = Add(componentType);
            Serial.InitFields(c);
            if (c is Behaviour b && !isAsset && EngineHost.hold == 0 && activeInHierarchy) b.Activate();
            return c;
        }

        internal Component Add(Type t)
        {
            if (t == typeof(RectTransform) || t == typeof(Transform))
            {
                if (t == typeof(RectTransform) && !(tr is RectTransform)) SwapTransform();
                return tr;
            }
            var c = Component.Make(t, this);
            comps.Add(c);
            if (!isAsset)
            {
                if (c is MonoBehaviour m) EngineHost.behaviours.Add(m);
                if (c is Rigidbody rb) EngineHost.bodies.Add(rb);
                if (c is Collider col) Physics.colliders.Add(col);
            }
            return c;
        }

        void SwapTransform()
        {
            var o = tr;
            var n = (RectTransform)Component.Make(typeof(RectTransform), this);
            n.lp = o.lp; n.lr = o.lr; n.ls = o.ls; n.par = o.par;
            if (o.par != null) o.par.kids[o.par.kids.IndexOf(o)] = n;
            n.kids.AddRange(o.kids);
            foreach (var k in n.kids) k.par = n;
            comps[0] = tr = n;
            o.destroyed = true;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type) { return comps.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed); }
        public T[] GetComponents<T>() { return comps.Where(c => c is T && !c.destroyed).Cast<T>().ToArray(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        { return Tree(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray(); }
        public T GetComponentInParent<T>() { return GetComponentsInParent<T>().FirstOrDefault(); }
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var r = new List<T>();
            for (var t = tr; t != null; t = t.par)
                if (includeInactive || t.go.activeInHierarchy) r.AddRange(t.go.GetComponents<T>());
            return r.ToArray();
        }

        internal IEnumerable<GameObject> Tree(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var k in tr.kids.ToArray())
                foreach (var g in k.go.Tree(includeInactive)) yield return g;
        }
    }
}
