// Stand-in for the Input System package: the host's device calls (set or press actions of the project-wide asset, press keys).
using System;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Stubs
{
    public static partial class Host
    {
        public static void SetAction(string action, Vector2 value) => HostAction(action, true).Set(value);
        public static void SetAction(string action, float value) => HostAction(action, false).Set(new Vector2(value, 0f));
        public static void Press(string action) => SetAction(action, 1f);
        public static void Release(string action) => SetAction(action, 0f);
        public static void PressKey(Key key) => Keyboard.current[key].state.Actuate(1f);
        public static void ReleaseKey(Key key) => Keyboard.current[key].state.Actuate(0f);

        static InputAction HostAction(string name, bool vector)
        {
            InputAction a = InputSystem.actions.FindAction(name, true);
            if (a.IsVector != vector)
                throw new ArgumentException($"Action '{name}' has control type '{a.controlType}'", nameof(name));
            return a;
        }
    }
}
