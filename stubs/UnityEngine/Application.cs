// Stand-in for the Unity engine (UnityEngine): Application, Screen.
using System;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static void Raise(string c, string s, LogType t) { logMessageReceived?.Invoke(c, s, t); }

        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static string persistentDataPath { get { return EngineHost.DataPath; } }
        public static string version { get; set; } = "1.0";
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>Records the URL in EngineHost.OpenedUrls; nothing is opened.</summary>
        public static void OpenURL(string url) { EngineHost.OpenedUrls.Add(url); }

        /// <summary>Sends OnApplicationQuit, destroys every object (OnDestroy), saves PlayerPrefs and sets EngineHost.QuitRequested; the host ends its loop.</summary>
        public static void Quit()
        {
            if (EngineHost.QuitRequested) return;
            EngineHost.QuitRequested = true;
            EngineHost.Broadcast("OnApplicationQuit");
            foreach (var g in EngineHost.objects.ToArray())
                if (!g.destroyed && g.transform.parent == null) EngineHost.DestroyNow(g);
            PlayerPrefs.Save();
        }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1, SystemSetting = -2;
    }

    public static class Screen
    {
        /// <summary>
        /// Unlike Unity, where the screen size is read-only and comes from the display, this stub
        /// starts at 1280 by 720 and lets code set it.
        /// </summary>
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }
}
