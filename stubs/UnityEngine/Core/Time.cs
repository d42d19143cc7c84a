// Stand-in for UnityEngine (core module): Time, advanced by Stubs.Host.Step (scaled, unscaled and fixed time).
using Stubs;

namespace UnityEngine
{
    public static class Time
    {
        static float scale = 1f;
        public static float deltaTime => Engine.inFixed ? fixedDeltaTime : Engine.deltaTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float unscaledDeltaTime => Engine.unscaledDeltaTime;
        public static float time => (float)(Engine.inFixed ? Engine.fixedTime : Engine.time);
        public static int frameCount => Engine.frameCount;
        public static float timeScale { get => scale; set => scale = value < 0 ? 0 : value; }
    }
}
