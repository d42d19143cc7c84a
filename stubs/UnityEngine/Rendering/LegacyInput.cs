// Stand-in for UnityEngine (legacy input module): Input, KeyCode, Cursor; values set by the host (Stubs.Host.SetLegacy*).
using System.Collections.Generic;
using Stubs;

namespace UnityEngine
{
    /// <summary>
    /// Input values come from what the host sets, not from devices; mouse presses and anyKeyDown
    /// last until the host's end of frame.
    /// </summary>
    public enum KeyCode { JoystickButton0 = 330 }

    public static class Input
    {
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<int> mouseDown = new HashSet<int>();
        static bool anyDown;

        static Input()
        {
            Host.OnEndOfFrame += () => { mouseDown.Clear(); anyDown = false; };
            Host.OnReset += () => { axes.Clear(); held.Clear(); mouseDown.Clear(); anyDown = false; mousePosition = default; };
        }

        public static Vector3 mousePosition { get; internal set; }
        public static bool anyKeyDown => anyDown;
        public static float GetAxisRaw(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0f;
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetMouseButtonDown(int button) => mouseDown.Contains(button);

        internal static void SetKey(KeyCode key, bool down)
        {
            if (!down) held.Remove(key);
            else if (held.Add(key)) anyDown = true;
        }

        internal static void MouseDown(int button) { mouseDown.Add(button); anyDown = true; }
    }

    public enum CursorLockMode { None, Locked }

    public static class Cursor
    {
        static Cursor() { Host.OnReset += () => { visible = true; lockState = CursorLockMode.None; }; }
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }
}
