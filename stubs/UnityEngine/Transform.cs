// Stand-in for the Unity engine (UnityEngine): the Transform and RectTransform hierarchy (positions are plain maths, nothing is drawn).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform par;
        internal readonly List<Transform> kids = new List<Transform>();
        internal Vector3 lp, ls = Vector3.one;
        internal Quaternion lr = Quaternion.identity;

        public Transform parent { get { return par; } set { SetParent(value); } }
        public Transform root { get { return par == null ? this : par.root; } }
        public int childCount { get { return kids.Count; } }
        public Transform GetChild(int index) { return kids[index]; }
        public IEnumerator GetEnumerator() { return kids.ToArray().GetEnumerator(); }

        public void SetParent(Transform p) { SetParent(p, true); }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, par)) return;
            for (var t = p; t != null; t = t.par)
                if (t == this) throw new InvalidOperationException("Cannot parent a transform to its own child");
            Vector3 wp = position, wsc = lossyScale;
            Quaternion wr = rotation;
            bool was = go.activeInHierarchy;
            par?.kids.Remove(this);
            par = p;
            p?.kids.Add(this);
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                ls = p == null ? wsc : Div(wsc, p.lossyScale);
            }
            go.Changed(was);
        }

        /// <summary>
        /// A root transform always gives 0 here, while Unity gives its index among the scene's root
        /// objects.
        /// </summary>
        public int GetSiblingIndex() { return par == null ? 0 : par.kids.IndexOf(this); }
        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

        public void SetSiblingIndex(int index)
        {
            // A root transform is left where it is here, while Unity moves it among the scene's
            // root objects.
            if (par == null) return;
            par.kids.Remove(this);
            par.kids.Insert(Mathf.Clamp(index, 0, par.kids.Count), this);
        }

        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                t = t.kids.Find(k => k.name == part && !k.destroyed);
                if (t == null) return null;
            }
            return t;
        }

        public Vector3 localPosition { get { return lp; } set { lp = value; } }
        public Quaternion localRotation { get { return lr; } set { lr = value; } }
        public Vector3 localScale { get { return ls; } set { ls = value; } }
        public Vector3 localEulerAngles { get { return lr.eulerAngles; } set { lr = Quaternion.Euler(value); } }
        public Vector3 lossyScale { get { return par == null ? ls : Vector3.Scale(par.lossyScale, ls); } }

        public Vector3 position
        {
            get { return par == null ? lp : par.TransformPoint(lp); }
            set { lp = par == null ? value : par.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return par == null ? lr : par.rotation * lr; }
            set { lr = par == null ? value : Quaternion.Inverse(par.rotation) * value; }
        }

        public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 up { get { return rotation * Vector3.up; } }

        static Vector3 Div(Vector3 a, Vector3 b)
        { return new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z); }

        public Vector3 TransformPoint(Vector3 p)
        {
            var w = lp + lr * Vector3.Scale(ls, p);
            return par == null ? w : par.TransformPoint(w);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var q = par == null ? p : par.InverseTransformPoint(p);
            return Div(Quaternion.Inverse(lr) * (q - lp), ls);
        }

        public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }
    }

    /// <summary>Anchors, pivot and size are plain values; anchoredPosition is localPosition's x/y.</summary>
    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100f, 100f), pivot = new Vector2(0.5f, 0.5f);

        public Vector2 anchoredPosition { get { return new Vector2(lp.x, lp.y); } set { lp = new Vector3(value.x, value.y, lp.z); } }

        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
            set
            {
                var d = value - offsetMin;
                sizeDelta -= d;
                anchoredPosition += Vector2.Scale(d, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
            set
            {
                var d = value - offsetMax;
                sizeDelta += d;
                anchoredPosition += Vector2.Scale(d, pivot);
            }
        }

        Vector2 ParentSize { get { return par is RectTransform p ? p.rect.size : Vector2.zero; } }

        public Rect rect
        {
            get
            {
                var s = sizeDelta + Vector2.Scale(ParentSize, anchorMax - anchorMin);
                return new Rect(-pivot.x * s.x, -pivot.y * s.y, s.x, s.y);
            }
        }
    }
}
