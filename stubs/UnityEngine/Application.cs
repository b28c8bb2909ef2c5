// Stand-in for Unity engine: Application, Screen, Display, Resolution, Cursor.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum SystemLanguage
    {
        Afrikaans = 0, Arabic = 1, Basque = 2, Belarusian = 3, Bulgarian = 4, Catalan = 5, Chinese = 6, Czech = 7,
        Danish = 8, Dutch = 9, English = 10, Estonian = 11, Faroese = 12, Finnish = 13, French = 14, German = 15,
        Greek = 16, Hebrew = 17, Hugarian = 18, Hungarian = 18, Icelandic = 19, Indonesian = 20, Italian = 21, Japanese = 22,
        Korean = 23, Latvian = 24, Lithuanian = 25, Norwegian = 26, Polish = 27, Portuguese = 28, Romanian = 29,
        Russian = 30, SerboCroatian = 31, Slovak = 32, Slovenian = 33, Spanish = 34, Swedish = 35, Thai = 36,
        Turkish = 37, Ukrainian = 38, Vietnamese = 39, ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 42
    }

    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        private static string s_persistentDataPath;

        public static event LogCallback logMessageReceived;
        public static event Action quitting;

        // The last URL passed to OpenURL (stand-in record for checks).
        public static string lastOpenedURL;

        public static string persistentDataPath
        {
            get
            {
                if (s_persistentDataPath == null) s_persistentDataPath = Path.Combine(Path.GetTempPath(), "UnityStandIn", "persistentData");
                Directory.CreateDirectory(s_persistentDataPath);
                return s_persistentDataPath;
            }
            set { s_persistentDataPath = value; }
        }

        public static bool isEditor { get { return false; } }
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;

        public static void Quit() { Quit(0); }

        public static void Quit(int exitCode)
        {
            if (Engine.quitRequested) return;
            Engine.quitRequested = true;
            Engine.Broadcast("OnApplicationQuit", null);
            if (quitting != null) quitting();
            PlayerPrefs.Save();
        }

        public static void OpenURL(string url) { lastOpenedURL = url; }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            LogCallback handler = logMessageReceived;
            if (handler == null) return;
            try
            {
                handler(condition, stackTrace, type);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("[Exception] in logMessageReceived: " + e);
            }
        }

        internal static void ResetState()
        {
            lastOpenedURL = null;
            Screen.ResetState();
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
        }
    }

    public enum FullScreenMode
    {
        ExclusiveFullScreen = 0,
        FullScreenWindow = 1,
        MaximizedWindow = 2,
        Windowed = 3
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }

        public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
    }

    public static class Screen
    {
        private static int s_width = 1920;
        private static int s_height = 1080;
        private static FullScreenMode s_mode = FullScreenMode.FullScreenWindow;

        public static int width { get { return s_width; } }
        public static int height { get { return s_height; } }

        public static bool fullScreen
        {
            get { return s_mode != FullScreenMode.Windowed; }
            set { s_mode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed; }
        }

        public static Resolution[] resolutions
        {
            get
            {
                int[,] sizes = { { 1280, 720 }, { 1366, 768 }, { 1600, 900 }, { 1920, 1080 } };
                List<Resolution> list = new List<Resolution>();
                for (int i = 0; i < sizes.GetLength(0); i++) list.Add(new Resolution { width = sizes[i, 0], height = sizes[i, 1], refreshRate = 60 });
                return list.ToArray();
            }
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
        }

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            s_width = width;
            s_height = height;
            s_mode = fullscreenMode;
        }

        internal static void ResetState()
        {
            s_width = 1920;
            s_height = 1080;
            s_mode = FullScreenMode.FullScreenWindow;
        }
    }

    public class Display
    {
        private static readonly Display s_main = new Display();

        public static Display main { get { return s_main; } }

        public int systemWidth { get { return 1920; } }
        public int systemHeight { get { return 1080; } }
    }

    public enum CursorLockMode
    {
        None = 0,
        Locked = 1,
        Confined = 2
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }
}
