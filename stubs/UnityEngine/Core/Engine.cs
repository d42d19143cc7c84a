// Stand-in for UnityEngine (core module): the engine's loop: object registry, lifecycle messages, deferred Destroy, Find, scenes.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace Stubs
{
    internal sealed class SceneData
    {
        internal string name;
        internal static SceneData Active = new SceneData { name = "" }, Loading;
        internal static readonly SceneData DontDestroy = new SceneData { name = "DontDestroyOnLoad" };
        internal static SceneData ForNewObjects => Loading ?? Active;
    }

    internal static class Messages
    {
        internal sealed class Set { internal MethodInfo Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy; }
        static readonly Dictionary<Type, Set> sets = new Dictionary<Type, Set>();
        static readonly Dictionary<(Type, string, int), MethodInfo> found = new Dictionary<(Type, string, int), MethodInfo>();
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static Set Of(Type t)
        {
            if (sets.TryGetValue(t, out var s)) return s;
            s = new Set
            {
                Awake = Find(t, "Awake", 0), OnEnable = Find(t, "OnEnable", 0), Start = Find(t, "Start", 0),
                FixedUpdate = Find(t, "FixedUpdate", 0), Update = Find(t, "Update", 0), LateUpdate = Find(t, "LateUpdate", 0),
                OnDisable = Find(t, "OnDisable", 0), OnDestroy = Find(t, "OnDestroy", 0),
            };
            sets[t] = s;
            return s;
        }

        internal static MethodInfo Find(Type t, string name, int args)
        {
            if (found.TryGetValue((t, name, args), out var m)) return m;
            for (var k = t; k != null && k != typeof(MonoBehaviour) && k != typeof(ScriptableObject); k = k.BaseType)
            {
                foreach (var mi in k.GetMethods(Flags))
                    if (mi.Name == name && mi.GetParameters().Length == args && !mi.IsGenericMethodDefinition) { m = mi; break; }
                if (m != null) break;
            }
            return found[(t, name, args)] = m;
        }

        internal static object Call(object target, MethodInfo m, object arg = null, bool withArg = false)
        {
            if (m == null) return null;
            try { return m.Invoke(target, withArg ? new[] { arg } : null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
            return null;
        }

        internal static void Send(MonoBehaviour mb, string name, object value)
        {
            var t = mb.GetType();
            var m1 = Find(t, name, 1);
            if (m1 != null && (value == null ? !m1.GetParameters()[0].ParameterType.IsValueType : m1.GetParameters()[0].ParameterType.IsInstanceOfType(value)))
            { Call(mb, m1, value, true); return; }
            Call(mb, Find(t, name, 0));
        }
    }

    internal static class Engine
    {
        internal static double time, fixedTime, fixedAccumulator;
        internal static float deltaTime, unscaledDeltaTime;
        internal static int frameCount;
        internal static bool inFixed;
        internal static int suspended;

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<GameObject> pending = new List<GameObject>();
        static readonly List<(Object obj, double due)> toDestroy = new List<(Object, double)>();

        internal static void Register(GameObject go) => objects.Add(go);

        // ---- lifecycle ----
        internal static void Refresh(GameObject go)
        {
            if (suspended > 0) { if (!pending.Contains(go)) pending.Add(go); return; }
            RefreshTree(go);
        }

        internal static void Refresh(Behaviour b)
        {
            if (b is MonoBehaviour mb && b.go != null)
            {
                if (suspended > 0) { Refresh(b.go); return; }
                RefreshOne(mb);
            }
        }

        internal static void OnComponentAdded(Component c) { if (c is Behaviour b) Refresh(b); }

        static void RefreshTree(GameObject go)
        {
            if (go.destroyed) return;
            foreach (var c in go.components.ToArray()) if (c is MonoBehaviour mb) RefreshOne(mb);
            foreach (var ch in go.tr.children.ToArray()) RefreshTree(ch.go);
        }

        static void RefreshOne(MonoBehaviour mb)
        {
            if (mb.destroyed) return;
            var go = mb.go;
            bool active = go.InScene && go.activeInHierarchy;
            var msgs = Messages.Of(mb.GetType());
            if (active && !mb.awoken)
            {
                mb.awoken = true;
                behaviours.Add(mb);
                Messages.Call(mb, msgs.Awake);
                if (mb.destroyed) return;
                active = go.InScene && go.activeInHierarchy;
            }
            bool enable = active && mb.enabledFlag;
            if (enable && !mb.enabledCalled) { mb.enabledCalled = true; Messages.Call(mb, msgs.OnEnable); }
            else if (!enable && mb.enabledCalled) { mb.enabledCalled = false; Messages.Call(mb, msgs.OnDisable); }
            if (!active) Coroutines.StopAll(mb);
        }

        internal static void AwakeAsset(ScriptableObject so)
        {
            var msgs = Messages.Of(so.GetType());
            Messages.Call(so, msgs.Awake);
            Messages.Call(so, msgs.OnEnable);
        }

        internal static void Suspend() => suspended++;
        internal static void Resume()
        {
            if (--suspended > 0) return;
            var list = pending.ToArray();
            pending.Clear();
            foreach (var go in list) RefreshTree(go);
        }

        // ---- frame ----
        internal static void Step(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            deltaTime = dt * Time.timeScale;
            time += deltaTime;

            ProcessDestroys();
            RunStarts();
            Host.RunNextFrameActions();

            fixedAccumulator += deltaTime;
            float fdt = Time.fixedDeltaTime;
            // Unity caps the fixed steps run in one frame through Time.maximumDeltaTime. This loop
            // has no cap, so a long dt runs every fixed step it covers.
            while (fdt > 0 && fixedAccumulator + 1e-6 >= fdt)
            {
                fixedAccumulator -= fdt;
                fixedTime += fdt;
                inFixed = true;
                try
                {
                    CallAll(s => s.FixedUpdate);
                    Host.RaiseFixedStep(fdt);
                }
                finally { inFixed = false; }
            }

            CallAll(s => s.Update);
            Scenes.TickAsync();
            Coroutines.Tick();
            Invokes.Tick();
            CallAll(s => s.LateUpdate);
            ProcessDestroys();
            Host.RaiseEndOfFrame();
        }

        static void RunStarts()
        {
            for (int pass = 0, done = 0; pass < 16; pass++)
            {
                int n = behaviours.Count;
                if (n == done) break;
                for (int i = 0; i < n; i++)
                {
                    var mb = behaviours[i];
                    if (mb.started || !mb.enabledCalled || mb.destroyed) continue;
                    mb.started = true;
                    if (Messages.Call(mb, Messages.Of(mb.GetType()).Start) is System.Collections.IEnumerator e) mb.StartCoroutine(e);
                }
                done = n;
            }
        }

        static void CallAll(Func<Messages.Set, MethodInfo> pick)
        {
            int n = behaviours.Count;
            for (int i = 0; i < n; i++)
            {
                var mb = behaviours[i];
                if (!mb.started || !mb.enabledCalled || mb.destroyed) continue;
                var m = pick(Messages.Of(mb.GetType()));
                if (m != null) Messages.Call(mb, m);
            }
        }

        internal static void SendToAll(string message)
        {
            foreach (var mb in behaviours.ToArray())
                if (!mb.destroyed) Messages.Call(mb, Messages.Find(mb.GetType(), message, 0));
        }

        // ---- destroy ----
        internal static void ScheduleDestroy(Object obj, float delay) => toDestroy.Add((obj, time + delay));

        static void ProcessDestroys()
        {
            if (toDestroy.Count > 0)
            {
                var due = toDestroy.FindAll(d => time + 1e-5 >= d.due);
                toDestroy.RemoveAll(d => time + 1e-5 >= d.due);
                foreach (var d in due) if (d.obj) DestroyNow(d.obj);
            }
            behaviours.RemoveAll(b => b.destroyed);
            objects.RemoveAll(o => o.destroyed);
        }

        internal static void DestroyNow(Object obj)
        {
            switch (obj)
            {
                case GameObject go:
                    go.tr.parentTr?.children.Remove(go.tr);
                    DestroyTree(go);
                    break;
                case Transform t:
                    Debug.LogError("Destroying the transform component is not allowed; destroy its GameObject.");
                    break;
                case Component c:
                    DestroyComponent(c);
                    c.go?.components.Remove(c);
                    break;
                case ScriptableObject so:
                    var msgs = Messages.Of(so.GetType());
                    Messages.Call(so, msgs.OnDisable);
                    Messages.Call(so, msgs.OnDestroy);
                    so.destroyed = true;
                    break;
                default:
                    obj.destroyed = true;
                    break;
            }
        }

        static readonly HashSet<GameObject> dying = new HashSet<GameObject>();

        // As in Unity, the components of a dying object are still found while its OnDestroy
        // messages run; they are gone once the whole tree is done.
        static void DestroyTree(GameObject go)
        {
            if (go.destroyed || !dying.Add(go)) return;
            var comps = go.components.ToArray();
            foreach (var c in comps) if (!(c is Transform)) DestroyComponent(c, false);
            foreach (var ch in go.tr.children.ToArray()) DestroyTree(ch.go);
            foreach (var c in comps) c.destroyed = true;
            go.destroyed = true;
            dying.Remove(go);
        }

        static void DestroyComponent(Component c, bool mark = true)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour mb)
            {
                var msgs = Messages.Of(mb.GetType());
                if (mb.enabledCalled) { mb.enabledCalled = false; Messages.Call(mb, msgs.OnDisable); }
                if (mb.awoken) Messages.Call(mb, msgs.OnDestroy);
                Coroutines.StopAll(mb);
                Invokes.Cancel(mb);
            }
            if (mark) c.destroyed = true;
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.go;
            if (!go || !go.InScene) return;
            // Unity logs a warning when the object is not a root. Here the object's whole root
            // tree is moved into the DontDestroyOnLoad scene without one.
            SetSceneTree(go.tr.root, SceneData.DontDestroy);
        }

        internal static void SetSceneTree(Transform t, SceneData s)
        {
            t.go.sceneData = s;
            foreach (var c in t.children) SetSceneTree(c, s);
        }

        internal static void DestroyScene(Func<GameObject, bool> which)
        {
            foreach (var go in objects.ToArray())
                if (!go.destroyed && go.tr.parentTr == null && which(go)) DestroyNow(go);
        }

        internal static void ResetAll()
        {
            toDestroy.Clear();
            pending.Clear();
            suspended = 0;
            for (int i = 0; i < 4 && objects.Count > 0; i++) { DestroyScene(go => true); objects.RemoveAll(o => o.destroyed); }
            foreach (var go in objects) go.destroyed = true;
            objects.Clear();
            behaviours.Clear();
            Coroutines.Clear();
            Invokes.Clear();
            time = fixedTime = fixedAccumulator = 0;
            deltaTime = unscaledDeltaTime = 0;
            frameCount = 0;
            inFixed = false;
            Time.timeScale = 1f;
            Time.fixedDeltaTime = 0.02f;
        }

        // ---- find ----
        internal static List<T> FindAll<T>(bool includeInactive) where T : Object
        {
            var list = new List<T>();
            foreach (var go in objects)
            {
                if (!go.InScene || (!includeInactive && !go.activeInHierarchy)) continue;
                if (go is T g) { list.Add(g); continue; }
                foreach (var c in go.components) if (c is T t && !c.destroyed) list.Add(t);
            }
            return list;
        }

        internal static GameObject FindGameObject(string path)
        {
            bool rooted = path.StartsWith("/");
            var parts = path.Trim('/').Split('/');
            foreach (var go in objects)
            {
                if (!go.InScene || !go.activeInHierarchy || go.name != parts[parts.Length - 1]) continue;
                var t = go.tr;
                bool ok = true;
                for (int i = parts.Length - 2; i >= 0 && ok; i--)
                {
                    t = t.parentTr;
                    ok = t != null && t.go.name == parts[i];
                }
                if (ok && (!rooted || t.parentTr == null)) return go;
            }
            return null;
        }

        internal static List<GameObject> FindWithTag(string tag) =>
            objects.FindAll(go => go.InScene && go.activeInHierarchy && go.tagName == tag);

        internal static List<Transform> Roots(SceneData s)
        {
            var l = new List<Transform>();
            foreach (var go in objects) if (!go.destroyed && go.sceneData == s && go.tr.parentTr == null) l.Add(go.tr);
            return l;
        }

        internal static void SetRootIndex(Transform t, int index)
        {
            var roots = Roots(t.go.sceneData);
            roots.Remove(t);
            objects.Remove(t.go);
            if (index >= roots.Count) objects.Add(t.go);
            else objects.Insert(objects.IndexOf(roots[Math.Max(0, index)].go), t.go);
        }
    }

    internal static class Scenes
    {
        internal sealed class Entry { internal string name; internal Action maker; }
        internal static readonly List<Entry> registered = new List<Entry>();
        static readonly List<(AsyncOperation op, Entry e, int frame)> loading = new List<(AsyncOperation, Entry, int)>();

        internal static Entry Find(string name, int index)
        {
            var e = name != null ? registered.Find(r => r.name == name) : index >= 0 && index < registered.Count ? registered[index] : null;
            if (e == null) Debug.LogError($"Scene '{name ?? index.ToString()}' couldn't be loaded because it has not been added to the build settings (Host.RegisterScene).");
            return e;
        }

        /// <summary>
        /// Unity's LoadScene completes in the next frame. Here the old scene is destroyed and the
        /// new one built inside the call, and activeSceneChanged and sceneLoaded fire before it
        /// returns.
        /// </summary>
        internal static void Load(Entry e, LoadSceneMode mode)
        {
            if (e == null) return;
            var old = SceneData.Active;
            var scene = new SceneData { name = e.name };
            Engine.DestroyScene(go => go.sceneData != null && go.sceneData != SceneData.DontDestroy);
            SceneData.Active = scene;
            var outer = SceneData.Loading;
            SceneData.Loading = scene;
            Engine.Suspend();
            try { e.maker?.Invoke(); }
            catch (Exception ex) { Debug.LogException(ex); }
            finally { SceneData.Loading = outer; Engine.Resume(); }
            SceneManager.RaiseActiveChanged(new Scene(old), new Scene(scene));
            SceneManager.RaiseLoaded(new Scene(scene), mode);
        }

        internal static AsyncOperation LoadAsync(Entry e)
        {
            var op = new AsyncOperation();
            // For a scene that cannot be found, Unity's LoadSceneAsync returns null. Here an
            // operation is returned that never finishes.
            if (e != null) loading.Add((op, e, Engine.frameCount));
            return op;
        }

        internal static void TickAsync()
        {
            foreach (var l in loading.ToArray())
            {
                if (l.frame >= Engine.frameCount) continue;
                loading.Remove(l);
                Load(l.e, LoadSceneMode.Single);
                l.op.Finish();
            }
        }

        internal static void Clear()
        {
            registered.Clear();
            loading.Clear();
            SceneData.Active = new SceneData { name = "" };
            SceneData.Loading = null;
        }
    }
}
