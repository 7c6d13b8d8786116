// Stand-in for UnityEngine.Events (Unity engine, not available here): UnityEvent with runtime and persistent listeners, and the editor's UnityEventTools recording calls.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    public enum PersistentListenerMode { EventDefined, Void, Object, Int, Float, String, Bool }

    /// <summary>
    /// Unity stores a call state on each persistent call and skips calls whose state is off. This
    /// stub has no call state, so each recorded call runs on every Invoke.
    /// </summary>
    [Serializable]
    internal class PersistentCall
    {
        [SerializeField] internal Object target;
        [SerializeField] internal string methodName;
        [SerializeField] internal PersistentListenerMode mode;
        [SerializeField] internal Object objectArgument;
        [SerializeField] internal string objectArgumentType;
        [SerializeField] internal int intArgument;
        [SerializeField] internal string stringArgument;
        [SerializeField] internal bool boolArgument;

        internal void Invoke(Type[] eventTypes, object[] eventArgs)
        {
            if (target == null) return;
            Type[] types = eventTypes;
            object[] args = eventArgs;
            switch (mode)
            {
                case PersistentListenerMode.Void: types = Type.EmptyTypes; args = new object[0]; break;
                case PersistentListenerMode.Int: types = new[] { typeof(int) }; args = new object[] { intArgument }; break;
                case PersistentListenerMode.String: types = new[] { typeof(string) }; args = new object[] { stringArgument }; break;
                case PersistentListenerMode.Bool: types = new[] { typeof(bool) }; args = new object[] { boolArgument }; break;
                case PersistentListenerMode.Object: types = new[] { Type.GetType(objectArgumentType) }; args = new object[] { objectArgument }; break;
            }
            MethodInfo method = null;
            for (var t = target.GetType(); t != null && method == null; t = t.BaseType)
                method = t.GetMethod(methodName, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, types, null);
            if (method == null)
            {
                Debug.LogError("Missing method " + target.GetType().Name + "." + methodName + " for a persistent listener");
                return;
            }
            try { method.Invoke(target, args); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        List<Delegate> calls = new List<Delegate>();

        protected void AddCall(Delegate call)
        {
            if (call != null) calls.Add(call);
        }

        protected void RemoveCall(Delegate call) => calls.RemoveAll(d => d.Equals(call));

        internal void AddPersistent(Delegate call, PersistentListenerMode mode, PersistentCall c)
        {
            c.target = call.Target as Object;
            if ((object)c.target == null)
                throw new ArgumentException("Could not register callback " + call.Method.Name + ": only methods of a UnityEngine.Object can be persistent listeners");
            c.methodName = call.Method.Name;
            c.mode = mode;
            m_PersistentCalls.Add(c);
        }

        protected Delegate[] InvokePersistent(Type[] types, object[] args)
        {
            var runtime = calls.ToArray();
            foreach (var p in m_PersistentCalls.ToArray()) p.Invoke(types, args);
            return runtime;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddCall(call);
        public void RemoveListener(UnityAction call) => RemoveCall(call);

        public void Invoke()
        {
            foreach (UnityAction a in InvokePersistent(Type.EmptyTypes, new object[0])) a();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0> call) => RemoveCall(call);

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> a in InvokePersistent(new[] { typeof(T0) }, new object[] { arg0 })) a(arg0);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0, T1> call) => RemoveCall(call);

        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (UnityAction<T0, T1> a in InvokePersistent(new[] { typeof(T0), typeof(T1) }, new object[] { arg0, arg1 })) a(arg0, arg1);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0, T1, T2> call) => RemoveCall(call);

        public void Invoke(T0 arg0, T1 arg1, T2 arg2)
        {
            foreach (UnityAction<T0, T1, T2> a in InvokePersistent(new[] { typeof(T0), typeof(T1), typeof(T2) }, new object[] { arg0, arg1, arg2 })) a(arg0, arg1, arg2);
        }
    }

    /// <summary>
    /// Unity places this class in UnityEditor.Events, for editor code only. Here it sits beside
    /// UnityEvent and works at run time.
    /// </summary>
    public static class UnityEventTools
    {
        public static void AddPersistentListener(UnityEventBase unityEvent, UnityAction call) =>
            unityEvent.AddPersistent(call, PersistentListenerMode.Void, new PersistentCall());

        public static void AddPersistentListener<T0>(UnityEvent<T0> unityEvent, UnityAction<T0> call) =>
            unityEvent.AddPersistent(call, PersistentListenerMode.EventDefined, new PersistentCall());

        public static void AddIntPersistentListener(UnityEventBase unityEvent, UnityAction<int> call, int argument) =>
            unityEvent.AddPersistent(call, PersistentListenerMode.Int, new PersistentCall { intArgument = argument });

        public static void AddStringPersistentListener(UnityEventBase unityEvent, UnityAction<string> call, string argument) =>
            unityEvent.AddPersistent(call, PersistentListenerMode.String, new PersistentCall { stringArgument = argument });

        public static void AddBoolPersistentListener(UnityEventBase unityEvent, UnityAction<bool> call, bool argument) =>
            unityEvent.AddPersistent(call, PersistentListenerMode.Bool, new PersistentCall { boolArgument = argument });

        public static void AddObjectPersistentListener<T>(UnityEventBase unityEvent, UnityAction<T> call, T argument) where T : Object =>
            unityEvent.AddPersistent(call, PersistentListenerMode.Object, new PersistentCall { objectArgument = argument, objectArgumentType = typeof(T).AssemblyQualifiedName });
    }
}
