// Stand-in for the Unity player loop (Unity engine, not available here): scene waking, frames, lifecycle calls, end-of-frame destroys.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineHost
    {
        public static Action<string> Output = Console.WriteLine;
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static bool loaded;
        static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
        static readonly List<(Object obj, float due)> doomed = new List<(Object, float)>();

        const int Awake = 0, OnEnable = 1, Start = 2, Update = 3, LateUpdate = 4, OnDisable = 5, OnDestroy = 6;
        /// <summary>
        /// Only these seven messages are sent; Unity's loop also sends others, such as FixedUpdate
        /// and OnApplicationQuit.
        /// </summary>
        static readonly string[] hookNames = { "Awake", "OnEnable", "Start", "Update", "LateUpdate", "OnDisable", "OnDestroy" };
        static readonly Dictionary<Type, MethodInfo[]> hooks = new Dictionary<Type, MethodInfo[]>();

        public static IReadOnlyList<GameObject> Roots => roots;

        public static void LoadScene()
        {
            if (loaded) return;
            loaded = true;
            Time.Restart(false);
            foreach (var r in roots.ToArray())
                if (r.activeInHierarchy) Activate(r);
        }

        public static void Post(Action a) => posted.Enqueue(a);

        public static void Frame()
        {
            Time.BeginFrame();
            for (int n = posted.Count; n > 0 && posted.TryDequeue(out var a); n--)
            {
                try { a(); }
                catch (Exception e) { Debug.LogException(e); }
            }
            foreach (var b in behaviours.ToArray())
            {
                if (!b.live || b.started) continue;
                b.started = true;
                if (Call(b, Start) is IEnumerator routine) b.StartCoroutine(routine);
            }
            foreach (var b in behaviours.ToArray())
                if (b.live && b.started) Call(b, Update);
            Coroutines.Run(false);
            foreach (var b in behaviours.ToArray())
                if (b.live && b.started) Call(b, LateUpdate);
            Coroutines.Run(true);
            for (int i = 0; i < doomed.Count; i++)
            {
                if (doomed[i].due > Time.time) continue;
                var o = doomed[i].obj;
                doomed.RemoveAt(i--);
                DestroyNow(o);
            }
            Input.EndFrame();
        }

        public static void Reset()
        {
            foreach (var r in roots.ToArray()) DestroyNow(r);
            roots.Clear();
            behaviours.Clear();
            doomed.Clear();
            while (posted.TryDequeue(out _)) { }
            Coroutines.Clear();
            Input.EndFrame();
            Time.Restart(true);
            loaded = false;
            Cursor.visible = true;
            Screen.fullScreen = false;
            GUIUtility.systemCopyBuffer = "";
            PlayerPrefs.Unload();
        }

        static object Call(MonoBehaviour b, int hook)
        {
            var type = b.GetType();
            if (!hooks.TryGetValue(type, out var methods))
            {
                methods = new MethodInfo[hookNames.Length];
                for (int i = 0; i < methods.Length; i++)
                    for (var t = type; t != typeof(MonoBehaviour) && methods[i] == null; t = t.BaseType)
                        methods[i] = t.GetMethod(hookNames[i], BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                hooks[type] = methods;
            }
            if (methods[hook] == null) return null;
            try { return methods[hook].Invoke(b, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
        }

        internal static void ActiveChanged(GameObject g, bool was)
        {
            if (!loaded || g.destroyed) return;
            bool now = g.activeInHierarchy;
            if (now && !was) Activate(g);
            else if (was && !now) Deactivate(g);
        }

        internal static void Activate(GameObject g)
        {
            foreach (var c in g.components.ToArray())
            {
                if (!g.activeInHierarchy) return;
                if (c is MonoBehaviour b && b.go == g) Wake(b);
            }
            foreach (var child in g.transform.children.ToArray())
                if (child.go.selfActive && child.parentTransform == g.transform && g.activeInHierarchy) Activate(child.go);
        }

        internal static void Wake(MonoBehaviour b)
        {
            if (!b.awoken)
            {
                b.awoken = true;
                Call(b, Awake);
            }
            if (!b.live && b.enabled && !b.destroyed && b.go.activeInHierarchy)
            {
                b.live = true;
                Call(b, OnEnable);
            }
        }

        static void Deactivate(GameObject g)
        {
            foreach (var c in g.components.ToArray())
            {
                if (c is not MonoBehaviour b) continue;
                Coroutines.StopAll(b, null);
                if (!b.live) continue;
                b.live = false;
                Call(b, OnDisable);
            }
            foreach (var child in g.transform.children.ToArray())
                if (child.go.selfActive) Deactivate(child.go);
        }

        internal static void EnabledChanged(MonoBehaviour b)
        {
            if (!loaded || b.go == null || !b.awoken || b.destroyed || !b.go.activeInHierarchy) return;
            if (b.enabled && !b.live)
            {
                b.live = true;
                Call(b, OnEnable);
            }
            else if (!b.enabled && b.live)
            {
                b.live = false;
                Call(b, OnDisable);
            }
        }

        internal static void QueueDestroy(Object obj, float t)
        {
            if (obj != null) doomed.Add((obj, t > 0 ? Time.time + t : float.NegativeInfinity));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            switch (obj)
            {
                case GameObject g: DestroyGameObject(g); break;
                case Transform t: Debug.LogError("Can't destroy Transform component of '" + t.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead."); break;
                case Component c: DestroyComponent(c); break;
                default: obj.destroyed = true; break;
            }
        }

        static void DestroyGameObject(GameObject g)
        {
            if (loaded && g.activeInHierarchy) Deactivate(g);
            var all = new List<GameObject>();
            Gather(g, all);
            foreach (var x in all)
                foreach (var c in x.components.ToArray())
                {
                    if (c is not MonoBehaviour b) continue;
                    Coroutines.StopAll(b, null);
                    if (b.awoken) Call(b, OnDestroy);
                }
            var tr = g.transform;
            if (tr.parentTransform is not null) tr.parentTransform.children.Remove(tr);
            else roots.Remove(g);
            tr.parentTransform = null;
            foreach (var x in all)
            {
                x.destroyed = true;
                foreach (var c in x.components)
                {
                    c.destroyed = true;
                    if (c is MonoBehaviour b)
                    {
                        b.live = false;
                        behaviours.Remove(b);
                    }
                }
            }
        }

        static void Gather(GameObject g, List<GameObject> all)
        {
            all.Add(g);
            foreach (var child in g.transform.children) Gather(child.go, all);
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour b)
            {
                Coroutines.StopAll(b, null);
                if (b.live)
                {
                    b.live = false;
                    Call(b, OnDisable);
                }
                if (b.awoken) Call(b, OnDestroy);
                behaviours.Remove(b);
            }
            c.go?.components.Remove(c);
            c.destroyed = true;
        }
    }
}
