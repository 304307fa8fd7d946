// Stand-in for the Unity engine (UnityEngine): Resources, loading the JSON/text files under EngineHost.ResourcesPath.
//
// Format. The Resources path of a file is its path below ResourcesPath without extension. "<path>.json" is a prefab or an asset;
// any other file is a TextAsset holding the file's text (a .json file is also a TextAsset when loaded as TextAsset).
//   prefab: {"name":"Root", "active":true, "layer":0 | "Vehicles", "tag":"Untagged", "isStatic":false,
//            "components":[{"type":"Derby.UI.Menus.MainMenu", "enabled":true, "fields":{...}}], "children":[ <prefab>, ... ]}
//   asset:  {"type":"Derby.Progression.Rank", "name":"Rank1", "fields":{...}}     (a ScriptableObject, AudioClip, Sprite...)
// "type" is a full type name, or a short one when unique. A component listed again for a type the object already has (its
// Transform/RectTransform, or one added by [RequireComponent]) sets that one. "name" defaults to the file name.
// "fields" keys are field names (any access) or settable property names. Values: numbers, strings, bools; enums by name
// ("A, B" for flags) or number; arrays for arrays and List<T>; vectors, quaternions (4 values, or 3 Euler angles), colours
// ([r,g,b(,a)] or "#RRGGBB(AA)"), Rect [x,y,w,h] and other structs as arrays of their fields in order or as objects;
// LayerMask as a number or layer name(s); [Serializable] objects as objects. References to UnityEngine.Object types:
// "#" = the prefab root, "#Child/Grandchild" = an object in the same prefab (the component is picked by the field's type);
// "@Path/Name" = another Resources asset (a prefab's component of the field's type); a missing one becomes a blank object
// of the field's type named after the path's last part.
// As Unity's serializer: null strings/lists/arrays/[Serializable] objects are created; a serialized UnityEngine.Object field of
// a game type that the file leaves unset gets a blank placeholder: for a GameObject/Component type, a child named after the
// field carrying that component (the object's own component of that type if it has one, Transforms excepted; inactive if the
// field name contains "Template"; a separate blank prefab if it contains "Prefab"); for other types a blank instance. An explicit
// null keeps null. Loaded prefabs are inactive templates (no Awake); Object.Instantiate makes live copies. Loads are cached.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public static class Resources
    {
        internal static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        sealed class Ctx
        {
            public string file;
            public GameObject root, owner;
            public readonly List<(Component c, JsonElement fields)> pending = new List<(Component, JsonElement)>();
        }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        public static Object Load(string path, Type systemTypeInstance)
        {
            var file = Find(path);
            return file == null ? null : As(LoadFile(path, file, systemTypeInstance == typeof(TextAsset)), systemTypeInstance);
        }

        public static T[] LoadAll<T>(string path) where T : Object { return LoadAll(path, typeof(T)).Cast<T>().ToArray(); }

        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            var dir = Path.Combine(EngineHost.ResourcesPath, path);
            if (!Directory.Exists(dir)) { var one = Load(path, systemTypeInstance); return one == null ? new Object[0] : new[] { one }; }
            var r = new List<Object>();
            foreach (var f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Where(f => !f.EndsWith(".meta")).OrderBy(f => f, StringComparer.Ordinal))
            {
                var rel = Path.GetRelativePath(EngineHost.ResourcesPath, f);
                rel = Path.ChangeExtension(rel, null).Replace(Path.DirectorySeparatorChar, '/');
                var o = As(LoadFile(rel, f, systemTypeInstance == typeof(TextAsset)), systemTypeInstance);
                if (o != null) r.Add(o);
            }
            return r.ToArray();
        }

        static string Find(string path)
        {
            var full = Path.Combine(EngineHost.ResourcesPath, path.Replace('/', Path.DirectorySeparatorChar));
            var dir = Path.GetDirectoryName(full);
            var name = Path.GetFileName(full);
            if (!Directory.Exists(dir)) return null;
            return Directory.GetFiles(dir).Where(f => !f.EndsWith(".meta") && string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase))
                .OrderBy(f => f.EndsWith(".json") ? 0 : 1).FirstOrDefault();
        }

        static Object As(Object o, Type t)
        {
            if (o == null || t.IsInstanceOfType(o)) return o;
            return o is GameObject g && (typeof(Component).IsAssignableFrom(t) || t.IsInterface) ? g.GetComponent(t) : null;
        }

        static Object LoadFile(string path, string file, bool asText)
        {
            bool text = asText || !file.EndsWith(".json", StringComparison.OrdinalIgnoreCase);
            var key = (text ? "text:" : "") + path.ToLowerInvariant();
            if (cache.TryGetValue(key, out var hit)) return hit;
            if (text) return cache[key] = new TextAsset(File.ReadAllText(file)) { name = Path.GetFileNameWithoutExtension(file) };
            using (var doc = JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
                return Read(key, file, doc.RootElement);
        }

        static Object Read(string key, string file, JsonElement e)
        {
            var ctx = new Ctx { file = file };
            var name = Str(e, "name") ?? Path.GetFileNameWithoutExtension(file);
            Object result;
            EngineHost.assetMode++;
            try
            {
                if (e.TryGetProperty("components", out _) || e.TryGetProperty("children", out _) || !e.TryGetProperty("type", out _))
                {
                    var go = Build(e, null, ctx, name);
                    cache[key] = result = go;
                    foreach (var (c, fields) in ctx.pending.ToArray())
                    {
                        ctx.owner = c.go;
                        var set = fields.ValueKind == JsonValueKind.Object ? Apply(c, fields, ctx) : new HashSet<string>();
                        if (!Serial.IsEngine(c.GetType())) Placeholders(c, c.go, set);
                    }
                }
                else
                {
                    var t = TypeOf(Str(e, "type"), file);
                    var o = (Object)Serial.New(t);
                    o.name = name;
                    cache[key] = result = o;
                    var set = e.TryGetProperty("fields", out var f) ? Apply(o, f, ctx) : new HashSet<string>();
                    Serial.InitFields(o);
                    Placeholders(o, null, set);
                }
            }
            finally { EngineHost.assetMode--; }
            (result as ScriptableObject)?.Wake();
            return result;
        }

        static GameObject Build(JsonElement e, Transform parent, Ctx ctx, string name)
        {
            var go = new GameObject(name ?? Str(e, "name") ?? "GameObject", parent is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            if (ctx.root == null) ctx.root = go;
            if (e.TryGetProperty("active", out var a)) go.self = a.GetBoolean();
            if (e.TryGetProperty("layer", out var l)) go.layer = l.ValueKind == JsonValueKind.String ? LayerMask.NameToLayer(l.GetString()) : l.GetInt32();
            if (e.TryGetProperty("tag", out var tg)) go.tag = tg.GetString();
            if (e.TryGetProperty("isStatic", out var st)) go.isStatic = st.GetBoolean();
            if (parent != null) { go.tr.par = parent; parent.kids.Add(go.tr); }
            var claimed = new HashSet<Component>();
            if (e.TryGetProperty("components", out var cs))
                foreach (var ce in cs.EnumerateArray())
                {
                    var t = TypeOf(Str(ce, "type"), ctx.file);
                    var c = go.comps.FirstOrDefault(x => x.GetType() == t && !claimed.Contains(x)) ?? go.AddComponent(t);
                    claimed.Add(c);
                    if (ce.TryGetProperty("enabled", out var en))
                    {
                        if (c is Behaviour b) b.en = en.GetBoolean(); else Set(c, "enabled", en, ctx);
                    }
                    if (ce.TryGetProperty("fields", out var f)) ctx.pending.Add((c, f.Clone()));
                    else ctx.pending.Add((c, default));
                }
            if (e.TryGetProperty("children", out var ch))
                foreach (var k in ch.EnumerateArray()) Build(k, go.tr, ctx, null);
            return go;
        }

        static string Str(JsonElement e, string p) { return e.TryGetProperty(p, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null; }

        static Type TypeOf(string name, string file)
        {
            if (name == null) throw new FormatException("Resources: missing \"type\" in " + file);
            lock (types)
            {
                if (types.TryGetValue(name, out var t)) return t;
                var asms = AppDomain.CurrentDomain.GetAssemblies();
                t = asms.Select(a => a.GetType(name)).FirstOrDefault(x => x != null);
                if (t == null)
                {
                    var found = asms.SelectMany(Types).Where(x => x.Name == name && typeof(Object).IsAssignableFrom(x)).ToArray();
                    if (found.Length > 1) Debug.LogWarning("Resources: type name '" + name + "' is ambiguous; using " + found[0].FullName);
                    t = found.FirstOrDefault();
                }
                if (t == null) throw new FormatException("Resources: unknown type '" + name + "' in " + file);
                return types[name] = t;
            }
        }

        static IEnumerable<Type> Types(Assembly a)
        {
            try { return a.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }

        static HashSet<string> Apply(object target, JsonElement fields, Ctx ctx)
        {
            var set = new HashSet<string>();
            foreach (var p in fields.EnumerateObject())
                if (Set(target, p.Name, p.Value, ctx)) set.Add(p.Name);
            return set;
        }

        static bool Set(object target, string name, JsonElement value, Ctx ctx)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                try
                {
                    var f = t.GetField(name, All);
                    if (f != null && !f.IsStatic) { f.SetValue(target, Convert(value, f.FieldType, ctx)); return true; }
                    var pr = t.GetProperty(name, All);
                    if (pr != null && pr.CanWrite) { pr.SetValue(target, Convert(value, pr.PropertyType, ctx)); return true; }
                }
                catch (Exception ex) when (!(ex is FormatException))
                {
                    Debug.LogWarning("Resources: cannot set " + target.GetType().Name + "." + name + " in " + ctx.file + ": " + ex.Message);
                    return false;
                }
            }
            Debug.LogWarning("Resources: " + target.GetType().Name + " has no field '" + name + "' (" + ctx.file + ")");
            return false;
        }

        static object Convert(JsonElement v, Type t, Ctx ctx)
        {
            if (v.ValueKind == JsonValueKind.Null) return t.IsValueType ? Activator.CreateInstance(t) : null;
            if (t == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
            if (t == typeof(bool)) return v.ValueKind == JsonValueKind.Number ? v.GetDouble() != 0 : v.GetBoolean();
            if (t.IsEnum) return v.ValueKind == JsonValueKind.String ? Enum.Parse(t, v.GetString(), true) : Enum.ToObject(t, v.GetInt64());
            if (t.IsPrimitive || t == typeof(decimal))
                return System.Convert.ChangeType(v.ValueKind == JsonValueKind.String ? (object)v.GetString() : v.GetDouble(), t, CultureInfo.InvariantCulture);
            if (typeof(Object).IsAssignableFrom(t)) return Ref(v.GetString(), t, ctx);
            if (t == typeof(LayerMask))
                return (LayerMask)(v.ValueKind == JsonValueKind.Number ? v.GetInt32() : v.ValueKind == JsonValueKind.String
                    ? LayerMask.GetMask(v.GetString()) : LayerMask.GetMask(v.EnumerateArray().Select(x => x.GetString()).ToArray()));
            if (t == typeof(Color) && v.ValueKind == JsonValueKind.String)
            {
                var h = v.GetString().TrimStart('#');
                float B(int i) { return i + 2 <= h.Length ? int.Parse(h.Substring(i, 2), NumberStyles.HexNumber) / 255f : 1f; }
                return new Color(B(0), B(2), B(4), B(6));
            }
            if (t == typeof(Quaternion) && v.ValueKind == JsonValueKind.Array && v.GetArrayLength() == 3)
                return Quaternion.Euler(v[0].GetSingle(), v[1].GetSingle(), v[2].GetSingle());
            if (t.IsArray)
            {
                var et = t.GetElementType();
                var items = v.EnumerateArray().ToArray();
                var arr = Array.CreateInstance(et, items.Length);
                for (int i = 0; i < items.Length; i++) arr.SetValue(Convert(items[i], et, ctx), i);
                return arr;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (System.Collections.IList)Activator.CreateInstance(t);
                foreach (var x in v.EnumerateArray()) list.Add(Convert(x, t.GetGenericArguments()[0], ctx));
                return list;
            }
            object o = t == typeof(Color) ? Color.white : Serial.New(t);
            if (v.ValueKind == JsonValueKind.Array)
            {
                var fs = t.GetFields(All).Where(f => !f.IsStatic).ToArray();
                int i = 0;
                foreach (var x in v.EnumerateArray()) { fs[i].SetValue(o, Convert(x, fs[i].FieldType, ctx)); i++; }
                return o;
            }
            var set = Apply(o, v, ctx);
            if (!t.IsValueType)
            {
                Serial.InitFields(o);
                Placeholders(o, ctx.owner, set);
            }
            return o;
        }

        static Object Ref(string s, Type t, Ctx ctx)
        {
            if (s != null && s.StartsWith("#"))
            {
                var tr = ctx.root == null ? null : s.Length == 1 ? ctx.root.tr : ctx.root.tr.Find(s.Substring(1));
                if (tr == null) { Debug.LogWarning("Resources: no object '" + s + "' in " + ctx.file); return null; }
                return t == typeof(GameObject) || t == typeof(Object) ? tr.go : tr.go.GetComponent(t);
            }
            if (s != null && s.StartsWith("@"))
            {
                var p = s.Substring(1);
                var o = Load(p, t);
                if (o != null) return o;
                var key = "missing:" + t.FullName + ":" + p.ToLowerInvariant();
                if (!cache.TryGetValue(key, out o)) cache[key] = o = Blank(t, p.Substring(p.LastIndexOf('/') + 1));
                return o;
            }
            Debug.LogWarning("Resources: reference '" + s + "' must start with # or @ (" + ctx.file + ")");
            return null;
        }

        /// <summary>A standalone blank object of a type (a GameObject-based one is an inactive-template asset).</summary>
        static Object Blank(Type t, string name)
        {
            if (Base(t)) return null;
            if (t == typeof(GameObject) || t == typeof(Object) || typeof(Component).IsAssignableFrom(t))
            {
                EngineHost.assetMode++;
                try
                {
                    var g = new GameObject(name);
                    return t == typeof(GameObject) || t == typeof(Object) ? g : (Object)g.AddComponent(t);
                }
                finally { EngineHost.assetMode--; }
            }
            if (typeof(ScriptableObject).IsAssignableFrom(t)) { var so = ScriptableObject.CreateInstance(t); so.name = name; return so; }
            var o = (Object)Serial.New(t);
            o.name = name;
            return o;
        }

        static void Placeholders(object target, GameObject owner, HashSet<string> set)
        {
            foreach (var f in Serial.Fields(target.GetType()))
            {
                var t = f.FieldType;
                if (Serial.IsEngine(f.DeclaringType) || set.Contains(f.Name) || !typeof(Object).IsAssignableFrom(t) || !Object.Dead((Object)f.GetValue(target))) continue;
                f.SetValue(target, Placeholder(t, f.Name, owner, target));
            }
        }

        static bool Base(Type t) { return t.IsAbstract || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour); }

        static Object Placeholder(Type t, string field, GameObject owner, object target)
        {
            bool isGo = t == typeof(GameObject), isComp = typeof(Component).IsAssignableFrom(t);
            if (owner == null || (!isGo && !isComp) || field.IndexOf("Prefab", StringComparison.OrdinalIgnoreCase) >= 0) return Blank(t, field);
            bool template = field.IndexOf("Template", StringComparison.OrdinalIgnoreCase) >= 0;
            if (isComp && !template && !typeof(Transform).IsAssignableFrom(t) && owner.GetComponent(t) is Component own && !ReferenceEquals(own, target)) return own;
            if (Base(t)) return null;
            var g = new GameObject(field, owner.tr is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            g.tr.par = owner.tr;
            owner.tr.kids.Add(g.tr);
            if (template) g.self = false;
            if (typeof(UI.Selectable).IsAssignableFrom(t)) g.AddComponent<UI.Image>(); // as the editor's UI buttons come
            if (isGo) return g;
            var c = g.AddComponent(t);
            if (!Serial.IsEngine(t) && depth < 4)
            {
                depth++; // the placeholder's own references get placeholders too
                try { Serial.InitFields(c); Placeholders(c, g, new HashSet<string>()); }
                finally { depth--; }
            }
            return c;
        }

        static int depth;
    }
}
