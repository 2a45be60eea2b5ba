// Stand-in for Unity's player loop (life cycle messages, frames, coroutines, invokes, scenes), plus the host's driver API (Unity engine, absent here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>
        /// Every frame lasts exactly this long in game time and real time, whatever the wall clock
        /// does, while Unity's deltaTime follows the real length of each frame.
        /// </summary>
        public const float FrameTime = 1f / 30f;

        public static event Action<float> LateTick;  // once per frame, after updates and coroutines; arg = scaled dt
        public static event Action Resetting;        // Reset(): stand-ins clear their static state
        public static Action<int> Quit = code => Environment.Exit(code);
        // An exception thrown by a message, coroutine, invoke or handler is reported here (Unity logs it and goes on).
        public static Action<Exception> Error = e => Console.Error.WriteLine("[exception] " + e);

        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<Behaviour> behaviours = new List<Behaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        internal static readonly List<Object> destroys = new List<Object>();
        internal static readonly List<AsyncOperation> loads = new List<AsyncOperation>();
        static List<Behaviour> pendingStarts = new List<Behaviour>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly List<string> sceneOrder = new List<string>();
        internal static int loading; // > 0 while a scene is built: Awake waits until it is complete
        internal static double gameTime, realTime;
        internal static int frameCount;

        internal class Invocation { public MonoBehaviour owner; public MethodInfo method; public double at; public float repeat; }

        public static void Wait(float seconds) { Step((int)Math.Ceiling(seconds / FrameTime - 1e-4)); }

        public static void Step(int frames = 1) {
            for (int i = 0; i < frames; i++) Frame();
        }

        static void Frame() {
            frameCount++;
            GUILayout.Labels.Clear();
            RunStarts();
            behaviours.RemoveAll(b => b.destroyed);
            Behaviour[] all = behaviours.ToArray();
            foreach (Behaviour b in all) if (b.started && b.isActiveAndEnabled) Send(b, Messages.Of(b).Update);
            foreach (Behaviour b in all) if (b.isActiveAndEnabled) Send(b, Messages.Of(b).OnGUI);

            foreach (AsyncOperation op in loads.ToArray()) {
                if (!op.allowSceneActivation || op.frame >= frameCount) continue;
                loads.Remove(op);
                LoadScene(op.scene);
                op.isDone = true;
            }
            foreach (Coroutine co in coroutines.ToArray()) {
                if (co.done || co.stepped == frameCount) continue;
                if (co.owner.destroyed) { co.done = true; continue; }
                // A yielded value that is not a YieldInstruction, a nested IEnumerator included,
                // only resumes the coroutine on the next frame, while Unity first runs a yielded
                // IEnumerator to its end as a nested coroutine.
                YieldInstruction wait = co.current as YieldInstruction;
                if (wait != null && wait.KeepWaiting) continue;
                co.Advance();
            }
            coroutines.RemoveAll(co => co.done);
            foreach (Invocation inv in invokes.ToArray()) {
                if (inv.owner.destroyed) { invokes.Remove(inv); continue; }
                if (gameTime + 1e-6 < inv.at || !invokes.Contains(inv)) continue;
                if (inv.repeat > 0) inv.at += inv.repeat; else invokes.Remove(inv);
                Call(inv.owner, inv.method, null);
            }
            try { if (LateTick != null) LateTick(Time.deltaTime); } catch (Exception e) { Report(e); }

            foreach (Object o in destroys.ToArray()) DestroyNow(o, true);
            destroys.Clear();

            Time.deltaTime = FrameTime * Time.timeScale;
            gameTime += Time.deltaTime;
            // realtimeSinceStartup therefore grows by a fixed step for each simulated frame and
            // stands still between Step calls, unlike Unity, where it is wall-clock time since
            // launch.
            realTime += FrameTime;
            Input.EndFrame();
        }

        // Pending Starts run before the frame's Updates, and so before any input the frame delivers.
        static void RunStarts() {
            List<Behaviour> starts = pendingStarts;
            pendingStarts = new List<Behaviour>();
            foreach (Behaviour b in starts) {
                if (b.destroyed) continue;
                if (!b.isActiveAndEnabled) { pendingStarts.Add(b); continue; }
                b.started = true;
                Send(b, Messages.Of(b).Start);
            }
        }

        // ---- life cycle ----

        internal sealed class Messages
        {
            /// <summary>
            /// These are the only messages this loop sends: LateUpdate, FixedUpdate, OnDestroy and
            /// the other Unity callbacks are never called.
            /// </summary>
            public MethodInfo Awake, OnEnable, OnDisable, Start, Update, OnGUI, OnLevelWasLoaded;
            static readonly Dictionary<Type, Messages> cache = new Dictionary<Type, Messages>();

            public static Messages Of(Behaviour b) {
                Type t = b.GetType();
                Messages m;
                if (cache.TryGetValue(t, out m)) return m;
                m = new Messages {
                    Awake = FindMethod(t, "Awake", Type.EmptyTypes), OnEnable = FindMethod(t, "OnEnable", Type.EmptyTypes),
                    OnDisable = FindMethod(t, "OnDisable", Type.EmptyTypes), Start = FindMethod(t, "Start", Type.EmptyTypes),
                    Update = FindMethod(t, "Update", Type.EmptyTypes), OnGUI = FindMethod(t, "OnGUI", Type.EmptyTypes),
                    OnLevelWasLoaded = FindMethod(t, "OnLevelWasLoaded", new[] { typeof(int) }),
                };
                cache[t] = m;
                return m;
            }
        }

        // By name, private ones of base classes too.
        internal static MethodInfo FindMethod(Type t, string name, Type[] args) {
            const BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour); t = t.BaseType) {
                MethodInfo m = t.GetMethod(name, flags, null, args, null);
                if (m != null) return m;
            }
            return null;
        }

        static void Send(Behaviour b, MethodInfo m, params object[] args) {
            if (m != null && !b.destroyed) Call(b, m, args);
        }

        internal static void Call(object target, MethodInfo m, object[] args) {
            try { m.Invoke(target, args); } catch (Exception e) { Report(e); }
        }

        internal static void Report(Exception e) {
            while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            Error(e);
        }

        // Awake (once) and OnEnable for an object that is active in the hierarchy; Start is queued.
        internal static void Wake(Behaviour b) {
            if (loading > 0 || b.destroyed || !b.go.activeInHierarchy) return;
            if (!b.awoken) {
                b.awoken = true;
                Send(b, Messages.Of(b).Awake);
            }
            if (b.enabled && !b.live && !b.destroyed && b.go.activeInHierarchy) {
                b.live = true;
                Send(b, Messages.Of(b).OnEnable);
            }
            if (!b.startQueued && !b.destroyed) {
                b.startQueued = true;
                pendingStarts.Add(b);
            }
        }

        internal static void Activate(GameObject go) {
            if (loading > 0 || !go.activeInHierarchy) return;
            foreach (Component c in go.components.ToArray()) if (c is Behaviour) Wake((Behaviour)c);
            foreach (Transform t in go.transform.children.ToArray()) Activate(t.go);
        }

        // OnDisable, and the object's (and its children's) coroutines stop.
        static void Deactivate(GameObject go) {
            foreach (Component c in go.components.ToArray()) {
                Behaviour b = c as Behaviour;
                if (b == null) continue;
                if (b.live) { b.live = false; Send(b, Messages.Of(b).OnDisable); }
                foreach (Coroutine co in coroutines) if (co.owner == b) co.done = true;
            }
            foreach (Transform t in go.transform.children.ToArray()) Deactivate(t.go);
        }

        internal static void ActiveChanged(GameObject go, bool was) {
            bool now = go.activeInHierarchy;
            if (!was && now) Activate(go);
            else if (was && !now) Deactivate(go);
        }

        internal static void EnabledChanged(Behaviour b) {
            if (b.go == null || !b.go.activeInHierarchy) return;
            if (b.enabled) Wake(b);
            else if (b.live) { b.live = false; Send(b, Messages.Of(b).OnDisable); }
        }

        // messages: false when everything goes at once (Reset).
        internal static void DestroyNow(Object o, bool messages) {
            if (o.destroyed) return;
            // Neither branch sends OnDestroy, which Unity calls on every behaviour that is
            // destroyed.
            GameObject go = o as GameObject;
            Component c = o as Component;
            if (go != null) {
                if (messages && go.activeInHierarchy) Deactivate(go);
                MarkDestroyed(go);
                Transform p = go.transform.parentT;
                if (p != null) p.children.Remove(go.transform);
                else roots.Remove(go);
            } else if (c != null) {
                if (c is Transform) return; // Unity refuses too
                Behaviour b = c as Behaviour;
                if (b != null && messages) {
                    if (b.live) { b.live = false; Send(b, Messages.Of(b).OnDisable); }
                }
                foreach (Coroutine co in coroutines) if (co.owner == c) co.done = true;
                c.go.components.Remove(c);
                c.destroyed = true;
            } else {
                o.destroyed = true;
            }
        }

        static void MarkDestroyed(GameObject go) {
            foreach (Component c in go.components) {
                foreach (Coroutine co in coroutines) if (co.owner == c) co.done = true;
                c.destroyed = true;
            }
            go.destroyed = true;
            foreach (Transform t in go.transform.children) MarkDestroyed(t.go);
        }

        // ---- finding ----

        static void Walk(GameObject go, bool includeInactive, List<GameObject> into) {
            if (!includeInactive && !go.activeInHierarchy) return;
            into.Add(go);
            foreach (Transform t in go.transform.children) Walk(t.go, includeInactive, into);
        }

        internal static List<GameObject> AllObjects(bool includeInactive) {
            var list = new List<GameObject>();
            foreach (GameObject r in roots) Walk(r, includeInactive, list);
            return list;
        }

        // Objects of a type among the scene's objects (and their components).
        internal static List<Object> FindAll(Type type, bool includeInactive, IEnumerable<GameObject> extraRoots = null) {
            var found = new List<Object>();
            List<GameObject> all = AllObjects(includeInactive);
            if (extraRoots != null) foreach (GameObject r in extraRoots) Walk(r, true, all);
            foreach (GameObject go in all) {
                if (type.IsInstanceOfType(go)) found.Add(go);
                foreach (Component c in go.components) if (type.IsInstanceOfType(c)) found.Add(c);
            }
            return found;
        }

        // An array whose runtime type is type[], so `as Texture[]` works as in Unity.
        internal static Object[] ToArray(List<Object> list, Type type) {
            if (!typeof(Object).IsAssignableFrom(type)) type = typeof(Object);
            Array a = Array.CreateInstance(type, list.Count);
            for (int i = 0; i < list.Count; i++) a.SetValue(list[i], i);
            return (Object[])a;
        }

        // ---- the host's driver API ----

        public static IEnumerable<GameObject> Roots { get { return roots.ToArray(); } }

        // "A/b/c": A is a scene root, else the first object anywhere of that name (breadth-first); each
        // later name a child, else a descendant (breadth-first). "x" also matches "x(Clone)"; active
        // objects win. Null when nothing matches.
        public static GameObject Find(string path) {
            string[] names = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (names.Length == 0) return null;
            GameObject go = Pick(new List<GameObject>(roots), names[0]);
            for (int i = 1; i < names.Length && go != null; i++) go = Pick(Children(go), names[i]);
            return go;
        }

        // Among the objects, else their descendants; an active match before an inactive one.
        static GameObject Pick(List<GameObject> objects, string name) {
            return Match(objects, name, false, true) ?? Match(objects, name, true, true) ?? Match(objects, name, false, false) ?? Match(objects, name, true, false);
        }

        // The first object named so (deep: breadth-first through the descendants too).
        static GameObject Match(List<GameObject> objects, string name, bool deep, bool activeOnly) {
            Queue<GameObject> queue = new Queue<GameObject>(objects);
            while (queue.Count > 0) {
                GameObject go = queue.Dequeue();
                if ((go.name == name || go.name == name + "(Clone)") && (go.activeInHierarchy || !activeOnly)) return go;
                if (deep) foreach (GameObject child in Children(go)) queue.Enqueue(child);
            }
            return null;
        }

        static List<GameObject> Children(GameObject go) {
            List<GameObject> list = new List<GameObject>();
            foreach (Transform t in go.transform.children) list.Add(t.go);
            return list;
        }

        // Pointer down, up and click, each to the nearest object (go or a parent) with an enabled handler.
        public static void Click(GameObject go) {
            if (go == null || !go.activeInHierarchy) return;
            RunStarts();
            var data = new PointerEventData { position = new Vector2(go.transform.position.x, go.transform.position.y) };
            Dispatch<IPointerDownHandler>(go, h => h.OnPointerDown(data));
            Dispatch<IPointerUpHandler>(go, h => h.OnPointerUp(data));
            Dispatch<IPointerClickHandler>(go, h => h.OnPointerClick(data));
        }

        public static void Drag(GameObject go, float dx, float dy) {
            if (go == null || !go.activeInHierarchy) return;
            RunStarts();
            var data = new PointerEventData { position = new Vector2(go.transform.position.x, go.transform.position.y), delta = new Vector2(dx, dy) };
            Dispatch<IBeginDragHandler>(go, h => h.OnBeginDrag(data));
            Dispatch<IDragHandler>(go, h => h.OnDrag(data));
            data.position = data.position + data.delta;
            Dispatch<IEndDragHandler>(go, h => h.OnEndDrag(data));
        }

        static void Dispatch<T>(GameObject go, Action<T> call) where T : class {
            for (Transform t = go.transform; t != null; t = t.parentT) {
                bool handled = false;
                foreach (Component c in t.go.components.ToArray()) {
                    T h = c as T;
                    if (h == null || c.destroyed || (c is Behaviour && !((Behaviour)c).enabled)) continue;
                    handled = true;
                    try { call(h); } catch (Exception e) { Report(e); }
                }
                if (handled) return;
            }
        }

        public static void Key(KeyCode key) { Input.keys.Add(key); }

        public static void Tap(float x, float y) {
            Input.keys.Add(KeyCode.Mouse0);
            Input.touchCount = 1;
            Input.touch = new Touch { position = new Vector2(x, y) };
            Input.mousePosition = new Vector3(x, y, 0);
        }

        public static void RegisterScene(string name, Action build) {
            if (!sceneOrder.Contains(name)) sceneOrder.Add(name);
            scenes[name] = build;
        }

        // Destroys the roots not kept by DontDestroyOnLoad, builds the scene (all Awakes once it is
        // complete, as Unity's scene load), then sends OnLevelWasLoaded.
        public static void LoadScene(string name) {
            Action build;
            if (!scenes.TryGetValue(name, out build)) {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            foreach (GameObject r in roots.ToArray()) if (!r.keep) DestroyNow(r, true);
            loading++;
            try { build(); } catch (Exception e) { Report(e); } finally { loading--; }
            foreach (GameObject r in roots.ToArray()) Activate(r);
            int level = sceneOrder.IndexOf(name);
            foreach (Behaviour b in behaviours.ToArray()) if (!b.destroyed && b.go.activeInHierarchy) Send(b, Messages.Of(b).OnLevelWasLoaded, level);
        }

        public static void Reset() {
            foreach (GameObject r in roots.ToArray()) DestroyNow(r, false);
            Prefabs.Clear();
            roots.Clear(); behaviours.Clear(); coroutines.Clear(); invokes.Clear(); destroys.Clear(); loads.Clear(); pendingStarts.Clear();
            loading = 0;
            gameTime = 0; realTime = 0; frameCount = 0;
            Time.timeScale = 1f;
            Time.deltaTime = FrameTime;
            Input.keys.Clear();
            Input.EndFrame();
            Input.mousePosition = Vector3.zero;
            PlayerPrefs.Forget();
            if (Resetting != null) Resetting();
        }
    }

    public static class Time
    {
        static float _timeScale = 1f;
        public static float time { get { return (float)Engine.gameTime; } }
        public static float deltaTime { get; internal set; } = Engine.FrameTime;
        public static float realtimeSinceStartup { get { return (float)Engine.realTime; } }
        public static float timeScale { get { return _timeScale; } set { _timeScale = Math.Max(0f, value); } }
    }

    // Set by the host (Engine.Key, Engine.Tap) for one frame.
    public static class Input
    {
        internal static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        internal static Touch touch;

        public static int touchCount { get; internal set; }
        public static Vector3 mousePosition { get; internal set; }
        public static bool GetKeyDown(KeyCode key) { return keys.Contains(key); }
        /// <summary>
        /// This is the same test as GetKeyDown, so a key counts only during the one frame after
        /// Engine.Key and a held key is never seen, while Unity keeps GetKey true for as long as
        /// the key is held.
        /// </summary>
        public static bool GetKey(KeyCode key) { return keys.Contains(key); }
        public static Touch GetTouch(int index) {
            if (index >= touchCount) throw new ArgumentException("Index out of bounds.");
            return touch;
        }

        internal static void EndFrame() {
            keys.Clear();
            touchCount = 0;
        }
    }

    public class YieldInstruction
    {
        internal virtual bool KeepWaiting { get { return false; } }
    }

    // Game time: it stalls while Time.timeScale is 0.
    public sealed class WaitForSeconds : YieldInstruction
    {
        readonly double _end;

        public WaitForSeconds(float seconds) { _end = Engine.gameTime + seconds; }

        internal override bool KeepWaiting { get { return Engine.gameTime + 1e-6 < _end; } }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        readonly IEnumerator _routine;
        internal object current;
        internal bool done;
        internal int stepped = -1; // the frame of its last step

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; _routine = routine; }

        internal override bool KeepWaiting { get { return !done; } }

        internal void Advance() {
            stepped = Engine.frameCount;
            try {
                if (_routine.MoveNext()) current = _routine.Current;
                else done = true;
            } catch (Exception e) {
                done = true;
                Engine.Report(e);
            }
            // As Unity, a coroutine waiting on this one goes on in the same frame.
            if (done) foreach (Coroutine co in Engine.coroutines.ToArray()) if (co.current == this && !co.done) co.Advance();
        }
    }
}
