// Stand-in for UnityEngine's GameObject (Unity engine, absent here).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;
        internal bool template; // root of a prefab template: never active, not in the scene
        internal bool keep;     // DontDestroyOnLoad
        string _name;
        Transform _transform;

        public GameObject(string name) : this(name, null, false) { }

        // A new object under parent (local values zero), or a scene root, or a template root.
        internal GameObject(string name, Transform parent, bool template) {
            _name = name;
            this.template = template;
            // Every object, even a plain new GameObject, gets a RectTransform here, while Unity
            // gives a plain new GameObject a Transform.
            _transform = (Transform)Attach(typeof(RectTransform));
            if (parent != null) {
                _transform.parentT = parent;
                parent.children.Add(_transform);
            } else if (!template) {
                Engine.roots.Add(this);
            }
        }

        public override string name { get { return _name; } set { _name = value; } }
        public Transform transform { get { return _transform; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return active; } }

        public bool activeInHierarchy {
            get {
                if (!active || destroyed) return false;
                Transform p = _transform.parentT;
                return p == null ? !template : p.go.activeInHierarchy;
            }
        }

        public void SetActive(bool value) {
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value;
            Engine.ActiveChanged(this, was);
        }

        public T GetComponent<T>() {
            foreach (Component c in components) if (c is T && !c.destroyed) return (T)(object)c;
            return default(T);
        }

        public Component GetComponent(Type type) {
            foreach (Component c in components) if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            return null;
        }

        // By class name, as Unity's GetComponent(string).
        public Component GetComponent(string type) {
            foreach (Component c in components) if ((c.GetType().Name == type || c.GetType().FullName == type) && !c.destroyed) return c;
            return null;
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive) {
            var list = new List<T>();
            Collect(this, includeInactive, list);
            return list.ToArray();
        }

        static void Collect<T>(GameObject go, bool includeInactive, List<T> list) {
            if (!includeInactive && !go.activeInHierarchy) return;
            foreach (Component c in go.components) if (c is T) list.Add((T)(object)c);
            foreach (Transform child in go._transform.children) Collect(child.go, includeInactive, list);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        // Honours [RequireComponent]; on an active object Awake and OnEnable run at once, Start waits for the next frame.
        public Component AddComponent(Type type) {
            if (typeof(Transform).IsAssignableFrom(type)) return _transform;
            foreach (object a in type.GetCustomAttributes(true)) {
                if (a.GetType().Name != "RequireComponent") continue;
                foreach (var f in a.GetType().GetFields()) {
                    Type req = f.GetValue(a) as Type;
                    if (req != null && GetComponent(req) == null) AddComponent(req);
                }
            }
            Component c = Attach(type);
            if (c is Behaviour && activeInHierarchy) Engine.Wake((Behaviour)c);
            return c;
        }

        // Creates and attaches without any message.
        internal Component Attach(Type type) {
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            components.Add(c);
            if (c is Behaviour) Engine.behaviours.Add((Behaviour)c);
            return c;
        }
    }
}
