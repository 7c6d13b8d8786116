// Stand-in for UnityEngine.Object (Unity engine, not available here): fake null, Instantiate, Destroy.
using System;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        string objectName = "";
        internal bool destroyed;

        public string name
        {
            get => this is Component c && c.go != null ? c.go.name : objectName;
            set { if (this is Component c && c.go != null) c.go.name = value; else objectName = value; }
        }

        static bool IsNull(Object o) => (object)o == null || o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsNull(o);

        public override bool Equals(object other) => other == null ? destroyed : ReferenceEquals(this, other);

        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);

        public static Object Instantiate(Object original) => Serialization.Instantiate(original, null);

        public static Object Instantiate(Object original, Transform parent) => Serialization.Instantiate(original, parent);

        public static T Instantiate<T>(T original) where T : Object => (T)Serialization.Instantiate(original, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Serialization.Instantiate(original, parent);

        public static void Destroy(Object obj, float t = 0f) => EngineHost.QueueDestroy(obj, t);

        /// <summary>
        /// The body is empty here, while Unity moves the object into a scene that survives scene
        /// loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (var root in EngineHost.Roots)
            {
                if (!root.activeSelf) continue;
                var found = root.GetComponentInChildren<T>();
                if (found != null) return found;
            }
            return null;
        }
    }
}
