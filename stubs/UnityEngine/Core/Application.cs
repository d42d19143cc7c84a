// Stand-in for UnityEngine (core module): Application (save folder from PERSISTENT_DATA_PATH; Quit sends OnApplicationQuit and is seen by the host).
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public static string persistentDataPath
        {
            get
            {
                var p = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(p))
                    p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "KartGame");
                Directory.CreateDirectory(p);
                return p;
            }
        }
        public static void Quit()
        {
            if (Stubs.Host.QuitRequested) return;
            Stubs.Host.QuitRequested = true;
            Stubs.Engine.SendToAll("OnApplicationQuit");
        }
    }
}
