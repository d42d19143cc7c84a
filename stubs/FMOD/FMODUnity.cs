// Stand-in for FMOD for Unity (FMODUnity): event references, RuntimeManager and the Studio emitter/listener components; nothing is heard, but every event started is recorded in RuntimeManager.Played.
using System;
using System.Collections.Generic;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
    [Serializable]
    public struct EventReference
    {
        public string Path;

        public bool IsNull => string.IsNullOrEmpty(Path);
    }

    public class EventNotFoundException : Exception
    {
        public EventNotFoundException(EventReference eventReference)
            : base("[FMOD] Event not found: " + (eventReference.IsNull ? "(no event set)" : eventReference.Path)) { }
    }

    public static class RuntimeManager
    {
        // The path of every event started since the last Host.Reset, in order.
        public static readonly List<string> Played = new List<string>();

        static RuntimeManager() { Stubs.Host.OnReset += Played.Clear; }

        public static EventReference PathToEventReference(string path) => new EventReference { Path = path };

        public static EventInstance CreateInstance(EventReference eventReference)
        {
            if (eventReference.IsNull) throw new EventNotFoundException(eventReference);
            return new EventInstance { state = new EventState { Path = eventReference.Path } };
        }
    }

    public static class RuntimeUtils
    {
        public static FMOD.ATTRIBUTES_3D To3DAttributes(Vector3 pos) => default;
    }

    public enum EmitterGameEvent { None, ObjectStart }

    public class StudioEventEmitter : MonoBehaviour
    {
        public EventReference EventReference;
        public EmitterGameEvent PlayEvent;

        [NonSerialized] EventInstance instance;
        [NonSerialized] Dictionary<string, float> parameters;

        public EventInstance EventInstance => instance;

        // Without an event set, Play does nothing; the parameters set so far apply to the new instance.
        public void Play()
        {
            if (EventReference.IsNull) return;
            if (!instance.isValid()) instance = RuntimeManager.CreateInstance(EventReference);
            if (parameters != null)
                foreach (KeyValuePair<string, float> p in parameters) instance.setParameterByName(p.Key, p.Value);
            instance.start();
        }

        public void Stop()
        {
            instance.stop(STOP_MODE.ALLOWFADEOUT);
            instance.release();
        }

        public bool IsPlaying()
        {
            instance.getPlaybackState(out PLAYBACK_STATE state);
            return state == PLAYBACK_STATE.PLAYING;
        }

        public void SetParameter(string name, float value)
        {
            (parameters ??= new Dictionary<string, float>())[name] = value;
            instance.setParameterByName(name, value);
        }

        // The Play Event setting: ObjectStart plays the event when its object starts.
        void Start()
        {
            if (PlayEvent == EmitterGameEvent.ObjectStart) Play();
        }

        // The sound goes with its object.
        void OnDestroy() => Stop();
    }

    public class StudioListener : MonoBehaviour { }
}
