// Stand-in for the Input System package: the project-wide actions asset (loaded from InputSystem_Actions.json) and actions the host drives.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine.InputSystem
{
    public static class InputSystem
    {
        static InputActionAsset projectActions;

        static InputSystem() { Stubs.Host.OnReset += () => projectActions?.ResetValues(); }

        public static InputActionAsset actions =>
            projectActions ??= InputActionAsset.Load(Path.Combine(AppContext.BaseDirectory, "InputSystem_Actions.json"));
    }

    public class InputActionAsset
    {
        readonly List<InputAction> all = new List<InputAction>();

        internal static InputActionAsset Load(string path)
        {
            var asset = new InputActionAsset();
            using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path));
            // Only each map's name and its actions' names and expected control types are read
            // here; bindings and action types are not, so an action's value comes only from the
            // host's Set, while Unity drives it from bound devices.
            foreach (JsonElement map in doc.RootElement.GetProperty("maps").EnumerateArray())
                foreach (JsonElement a in map.GetProperty("actions").EnumerateArray())
                    asset.all.Add(new InputAction(map.GetProperty("name").GetString(), a.GetProperty("name").GetString(),
                        a.TryGetProperty("expectedControlType", out JsonElement t) ? t.GetString() : ""));
            return asset;
        }

        // "Action" or "Map/Action", case-insensitive.
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            // Only names are matched here; a string holding an action's id, which Unity's
            // FindAction also accepts, finds nothing.
            int slash = actionNameOrId.IndexOf('/');
            string map = slash < 0 ? null : actionNameOrId.Substring(0, slash), name = actionNameOrId.Substring(slash + 1);
            foreach (InputAction a in all)
                if (string.Equals(a.actionName, name, StringComparison.OrdinalIgnoreCase)
                    && (map == null || string.Equals(a.mapName, map, StringComparison.OrdinalIgnoreCase)))
                    return a;
            if (throwIfNotFound) throw new ArgumentException($"No action '{actionNameOrId}' in the input actions asset", nameof(actionNameOrId));
            return null;
        }

        internal void ResetValues() { foreach (InputAction a in all) a.ResetValue(); }
    }

    public class InputAction
    {
        internal readonly string mapName, actionName, controlType;
        readonly PressState state = new PressState();
        Vector2 value;

        internal InputAction(string mapName, string actionName, string controlType)
        {
            this.mapName = mapName; this.actionName = actionName; this.controlType = controlType;
        }

        internal bool IsVector => controlType == "Vector2";

        // Vector2 actions read as Vector2, Button/Axis actions as float; a mismatch throws as Unity does.
        public TValue ReadValue<TValue>() where TValue : struct
        {
            if (typeof(TValue) == typeof(Vector2) && IsVector) return (TValue)(object)value;
            if (typeof(TValue) == typeof(float) && !IsVector) return (TValue)(object)value.x;
            throw new InvalidOperationException(
                $"Cannot read value of type '{typeof(TValue).Name}' from action '{mapName}/{actionName}' (control type '{controlType}')");
        }

        public bool IsPressed() => state.held;
        public bool WasPressedThisFrame() => state.pressedFrame == Time.frameCount;
        public bool WasReleasedThisFrame() => state.releasedFrame == Time.frameCount;

        internal void Set(Vector2 v)
        {
            value = v;
            state.Actuate(v.magnitude);
        }

        internal void ResetValue() { value = default; state.Clear(); }
    }

    // Press/release edges with the frame in which they are seen: a change made now shows in the next frame
    // (Host.Step advances Time.frameCount at its start), so the host presses before stepping, as a device would.
    internal sealed class PressState
    {
        const float PressPoint = 0.5f;
        internal bool held;
        internal int pressedFrame = -1, releasedFrame = -1;

        internal void Actuate(float amount)
        {
            // Press and release share this one threshold here. Unity releases only below a lower
            // point (the press point times its release threshold), so amounts between the two
            // points behave differently.
            bool now = Mathf.Abs(amount) >= PressPoint;
            if (now == held) return;
            held = now;
            if (now) pressedFrame = Time.frameCount + 1; else releasedFrame = Time.frameCount + 1;
        }

        internal void Clear() { held = false; pressedFrame = releasedFrame = -1; }
    }
}
