// Stand-in for Unity VFX Graph (UnityEngine.VFX): VisualEffect keeps playRate, the properties set, the events sent and whether it plays.
using System;
using System.Collections.Generic;

namespace UnityEngine.VFX
{
    public class VisualEffect : Behaviour
    {
        public float playRate = 1f;
        [NonSerialized] Dictionary<string, object> values;
        [NonSerialized] List<string> events;
        [NonSerialized] internal bool playing;

        Dictionary<string, object> Values => values ??= new Dictionary<string, object>();
        internal List<string> Events => events ??= new List<string>();
        T Get<T>(string name) => Values.TryGetValue(name, out var v) && v is T t ? t : default;

        // As in Unity, Play and Stop send the graph's "OnPlay" and "OnStop" events.
        public void Play() => SendEvent("OnPlay");
        public void Stop() => SendEvent("OnStop");

        public void SendEvent(string eventName)
        {
            Events.Add(eventName);
            if (eventName == "OnPlay") playing = true;
            else if (eventName == "OnStop") playing = false;
        }

        // Clears live particles in Unity; none are simulated here.
        public void Reinit() { }

        public void SetFloat(string name, float f) => Values[name] = f;
        public float GetFloat(string name) => Get<float>(name);
        public void SetBool(string name, bool b) => Values[name] = b;
        public void SetVector2(string name, Vector2 v) => Values[name] = v;
        public void SetVector3(string name, Vector3 v) => Values[name] = v;
        public void SetVector4(string name, Vector4 v) => Values[name] = v;
        public Vector4 GetVector4(string name) => Get<Vector4>(name);
    }
}
