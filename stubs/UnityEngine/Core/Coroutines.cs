// Stand-in for UnityEngine (core module): coroutines and the yield instructions they wait on; Invoke timers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Stubs;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal double resumeAt;
        internal bool done;
        internal int lastFrame;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        public float waitTime { get; set; }
        internal double until = -1;
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get { if (until < 0) until = Engine.unscaledTime + waitTime; if (Engine.unscaledTime + 1e-5 >= until) { until = -1; return false; } return true; }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        internal float progressValue;
        internal bool done;
        public bool isDone => done;
        public float progress => progressValue;
        public bool allowSceneActivation { get; set; } = true;
        internal void Finish() { progressValue = 1f; done = true; }
    }
}

namespace Stubs
{
    using UnityEngine;

    internal static class Coroutines
    {
        static readonly List<Coroutine> running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour mb, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!mb || !mb.go.InScene || !mb.go.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{mb?.name}' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = mb, routine = routine };
            co.stack.Push(routine);
            running.Add(co);
            Advance(co);
            return co;
        }

        static void Advance(Coroutine co)
        {
            co.lastFrame = Engine.frameCount;
            while (!co.done)
            {
                if (co.stack.Count == 0)
                {
                    co.done = true;
                    foreach (var w in running.ToArray()) if (w.wait == co && !w.done && w.owner && w.owner.go.activeInHierarchy) Advance(w);
                    return;
                }
                var top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); co.done = true; return; }
                if (co.done) return;
                if (!moved) { co.stack.Pop(); continue; }
                var y = top.Current;
                if (y is IEnumerator ie && !(y is CustomYieldInstruction)) { co.stack.Push(ie); continue; }
                co.wait = y;
                if (y is WaitForSeconds ws) co.resumeAt = Engine.time + ws.seconds;
                if (y is WaitForSecondsRealtime r) r.until = Engine.unscaledTime + r.waitTime;
                return;
            }
        }

        static bool Ready(Coroutine co)
        {
            switch (co.wait)
            {
                case WaitForSeconds _: return Engine.time + 1e-5 >= co.resumeAt;
                case CustomYieldInstruction c:
                    try { return !c.keepWaiting; } catch (Exception e) { Debug.LogException(e); co.done = true; return false; }
                case Coroutine c: return c.done;
                case AsyncOperation a: return a.isDone;
                default: return true;
            }
        }

        internal static void Tick()
        {
            int n = running.Count;
            for (int i = 0; i < n; i++)
            {
                var co = running[i];
                if (co.done || co.lastFrame == Engine.frameCount) continue;
                if (!co.owner || !co.owner.go.activeInHierarchy) { co.done = true; continue; }
                if (Ready(co)) Advance(co);
            }
            running.RemoveAll(c => c.done);
        }

        internal static void Stop(MonoBehaviour mb, Coroutine co, IEnumerator routine)
        {
            if (co != null) { co.done = true; return; }
            foreach (var c in running) if (c.owner == (object)mb && c.routine == routine) c.done = true;
        }

        internal static void StopAll(MonoBehaviour mb)
        {
            foreach (var c in running) if (c.owner == (object)mb) c.done = true;
        }

        internal static void Clear() { foreach (var c in running) c.done = true; running.Clear(); }
    }

    internal static class Invokes
    {
        sealed class Entry { public MonoBehaviour mb; public string name; public MethodInfo method; public double due; }
        static readonly List<Entry> pending = new List<Entry>();

        internal static void Add(MonoBehaviour mb, string name, float delay)
        {
            var m = Messages.Find(mb.GetType(), name, 0);
            if (m == null) { Debug.LogError($"Trying to Invoke method: {mb.GetType().Name}.{name} couldn't be called."); return; }
            pending.Add(new Entry { mb = mb, name = name, method = m, due = Engine.time + delay });
        }

        internal static void Cancel(MonoBehaviour mb, string name) =>
            pending.RemoveAll(e => e.mb == (object)mb && (name == null || e.name == name));

        internal static void Tick()
        {
            var due = pending.FindAll(e => Engine.time + 1e-5 >= e.due);
            pending.RemoveAll(e => due.Contains(e));
            foreach (var e in due) if (e.mb) Messages.Call(e.mb, e.method);
        }

        internal static void Clear() => pending.Clear();
    }
}
