// Stand-in for UnityEngine.GameObject (Unity engine, not available here).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool selfActive = true;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, true) { }

        internal GameObject(string name, bool asRoot)
        {
            this.name = name;
            transform = new RectTransform { go = this };
            components.Add(transform);
            if (asRoot) EngineHost.roots.Add(this);
        }

        public Transform transform { get; }

        public GameObject gameObject => this;

        public bool activeSelf => selfActive;

        /// <summary>
        /// A destroyed object reads as inactive here, while Unity throws MissingReferenceException
        /// when code reads a property of a destroyed GameObject.
        /// </summary>
        public bool activeInHierarchy => selfActive && !destroyed && (transform.parentTransform is null || transform.parentTransform.go.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (selfActive == value) return;
            bool was = activeInHierarchy;
            selfActive = value;
            EngineHost.ActiveChanged(this, was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType)) return transform;
            var c = (Component)Serialization.Create(componentType);
            Serialization.ApplyDefaults(c, 0);
            c.go = this;
            components.Add(c);
            if (c is MonoBehaviour b)
            {
                EngineHost.behaviours.Add(b);
                if (EngineHost.loaded && activeInHierarchy) EngineHost.Wake(b);
            }
            return c;
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in components)
                if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var c in components)
                if (c is T t) list.Add(t);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            if (includeInactive || activeInHierarchy) Collect(this, list, includeInactive, true);
            return list.Count > 0 ? list[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            if (includeInactive || activeInHierarchy) Collect(this, list, includeInactive, false);
            return list.ToArray();
        }

        static void Collect<T>(GameObject g, List<T> list, bool includeInactive, bool first)
        {
            foreach (var c in g.components)
                if (c is T t) { list.Add(t); if (first) return; }
            foreach (var child in g.transform.children)
            {
                if (includeInactive || child.go.selfActive) Collect(child.go, list, includeInactive, first);
                if (first && list.Count > 0) return;
            }
        }
    }
}
