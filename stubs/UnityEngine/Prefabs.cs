// Stand-in for Unity's prefab assets and serialization: builds prefabs from Resources/**/*.json and deep-copies hierarchies for Instantiate (Unity engine, absent here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    internal static class Prefabs
    {
        static readonly Dictionary<string, GameObject> templates = new Dictionary<string, GameObject>();
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        static Dictionary<string, Type> componentTypes;

        internal static IEnumerable<GameObject> Templates { get { return templates.Values; } }

        internal static void Clear() {
            foreach (GameObject t in templates.Values) Engine.DestroyNow(t, false);
            templates.Clear();
        }

        // Resources/<path>.json, built once as an inactive template; null when there is none.
        internal static GameObject Load(string path) {
            GameObject t;
            if (templates.TryGetValue(path, out t) && t != null) return t;
            string file = Path.Combine(Resources.Root, path.Replace('/', Path.DirectorySeparatorChar) + ".json");
            if (!File.Exists(file)) return null;
            using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true })) {
                t = Build(doc.RootElement, Path.GetFileName(path));
            }
            templates[path] = t;
            return t;
        }

        static GameObject Build(JsonElement json, string name) {
            var nodes = new List<KeyValuePair<GameObject, JsonElement>>();
            GameObject root = Node(json, name, null, nodes);
            Wire(root, nodes);
            foreach (var n in nodes) {
                JsonElement values, click;
                if (n.Value.TryGetProperty("values", out values))
                    foreach (JsonProperty p in values.EnumerateObject()) SetValue(n.Key, p.Name, p.Value);
                if (n.Value.TryGetProperty("onClick", out click)) {
                    var c = (PrefabClick)n.Key.Attach(typeof(PrefabClick));
                    c.root = root;
                    c.method = click.GetString();
                }
            }
            return root;
        }

        static GameObject Node(JsonElement json, string name, Transform parent, List<KeyValuePair<GameObject, JsonElement>> nodes) {
            JsonElement e;
            if (json.TryGetProperty("name", out e)) name = e.GetString();
            var go = new GameObject(name, parent, parent == null);
            if (json.TryGetProperty("active", out e)) go.active = e.GetBoolean();
            nodes.Add(new KeyValuePair<GameObject, JsonElement>(go, json));
            if (json.TryGetProperty("components", out e)) {
                foreach (JsonElement c in e.EnumerateArray()) {
                    Type type = ComponentType(c.GetString());
                    if (type == null) Debug.LogError("[prefab] " + name + ": no component class " + c.GetString());
                    else if (go.GetComponent(type) == null) go.AddComponent(type); // one already added by [RequireComponent]
                }
            }
            if (json.TryGetProperty("children", out e))
                foreach (JsonElement c in e.EnumerateArray()) Node(c, "GameObject", go.transform, nodes);
            return go;
        }

        // By class name in the game assembly: the global namespace first, then any namespace.
        static Type ComponentType(string name) {
            // Unity prefab files refer to each script by its asset id, not its class name. Here
            // only the class name counts. Among classes that share a name, the one in the global
            // namespace wins, otherwise the first one that GetTypes lists. The others cannot be
            // put on a prefab by name.
            if (componentTypes == null) {
                componentTypes = new Dictionary<string, Type>();
                foreach (Type t in typeof(Engine).Assembly.GetTypes()) {
                    if (!typeof(Component).IsAssignableFrom(t) || t.IsAbstract) continue;
                    Type old;
                    if (!componentTypes.TryGetValue(t.Name, out old) || (old.Namespace != null && t.Namespace == null)) componentTypes[t.Name] = t;
                }
            }
            Type found;
            return componentTypes.TryGetValue(name, out found) ? found : null;
        }

        // ---- serialization: what Unity keeps of a component ----

        // Public or [SerializeField] instance fields, private ones of base classes included.
        internal static FieldInfo[] SerializedFields(Type type) {
            FieldInfo[] result;
            if (fieldCache.TryGetValue(type, out result)) return result;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(Component) && t != typeof(Object); t = t.BaseType) {
                foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) list.Add(f);
                }
            }
            return fieldCache[type] = list.ToArray();
        }

        /// <summary>
        /// Unity's Instantiate also copies fields whose type is a user class or struct marked
        /// [Serializable]. This stub returns false for those and for any struct outside the
        /// UnityEngine namespace. Clone therefore leaves such fields of the copy as they were when
        /// the copy's component was created.
        /// </summary>
        static bool Serializable(Type t) {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsValueType) return t.Namespace == "UnityEngine";
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            return false;
        }

        static object Remap(object v, Dictionary<Object, Object> map) {
            Object o = v as Object;
            if (o != null) { Object r; return map.TryGetValue(o, out r) ? r : o; }
            Array a = v as Array;
            if (a != null) {
                Array copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(Remap(a.GetValue(i), map), i);
                return copy;
            }
            IList l = v as IList;
            if (l != null) {
                var copy = (IList)Activator.CreateInstance(v.GetType());
                foreach (object x in l) copy.Add(Remap(x, map));
                return copy;
            }
            return v;
        }

        // Instantiate: copies the hierarchy, the serialized fields of every component, and remaps
        // references into the copied hierarchy. Awake and OnEnable run at the end, if it is active.
        internal static GameObject Clone(GameObject src, out Dictionary<Object, Object> map) {
            map = new Dictionary<Object, Object>();
            GameObject root;
            Engine.loading++;
            try {
                root = CopyTree(src, null, map);
                root.name = src.name + "(Clone)";
                foreach (var pair in map) {
                    Component from = pair.Key as Component;
                    if (from == null) continue;
                    foreach (FieldInfo f in SerializedFields(from.GetType()))
                        if (Serializable(f.FieldType)) f.SetValue(pair.Value, Remap(f.GetValue(from), map));
                }
                if (src.transform.parentT != null) {
                    root.transform.position = src.transform.position;
                    root.transform.rotation = src.transform.rotation;
                    root.transform.localScale = src.transform.lossyScale;
                }
            } finally {
                Engine.loading--;
            }
            Engine.Activate(root);
            return root;
        }

        static GameObject CopyTree(GameObject src, Transform parent, Dictionary<Object, Object> map) {
            var go = new GameObject(src.name, parent, false);
            go.active = src.active;
            go.hideFlags = src.hideFlags;
            map[src] = go;
            map[src.transform] = go.transform;
            foreach (Component c in src.components) if (!(c is Transform)) map[c] = go.Attach(c.GetType());
            foreach (Transform t in src.transform.children) CopyTree(t.go, go.transform, map);
            return go;
        }

        // ---- wiring: what the editor would have set ----

        // Every serialized field of a UnityEngine.Object type (or array of one) still null gets the
        // descendant named like the field (its component added if missing), else a new child of that
        // name; assets (Sprite, AudioClip, Texture...) get blank placeholders. Array lengths come from
        // "arrays" or the initializer; elements are "<field>.<index>". Added components are wired too.
        // Also usable on a scene object built in code.
        internal static void Wire(GameObject root) { Wire(root, new List<KeyValuePair<GameObject, JsonElement>>()); }

        static void Wire(GameObject root, List<KeyValuePair<GameObject, JsonElement>> nodes) {
            var arrays = new Dictionary<GameObject, JsonElement>();
            foreach (var n in nodes) {
                JsonElement a;
                if (n.Value.TryGetProperty("arrays", out a)) arrays[n.Key] = a;
            }
            var done = new HashSet<Component>();
            var queue = new Queue<Component>();
            foreach (Component c in root.GetComponentsInChildren<Component>(true)) queue.Enqueue(c);
            while (queue.Count > 0) {
                Component c = queue.Dequeue();
                if (!done.Add(c) || c is Transform || c is PrefabClick) continue;
                JsonElement lengths;
                bool hasLengths = arrays.TryGetValue(c.gameObject, out lengths);
                foreach (FieldInfo f in SerializedFields(c.GetType())) {
                    Type ft = f.FieldType;
                    if (typeof(Object).IsAssignableFrom(ft)) {
                        if (ReferenceEquals(f.GetValue(c), null)) f.SetValue(c, Resolve(ft, f.Name, c.gameObject, queue));
                    } else if (ft.IsArray && typeof(Object).IsAssignableFrom(ft.GetElementType())) {
                        var old = (Array)f.GetValue(c);
                        JsonElement len;
                        int n = hasLengths && lengths.TryGetProperty(f.Name, out len) ? len.GetInt32() : old == null ? 0 : old.Length;
                        Array arr = Array.CreateInstance(ft.GetElementType(), n);
                        for (int i = 0; i < n; i++) {
                            object v = old != null && i < old.Length ? old.GetValue(i) : null;
                            arr.SetValue(v ?? Resolve(ft.GetElementType(), f.Name + "." + i, c.gameObject, queue), i);
                        }
                        f.SetValue(c, arr);
                    }
                }
            }
        }

        /// <summary>
        /// In Unity, a reference left empty in the editor stays null at run time and nothing is
        /// made for it. This stub fills it instead: a new blank asset named after the field, or a
        /// descendant or new child GameObject and its component. Abstract types and the bases
        /// Object, Component, Behaviour and MonoBehaviour still get null, as does an asset type
        /// whose constructor throws.
        /// </summary>
        static Object Resolve(Type type, string name, GameObject owner, Queue<Component> queue) {
            if (type.IsAbstract || type == typeof(Object) || type == typeof(Component) || type == typeof(Behaviour) || type == typeof(MonoBehaviour)) return null;
            if (!typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject)) {
                if (type == typeof(Texture)) type = typeof(Texture2D);
                try {
                    var asset = (Object)Activator.CreateInstance(type, true);
                    asset.name = name;
                    return asset;
                } catch (Exception) {
                    return null;
                }
            }
            GameObject go = FindDescendant(owner, name);
            if (go == null && typeof(Component).IsAssignableFrom(type) && !typeof(Transform).IsAssignableFrom(type)) {
                // A parent already holding that component type is used (so two types referring to
                // each other do not nest without end); every parent has a Transform, so not for those.
                for (Transform t = owner.transform.parentT; t != null && go == null; t = t.parentT)
                    if (t.go.GetComponent(type) != null) go = t.go;
            }
            if (go == null) go = new GameObject(name, owner.transform, false);
            if (type == typeof(GameObject)) return go;
            Component c = go.GetComponent(type);
            if (c == null) {
                c = go.AddComponent(type);
                foreach (Component added in go.components) queue.Enqueue(added);
            }
            return c;
        }

        // Breadth first, the owner itself excluded.
        static GameObject FindDescendant(GameObject owner, string name) {
            var queue = new Queue<Transform>(owner.transform.children);
            while (queue.Count > 0) {
                Transform t = queue.Dequeue();
                if (t.go.name == name) return t.go;
                foreach (Transform c in t.children) queue.Enqueue(c);
            }
            return null;
        }

        // ---- "values" ----

        static void SetValue(GameObject go, string key, JsonElement json) {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            foreach (Component c in go.components) {
                for (Type t = c.GetType(); t != null && t != typeof(Object); t = t.BaseType) {
                    PropertyInfo p = t.GetProperty(key, flags | BindingFlags.DeclaredOnly);
                    if (p != null && p.CanWrite && p.GetIndexParameters().Length == 0) {
                        p.SetValue(c, Convert(json, p.PropertyType));
                        return;
                    }
                    FieldInfo f = t.GetField(key, flags | BindingFlags.DeclaredOnly);
                    if (f != null && !f.IsInitOnly) {
                        f.SetValue(c, Convert(json, f.FieldType));
                        return;
                    }
                }
            }
            Debug.LogError("[prefab] " + go.name + ": no component has a member " + key);
        }

        // Numbers, strings, bools, enums by name, structs (Vector2/3, Quaternion, Color, Rect) from
        // [x, y(, z(, w))], and arrays of those.
        static object Convert(JsonElement json, Type type) {
            switch (json.ValueKind) {
                case JsonValueKind.Null: return null;
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                case JsonValueKind.String:
                    return type.IsEnum ? Enum.Parse(type, json.GetString(), true) : (object)json.GetString();
                case JsonValueKind.Number:
                    return type.IsEnum ? Enum.ToObject(type, json.GetInt32()) : System.Convert.ChangeType(json.GetDouble(), type);
                case JsonValueKind.Array:
                    if (type.IsArray) {
                        Type et = type.GetElementType();
                        Array a = Array.CreateInstance(et, json.GetArrayLength());
                        int i = 0;
                        foreach (JsonElement x in json.EnumerateArray()) a.SetValue(Convert(x, et), i++);
                        return a;
                    }
                    var args = new List<object>();
                    foreach (JsonElement x in json.EnumerateArray()) args.Add((float)x.GetDouble());
                    foreach (ConstructorInfo ctor in type.GetConstructors()) {
                        ParameterInfo[] ps = ctor.GetParameters();
                        if (ps.Length == args.Count && Array.TrueForAll(ps, p => p.ParameterType == typeof(float))) return ctor.Invoke(args.ToArray());
                    }
                    break;
            }
            throw new ArgumentException("[prefab] cannot make a " + type.Name + " from " + json.GetRawText());
        }
    }

    // "onClick": "Method" on a prefab object: a click calls that public method of the prefab root's
    // component that has it, as a Button's On Click list set in the editor.
    internal sealed class PrefabClick : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] internal GameObject root;
        [SerializeField] internal string method;

        public void OnPointerClick(PointerEventData data) {
            // A Button's persistent listener in Unity names one target component and passes at
            // most one argument fixed in the editor. Here the first component on the root, in
            // component order, with a public instance method of that name is called. A GameObject
            // parameter gets the clicked object, a PointerEventData parameter gets the event, and
            // any other parameter gets null.
            foreach (Component c in root.components.ToArray()) {
                MethodInfo m = c.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public);
                if (m == null) continue;
                ParameterInfo[] ps = m.GetParameters();
                var args = new object[ps.Length];
                for (int i = 0; i < ps.Length; i++)
                    args[i] = ps[i].ParameterType == typeof(GameObject) ? gameObject : ps[i].ParameterType == typeof(PointerEventData) ? (object)data : null;
                m.Invoke(c, args);
                return;
            }
            Debug.LogError("[prefab] " + root.name + ": no public method " + method + " for the click on " + name);
        }
    }
}
