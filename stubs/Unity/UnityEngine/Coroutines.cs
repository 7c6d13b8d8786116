// Stand-in for Unity's coroutines and yield instructions (Unity engine, not available here).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal readonly List<Coroutine> waiters = new List<Coroutine>();
        internal object wait;
        internal int waitFrame;
        internal float waitUntil;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
            stack.Push(routine);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext() => keepWaiting;

        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float until;

        public WaitForSecondsRealtime(float time) => until = Time.unscaledTime + time;

        public override bool keepWaiting => Time.unscaledTime < until;
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate) => this.predicate = predicate;

        public override bool keepWaiting => !predicate();
    }

    /// <summary>
    /// There is no completed event here, unlike Unity's AsyncOperation, so completion can only be
    /// polled or yielded on.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        volatile bool done;
        volatile float progressValue;

        public virtual bool isDone => done;

        public virtual float progress => done ? 1f : progressValue;

        protected internal void SetProgress(float value) => progressValue = value;

        protected internal void SetDone() => done = true;
    }

    internal static class Coroutines
    {
        static readonly List<Coroutine> running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine(owner, routine);
            running.Add(c);
            Step(c);
            return c;
        }

        static void Step(Coroutine c)
        {
            while (!c.done)
            {
                var top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(c, false);
                    return;
                }
                if (c.done) return;
                if (!more)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) { Finish(c, true); return; }
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested) { c.stack.Push(nested); continue; }
                if (y is Coroutine inner)
                {
                    if (inner.done) continue;
                    inner.waiters.Add(c);
                }
                c.wait = y;
                c.waitFrame = Time.frameCount;
                if (y is WaitForSeconds w) c.waitUntil = Time.time + w.seconds;
                return;
            }
        }

        static bool Ready(Coroutine c, bool endOfFrame)
        {
            if (endOfFrame) return c.wait is WaitForEndOfFrame;
            if (Time.frameCount <= c.waitFrame) return false;
            switch (c.wait)
            {
                case Coroutine inner: return inner.done;
                case WaitForEndOfFrame _: return false;
                case WaitForSeconds _: return Time.time >= c.waitUntil;
                case AsyncOperation op: return op.isDone;
                default: return true;
            }
        }

        internal static void Run(bool endOfFrame)
        {
            foreach (var c in running.ToArray())
            {
                if (c.done) continue;
                if (c.owner.destroyed || c.owner.go == null || !c.owner.go.activeInHierarchy) Finish(c, false);
                else if (Ready(c, endOfFrame))
                {
                    c.wait = null;
                    Step(c);
                }
            }
            running.RemoveAll(c => c.done);
        }

        static void Finish(Coroutine c, bool resumeWaiters)
        {
            c.done = true;
            c.stack.Clear();
            foreach (var w in c.waiters.ToArray())
            {
                if (w.done || w.wait != c) continue;
                w.wait = null;
                w.waitFrame = -1;
                if (resumeWaiters && !w.owner.destroyed && w.owner.go != null && w.owner.go.activeInHierarchy) Step(w);
            }
            c.waiters.Clear();
        }

        internal static void Stop(Coroutine c)
        {
            if (!c.done) Finish(c, false);
        }

        internal static void StopAll(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var c in running.ToArray())
                if (!c.done && ReferenceEquals(c.owner, owner) && (routine == null || c.routine == routine)) Finish(c, false);
        }

        internal static void Clear() => running.Clear();
    }
}
