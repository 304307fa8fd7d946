// Stand-in for the Unity engine (UnityEngine): the serializer's rules (which fields are serialized, default-filling) and
// Instantiate's deep copy of a hierarchy with references re-pointed inside the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Serial
    {
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly engine = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> cache = new Dictionary<Type, FieldInfo[]>();

        internal static bool IsEngine(Type t) { return t.Assembly == engine; }

        static bool Stop(Type t)
        {
            return t == null || t == typeof(object) || t == typeof(ValueType) || t == typeof(Object) || t == typeof(Component)
                || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || t == typeof(Transform) || t == typeof(RectTransform);
        }

        /// <summary>Serialized fields: public + [SerializeField] ones of serializable types; engine types: all such fields.</summary>
        internal static FieldInfo[] Fields(Type type)
        {
            lock (cache)
            {
                if (cache.TryGetValue(type, out var r)) return r;
                var l = new List<FieldInfo>();
                for (var t = type; !Stop(t); t = t.BaseType)
                    foreach (var f in t.GetFields(All))
                    {
                        if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsLiteral) continue;
                        if (!IsEngine(t) && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                        if (Can(f.FieldType, 0)) l.Add(f);
                    }
                return cache[type] = l.ToArray();
            }
        }

        static bool Can(Type t, int depth)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsPointer || t == typeof(object) || depth > 1) return false;
            // Unlike Unity, which serializes no jagged arrays or nested lists, an array or List of
            // one-dimensional arrays or Lists of a simple type passes here, because the primitive
            // check above runs before the depth check.
            if (t.IsArray) return t.GetArrayRank() == 1 && Can(t.GetElementType(), depth + 1);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Can(t.GetGenericArguments()[0], depth + 1);
            if (t.Assembly == typeof(object).Assembly || t.IsAbstract || t.IsInterface || t.ContainsGenericParameters) return false;
            return t.IsDefined(typeof(SerializableAttribute), false) || (t.IsValueType && IsEngine(t));
        }

        internal static object New(Type t)
        {
            return t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
        }

        /// <summary>As Unity's serializer: null strings become "", null lists/arrays empty, null [Serializable] objects created.</summary>
        internal static void InitFields(object target, int depth = 0)
        {
            // Default-filling stops after five levels of nesting here, while Unity's serializer
            // goes ten levels deep.
            if (depth > 4) return;
            foreach (var f in Fields(target.GetType()))
            {
                if (IsEngine(f.DeclaringType)) continue;
                var t = f.FieldType;
                var v = f.GetValue(target);
                if (v == null)
                {
                    if (typeof(Object).IsAssignableFrom(t) || t.IsValueType) continue;
                    v = t == typeof(string) ? "" : t.IsArray ? Array.CreateInstance(t.GetElementType(), 0) : New(t);
                    f.SetValue(target, v);
                }
                if (!t.IsValueType && !(v is string) && !(v is IList) && !(v is Object)) InitFields(v, depth + 1);
            }
        }

        internal static object Copy(object v, Dictionary<Object, Object> map, int depth)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map != null && map.TryGetValue(o, out var m) ? m : o;
                case string _: return v;
                case Array a:
                    var n = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) n.SetValue(Copy(a.GetValue(i), map, depth + 1), i);
                    return n;
                case IList l:
                    var nl = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var e in l) nl.Add(Copy(e, map, depth + 1));
                    return nl;
            }
            var t = v.GetType();
            // A struct is returned as a whole here, so lists and object references inside it are
            // neither duplicated nor re-pointed into the copy, unlike Unity, which copies a
            // struct's serialized fields like any others.
            if (t.IsValueType) return v;
            if (depth > 10) return null;
            var c = New(t);
            CopyFields(v, c, map, depth + 1);
            return c;
        }

        internal static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth)
        {
            foreach (var f in Fields(from.GetType())) f.SetValue(to, Copy(f.GetValue(from), map, depth));
        }
    }

    internal static class Cloner
    {
        internal static Object Instantiate(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (Object.Dead(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var src = original is Component oc ? oc.go : original as GameObject;
            if (src == null)
            {
                var o = (Object)Serial.New(original.GetType());
                Serial.CopyFields(original, o, null, 0);
                o.name = original.name + "(Clone)";
                (o as ScriptableObject)?.Wake();
                return o;
            }
            var map = new Dictionary<Object, Object>();
            GameObject copy;
            EngineHost.hold++;
            try
            {
                copy = Tree(src, map);
                foreach (var kv in map)
                    if (kv.Key is Component c && !(c is Transform)) Serial.CopyFields(c, kv.Value, map, 0);
                copy.objName = src.objName + "(Clone)";
                var t = copy.tr;
                if (parent == null || worldStays || pos.HasValue) { t.lp = src.tr.position; t.lr = src.tr.rotation; }
                if (parent != null) t.SetParent(parent, worldStays && !pos.HasValue);
                if (pos.HasValue) { t.position = pos.Value; t.rotation = rot.Value; }
            }
            finally { EngineHost.hold--; }
            if (!copy.isAsset && copy.activeInHierarchy) copy.ActivateTree();
            return original is GameObject ? copy : map[original];
        }

        static GameObject Tree(GameObject s, Dictionary<Object, Object> map)
        {
            var g = new GameObject(s.objName, s.tr is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            g.self = s.self; g.layer = s.layer; g.tag = s.tag; g.isStatic = s.isStatic;
            map[s] = g;
            map[s.tr] = g.tr;
            g.tr.lp = s.tr.lp; g.tr.lr = s.tr.lr; g.tr.ls = s.tr.ls;
            if (s.tr is RectTransform a && g.tr is RectTransform b)
            {
                b.anchorMin = a.anchorMin; b.anchorMax = a.anchorMax; b.sizeDelta = a.sizeDelta; b.pivot = a.pivot;
            }
            foreach (var c in s.comps)
            {
                if (c is Transform || c.destroyed) continue;
                var n = g.Add(c.GetType());
                map[c] = n;
                if (c is Behaviour cb) ((Behaviour)n).en = cb.en;
            }
            foreach (var k in s.tr.kids.ToArray())
            {
                if (k.destroyed) continue;
                var kg = Tree(k.go, map);
                kg.tr.par = g.tr;
                g.tr.kids.Add(kg.tr);
            }
            return g;
        }
    }
}
