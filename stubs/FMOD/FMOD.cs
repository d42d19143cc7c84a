// Stand-in for the FMOD Studio API (FMOD, FMOD.Studio): event instances that play nothing but keep their state (playing, parameters, timeline position, volume).
using System;
using System.Collections.Generic;
using FMODUnity;

namespace FMOD
{
    public enum RESULT { OK, ERR_INVALID_HANDLE }

    public struct ATTRIBUTES_3D { }
}

namespace FMOD.Studio
{
    public enum PLAYBACK_STATE { PLAYING, STOPPED }

    public enum STOP_MODE { ALLOWFADEOUT }

    internal class EventState
    {
        public string Path;
        public bool Playing;
        public bool Released;
        public float Volume = 1f;
        public int TimelinePosition;
        public readonly Dictionary<string, float> Parameters = new Dictionary<string, float>();
    }

    // A handle on one event's state. Events have no length here, so one plays until stopped;
    // a released instance is freed at once and its handle is no longer valid.
    public struct EventInstance
    {
        internal EventState state;

        public bool isValid() => state != null && !state.Released;

        RESULT Result => isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;

        RESULT Do(Action<EventState> change)
        {
            if (isValid()) change(state);
            return Result;
        }

        public RESULT start() => Do(s => { s.Playing = true; RuntimeManager.Played.Add(s.Path); });
        public RESULT stop(STOP_MODE mode) => Do(s => s.Playing = false);

        public RESULT release()
        {
            RESULT result = Result;
            if (isValid()) state.Released = true;
            return result;
        }

        public RESULT setVolume(float volume) => Do(s => s.Volume = volume);
        public RESULT setParameterByName(string name, float value) => Do(s => s.Parameters[name] = value);
        public RESULT setTimelinePosition(int position) => Do(s => s.TimelinePosition = position);
        public RESULT set3DAttributes(ATTRIBUTES_3D attributes) => Result;

        public RESULT getVolume(out float volume)
        {
            volume = isValid() ? state.Volume : 0f;
            return Result;
        }

        public RESULT getParameterByName(string name, out float value)
        {
            value = 0f;
            if (isValid()) state.Parameters.TryGetValue(name, out value);
            return Result;
        }

        public RESULT getTimelinePosition(out int position)
        {
            position = isValid() ? state.TimelinePosition : 0;
            return Result;
        }

        public RESULT getPlaybackState(out PLAYBACK_STATE playback)
        {
            playback = isValid() && state.Playing ? PLAYBACK_STATE.PLAYING : PLAYBACK_STATE.STOPPED;
            return Result;
        }
    }
}
