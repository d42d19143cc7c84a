// Stand-in for the Input System package: Keyboard.current with the keys the scripts read, pressed by the host.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Only these two keys exist here, and current is never null, unlike Unity, whose Key enum
    /// covers the whole keyboard.
    /// </summary>
    public enum Key { Space, F }

    public class Keyboard
    {
        readonly Dictionary<Key, KeyControl> keys = new Dictionary<Key, KeyControl>();

        Keyboard() { foreach (Key k in Enum.GetValues<Key>()) keys[k] = new KeyControl(); }

        static Keyboard() { Stubs.Host.OnReset += () => { foreach (KeyControl k in current.keys.Values) k.state.Clear(); }; }

        public static Keyboard current { get; } = new Keyboard();

        public KeyControl this[Key key] => keys[key];
        public KeyControl spaceKey => keys[Key.Space];
        public KeyControl fKey => keys[Key.F];
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class KeyControl
    {
        internal readonly PressState state = new PressState();
        public bool wasPressedThisFrame => state.pressedFrame == Time.frameCount;
    }
}
