// Stand-in for Unity's engine: Resources.Load of prefabs (JSON under Resources/), Instantiate and the blank fill.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        /// <summary>The folder Resources.Load reads: Resources/ beside the program, or DOMINO_RESOURCES.</summary>
        public static string Folder
        {
            get { return Environment.GetEnvironmentVariable("DOMINO_RESOURCES") ?? Path.Combine(AppContext.BaseDirectory, "Resources"); }
        }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        /// <summary>
        /// Unity loads assets built into the player. This stub reads loose files from Folder
        /// instead and caches them by path alone, so one path asked for as two types is read only
        /// once.
        /// </summary>
        public static Object Load(string path, Type type)
        {
            Object asset;
            if (!cache.TryGetValue(path, out asset))
            {
                string file = Path.Combine(Folder, path);
                // In Unity a .json file under Resources is a TextAsset. Here it is built as a
                // prefab GameObject unless its path starts with TextFiles/.
                if (File.Exists(file + ".json") && !path.StartsWith("TextFiles/"))
                    asset = Prefabs.LoadPrefab(path, File.ReadAllText(file + ".json"));
                else
                {
                    string text = new[] { ".txt", ".json", ".xml", ".bytes", "" }.Select(e => file + e).FirstOrDefault(File.Exists);
                    if (text != null) asset = new TextAsset(File.ReadAllText(text)) { name = Path.GetFileName(path) };
                }
                cache[path] = asset;
            }
            var g = asset as GameObject;
            if (g != null && typeof(Component).IsAssignableFrom(type)) return g.GetComponent(type);
            return asset != null && type.IsInstanceOfType(asset) ? asset : null;
        }
        /// <summary>
        /// Unity's UnloadUnusedAssets frees assets and finishes later. This stub frees nothing,
        /// leaves the cache filled, and returns an operation that is already done.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true, progress = 1f }; }
    }

    internal static class Prefabs
    {
        static Dictionary<string, Type> componentTypes;
        static readonly HashSet<string> keptNull = new HashSet<string>();

        internal static void KeepNull(Component c, string field) { keptNull.Add(c.GetInstanceID() + "." + field); }

        internal static Type FindType(string name)
        {
            if (componentTypes == null)
            {
                componentTypes = new Dictionary<string, Type>();
                foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type[] types;
                    try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                    foreach (Type t in types)
                        if (typeof(Component).IsAssignableFrom(t)) { componentTypes[t.FullName] = t; if (!componentTypes.ContainsKey(t.Name)) componentTypes[t.Name] = t; }
                }
            }
            Type found;
            if (!componentTypes.TryGetValue(name, out found)) throw new Exception("Prefab names an unknown component type: " + name);
            return found;
        }

        // ------------------------------------------------------------ prefab files
        internal static GameObject LoadPrefab(string path, string json)
        {
            using (JsonDocument doc = JsonDocument.Parse(json))
            {
                GameObject root = Build(Path.GetFileName(path), doc.RootElement, null);
                ApplyFields(root, root, doc.RootElement, false);
                FillBlanks(root);
                ApplyFields(root, root, doc.RootElement, true);
                return root;
            }
        }

        static GameObject Build(string name, JsonElement e, Transform parent)
        {
            var g = new GameObject(name, true);
            if (parent != null) g.transform.SetParent(parent, false);
            JsonElement v;
            if (e.TryGetProperty("components", out v))
                foreach (JsonElement c in v.EnumerateArray()) if (g.GetComponent(FindType(c.GetString())) == null) g.AddComponent(FindType(c.GetString()));
            if (e.TryGetProperty("active", out v)) g.activeFlag = v.GetBoolean();
            if (e.TryGetProperty("position", out v)) g.transform.localPosition = (Vector3)Convert(v, typeof(Vector3), g);
            if (e.TryGetProperty("children", out v))
                foreach (JsonProperty child in v.EnumerateObject()) Build(child.Name, child.Value, g.transform);
            return g;
        }

        /// <summary>
        /// "Type.field" sets a component's field; "Type.field.inner" (nested) sets a field of the serializable
        /// class the blank fill made in that field, so nested fields are applied after the fill.
        /// </summary>
        static void ApplyFields(GameObject root, GameObject g, JsonElement e, bool nested)
        {
            JsonElement v;
            if (e.TryGetProperty("fields", out v))
                foreach (JsonProperty f in v.EnumerateObject())
                {
                    string[] parts = f.Name.Split('.');
                    if (parts.Length > 2 != nested) continue;
                    Component c = g.GetComponent(FindType(parts[0]));
                    object target = c;
                    for (int i = 1; i < parts.Length - 1; i++) target = FindField(target.GetType(), parts[i]).GetValue(target);
                    string name = parts[parts.Length - 1];
                    MemberInfo m = (MemberInfo)FindField(target.GetType(), name) ?? target.GetType().GetProperty(name);
                    if (f.Value.ValueKind == JsonValueKind.Null) { keptNull.Add(c.GetInstanceID() + "." + parts[1]); continue; }
                    if (m is FieldInfo) ((FieldInfo)m).SetValue(target, Convert(f.Value, ((FieldInfo)m).FieldType, root));
                    else ((PropertyInfo)m).SetValue(target, Convert(f.Value, ((PropertyInfo)m).PropertyType, root));
                }
            if (e.TryGetProperty("children", out v))
                foreach (JsonProperty child in v.EnumerateObject()) ApplyFields(root, g.transform.Find(child.Name).gameObject, child.Value, nested);
        }

        static FieldInfo FindField(Type t, string name)
        {
            for (; t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (f != null) return f;
            }
            return null;
        }

        static object Convert(JsonElement v, Type type, GameObject root)
        {
            if (type == typeof(string)) return v.GetString();
            if (type == typeof(bool)) return v.GetBoolean();
            if (type.IsEnum) return Enum.Parse(type, v.GetString());
            if (type == typeof(Vector3) || type == typeof(Vector2) || type == typeof(Color))
            {
                float[] n = v.EnumerateArray().Select(x => x.GetSingle()).ToArray();
                if (type == typeof(Vector2)) return new Vector2(n[0], n[1]);
                if (type == typeof(Color)) return new Color(n[0], n[1], n[2], n.Length > 3 ? n[3] : 1f);
                return new Vector3(n[0], n[1], n.Length > 2 ? n[2] : 0f);
            }
            if (type.IsArray)
            {
                var items = v.EnumerateArray().Select(x => Convert(x, type.GetElementType(), root)).ToArray();
                Array a = Array.CreateInstance(type.GetElementType(), items.Length);
                for (int i = 0; i < items.Length; i++) a.SetValue(items[i], i);
                return a;
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                Transform t = v.GetString() == "" ? root.transform : root.transform.Find(v.GetString());
                return type == typeof(GameObject) ? (object)t.gameObject : t.gameObject.GetComponent(type);
            }
            return System.Convert.ChangeType(v.GetDouble(), type);
        }

        // ------------------------------------------------------------ serialized fields
        internal static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) return false;
            if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) return false;
            return IsSerializableType(f.FieldType);
        }

        static bool IsSerializableType(Type t)
        {
            // Unity does not serialize an array or List whose element is itself an array or List.
            // This check recurses and accepts one, for example List<int[]>, so such fields take
            // part in the blank fill and in cloning here.
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t.IsGenericType) return false;
            return t.Namespace == "UnityEngine" && t.IsValueType || t.IsSerializable;
        }

        static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                    yield return f;
        }

        static bool IsEngineType(Type t) { return t.Namespace == "UnityEngine"; }

        // ------------------------------------------------------------ blank fill
        /// <summary>
        /// What Unity would load from the scene or prefab and no file gives: null strings become "", null
        /// arrays and lists empty, serializable classes new, and each null GameObject or concrete Component
        /// reference a new child object named after the field. A reference to a singleton (a class with a
        /// static Instance of itself) points at the one the scene or prefab holds, and is never made blank.
        /// </summary>
        internal static void FillBlanks(params GameObject[] roots)
        {
            var placed = roots.SelectMany(r => r.GetComponentsInChildren<Component>(true)).ToList();
            foreach (GameObject root in roots) Fill(root, new List<Type>(), placed);
        }

        const int MaxDepth = 3;

        static void Fill(GameObject g, List<Type> chain, List<Component> placed)
        {
            Transform[] children = g.transform.children.ToArray();
            foreach (Component c in g.components.ToArray())
            {
                if (c is Transform || IsEngineType(c.GetType())) continue;
                foreach (FieldInfo f in Fields(c.GetType()))
                {
                    if (!IsSerialized(f) || f.GetValue(c) != null && !(f.GetValue(c) is Object && (Object)f.GetValue(c) == null)) continue;
                    if (keptNull.Contains(c.GetInstanceID() + "." + f.Name)) continue;
                    object blank = Blank(f, c, chain, placed);
                    if (blank != null) f.SetValue(c, blank);
                }
            }
            foreach (Transform child in children) Fill(child.gameObject, chain, placed);
        }

        /// <summary>A child object that the file gives under the field's name, nearest first.</summary>
        static Transform Named(Transform owner, string name)
        {
            var level = new List<Transform> { owner };
            while (level.Count > 0)
            {
                foreach (Transform t in level) if (t != owner && t.name == name) return t;
                level = level.SelectMany(t => t.children).ToList();
            }
            return null;
        }

        static bool IsSingleton(Type t)
        {
            return t.GetMembers(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                .Any(m => m.Name.TrimStart('_').ToLowerInvariant() == "instance" && (m is FieldInfo && ((FieldInfo)m).FieldType == t || m is PropertyInfo && ((PropertyInfo)m).PropertyType == t));
        }

        static object Blank(FieldInfo f, Component owner, List<Type> chain, List<Component> placed)
        {
            Type t = f.FieldType;
            if (t == typeof(string)) return "";
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (t.IsGenericType) return Activator.CreateInstance(t);
            if (!typeof(Object).IsAssignableFrom(t))
            {
                if (!t.IsClass || t.GetConstructor(Type.EmptyTypes) == null || chain.Contains(t) || chain.Count >= MaxDepth) return null;
                object made = Activator.CreateInstance(t);
                var inner = new List<Type>(chain) { t };
                foreach (FieldInfo g in t.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
                    if (IsSerialized(g) && g.GetValue(made) == null) g.SetValue(made, Blank(g, owner, inner, placed));
                return made;
            }
            if (t != typeof(GameObject) && (!typeof(Component).IsAssignableFrom(t) || t.IsAbstract)) return null;
            if (IsSingleton(t)) return placed.FirstOrDefault(p => p.GetType() == t);
            Transform named = Named(owner.transform, f.Name);
            if (named != null)
            {
                if (t == typeof(GameObject)) return named.gameObject;
                return named.gameObject.GetComponent(t) ?? named.gameObject.AddComponent(t);
            }
            if (t != typeof(GameObject) && t != typeof(Transform) && owner.go.GetComponent(t) != null) return owner.go.GetComponent(t);
            if (chain.Contains(t) || chain.Count >= MaxDepth) return null;
            // Unlike Unity, which leaves an unassigned GameObject or Component reference null,
            // this stub makes a new child named after the field. It fills that child in turn,
            // stopping at a type already on the chain or past MaxDepth.
            var child = new GameObject(f.Name, owner.go.isAsset);
            child.transform.SetParent(owner.transform, false);
            if (t == typeof(GameObject)) return child;
            Component added = t == typeof(Transform) ? child.transform : child.AddComponent(t);
            var next = new List<Type>(chain) { t };
            Fill(child, next, placed);
            return added;
        }

        // ------------------------------------------------------------ instantiate
        internal static Object Instantiate(Object original, Transform parent)
        {
            GameObject source = original as GameObject ?? ((Component)original).go;
            var map = new Dictionary<Object, Object>();
            GameObject copy;
            using (Engine.Batch())
            {
                copy = CloneTree(source, map);
                foreach (var pair in map.ToArray())
                    if (pair.Key is Component && !(pair.Key is Transform)) CopyFields((Component)pair.Key, (Component)pair.Value, map);
                copy.name = source.name + "(Clone)";
                copy.activeFlag = source.activeFlag;
                if (parent != null) copy.transform.SetParent(parent, false);
            }
            Engine.WakeTree(copy);
            return original is GameObject ? (Object)copy : (Object)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var g = new GameObject(source.name, false);
            g.activeFlag = source.activeFlag;
            g.layer = source.layer;
            g.tag = source.tag;
            map[source] = g;
            map[source.transform] = g.transform;
            g.transform.localPosition = source.transform.localPosition;
            g.transform.localRotation = source.transform.localRotation;
            g.transform.localScale = source.transform.localScale;
            foreach (Component c in source.components)
            {
                if (c is Transform) continue;
                var d = GameObject.Construct(c.GetType());
                d.go = g;
                g.components.Add(d);
                map[c] = d;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject cg = CloneTree(child.gameObject, map);
                cg.transform.parentTransform = g.transform;
                g.transform.children.Add(cg.transform);
            }
            return g;
        }

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            bool engine = IsEngineType(from.GetType());
            if (from is Behaviour) ((Behaviour)to).enabled = ((Behaviour)from).enabled;
            foreach (FieldInfo f in Fields(from.GetType()))
                if (engine ? !f.IsStatic && !typeof(Delegate).IsAssignableFrom(f.FieldType) : IsSerialized(f))
                    f.SetValue(to, Remap(f.GetValue(from), map, 0));
        }

        static object Remap(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum || v.GetType().IsValueType) return v;
            var o = v as Object;
            if (!ReferenceEquals(o, null)) { Object m; return map.TryGetValue(o, out m) ? m : o; }
            if (v is Array)
            {
                var a = (Array)((Array)v).Clone();
                for (int i = 0; i < a.Length; i++) a.SetValue(Remap(a.GetValue(i), map, depth), i);
                return a;
            }
            if (v is IList && v.GetType().IsGenericType)
            {
                var list = (IList)Activator.CreateInstance(v.GetType());
                foreach (object item in (IList)v) list.Add(Remap(item, map, depth));
                return list;
            }
            if (v.GetType().IsSerializable && depth < 6 && v.GetType().GetConstructor(Type.EmptyTypes) != null)
            {
                object copy = Activator.CreateInstance(v.GetType());
                foreach (FieldInfo f in v.GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
                    if (IsSerialized(f)) f.SetValue(copy, Remap(f.GetValue(v), map, depth + 1));
                return copy;
            }
            return v;
        }
    }
}
