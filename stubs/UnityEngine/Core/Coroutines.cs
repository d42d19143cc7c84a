// Stand-in for UnityEngine (core module): coroutines and the yield instructions they wait on; Invoke timers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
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

    public class AsyncOperation : YieldInstruction
    {
        internal float progressValue;
        internal bool done;
        public bool isDone => done;
        public float progress => progressValue;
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
            var co = new Coroutine { owner = mb };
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
                if (y is IEnumerator ie) { co.stack.Push(ie); continue; }
                co.wait = y;
                if (y is WaitForSeconds ws) co.resumeAt = Engine.time + ws.seconds;
                return;
            }
        }

        static bool Ready(Coroutine co)
        {
            switch (co.wait)
            {
                case WaitForSeconds _: return Engine.time + 1e-5 >= co.resumeAt;
                case Coroutine c: return c.done;
                case AsyncOperation a: return a.isDone;
                // Any other yielded value, null included, resumes on the next tick, whereas Unity
                // times some instructions, such as WaitForEndOfFrame, to a later point in the
                // frame.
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

        internal static void StopAll(MonoBehaviour mb)
        {
            foreach (var c in running) if (c.owner == (object)mb) c.done = true;
        }

        internal static void Clear() { foreach (var c in running) c.done = true; running.Clear(); }
    }

    internal static class Invokes
    {
        sealed class Entry { public MonoBehaviour mb; public MethodInfo method; public double due; }
        static readonly List<Entry> pending = new List<Entry>();

        internal static void Add(MonoBehaviour mb, string name, float delay)
        {
            var m = Messages.Find(mb.GetType(), name, 0);
            if (m == null) { Debug.LogError($"Trying to Invoke method: {mb.GetType().Name}.{name} couldn't be called."); return; }
            pending.Add(new Entry { mb = mb, method = m, due = Engine.time + delay });
        }

        internal static void Cancel(MonoBehaviour mb) => pending.RemoveAll(e => e.mb == (object)mb);

        internal static void Tick()
        {
            var due = pending.FindAll(e => Engine.time + 1e-5 >= e.due);
            pending.RemoveAll(e => due.Contains(e));
            foreach (var e in due) if (e.mb) Messages.Call(e.mb, e.method);
        }

        internal static void Clear() => pending.Clear();
    }
}
