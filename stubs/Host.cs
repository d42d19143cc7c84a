// Stand-in for the Unity player itself: the host's part (scene makers, prefabs, frame stepping, reset) and hooks for other stub parts.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Stubs
{
    public static partial class Host
    {
        public static event Action<float> OnFixedStep;
        public static event Action OnEndOfFrame;
        public static event Action OnReset;

        public static bool QuitRequested { get; internal set; }

        static List<Action> nextFrame = new List<Action>();

        public static void Step(float dt = 1f / 60f) => Engine.Step(dt);

        public static void Run(float seconds, float dt = 1f / 60f)
        {
            int frames = (int)Math.Ceiling(seconds / dt - 1e-4);
            for (int i = 0; i < frames; i++) Engine.Step(dt);
        }

        public static void Reset()
        {
            Engine.ResetAll();
            Scenes.Clear();
            nextFrame.Clear();
            QuitRequested = false;
            UnityEngine.SceneManagement.SceneManager.ClearEvents();
            OnReset?.Invoke();
        }

        public static void RegisterScene(string name, Action makeObjects) =>
            Scenes.registered.Add(new Scenes.Entry { name = name, maker = makeObjects });

        public static GameObject MakePrefab(string name) => new GameObject(name, true, null);

        public static void NextFrame(Action a) => nextFrame.Add(a);

        internal static void RunNextFrameActions()
        {
            if (nextFrame.Count == 0) return;
            var run = nextFrame;
            nextFrame = new List<Action>();
            foreach (var a in run)
            {
                try { a(); } catch (Exception e) { Debug.LogException(e); }
            }
        }

        internal static void RaiseFixedStep(float dt) => OnFixedStep?.Invoke(dt);
        internal static void RaiseEndOfFrame() => OnEndOfFrame?.Invoke();
    }
}
