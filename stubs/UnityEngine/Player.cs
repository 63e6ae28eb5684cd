// Stand-in for Unity's input, time, screen, application and log classes (not Unity itself). Input
// is what the host set for this frame; the log prints to standard output.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace UnityEngine
{
    public enum KeyCode { A, B, D, M, S, W, Space, Return, Escape, UpArrow, DownArrow, LeftArrow, RightArrow, LeftShift, RightShift }

    public enum RuntimePlatform { OSXPlayer, WindowsPlayer, WindowsEditor }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();
        internal static bool mouseDown;
        internal static Vector2? click;

        /// <summary>Origin bottom-left.</summary>
        public static Vector3 mousePosition;

        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
        public static bool anyKeyDown { get { return down.Count > 0 || mouseDown; } }
        public static bool GetMouseButtonDown(int button) { return button == 0 && mouseDown; }

        /// <summary>"Horizontal" and "Vertical" from the arrow keys and WASD, as Unity's default input settings.</summary>
        public static float GetAxisRaw(string axis)
        {
            if (axis == "Horizontal") return Axis(KeyCode.RightArrow, KeyCode.D) - Axis(KeyCode.LeftArrow, KeyCode.A);
            if (axis == "Vertical") return Axis(KeyCode.UpArrow, KeyCode.W) - Axis(KeyCode.DownArrow, KeyCode.S);
            throw new ArgumentException("Input Axis " + axis + " is not setup");
        }

        static float Axis(KeyCode key, KeyCode alternative) { return GetKey(key) || GetKey(alternative) ? 1 : 0; }

        /// <summary>"Jump" is Space.</summary>
        public static bool GetButton(string button) { return button == "Jump" && GetKey(KeyCode.Space); }

        internal static void EndFrame()
        {
            down.Clear();
            up.Clear();
            mouseDown = false;
            click = null;
        }
    }

    public static class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();

        static float now;

        /// <summary>As in Unity, a component's constructor (its field initializers) may not read it.</summary>
        public static float time
        {
            get
            {
                if (Engine.constructing) throw new InvalidOperationException("Time.time is not to be read while a component is constructed");
                return now;
            }
            internal set { now = value; }
        }
        public static float deltaTime { get; internal set; }
        public static float timeScale = 1;
        public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }
    }

    public struct Resolution
    {
        public int width;
        public int height;
    }

    public static class Screen
    {
        public static int width = 1280;
        public static int height = 720;
        /// <summary>The desktop's; a window (width, height) may be smaller.</summary>
        public static Resolution currentResolution = new Resolution { width = 1280, height = 720 };
        public static bool fullScreen = true;
        public static bool showCursor = true;
    }

    public static class Application
    {
        static string dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "UnityStandIn");

        public static string loadedLevelName { get; internal set; }
        public static int loadedLevel { get; internal set; }

        /// <summary>The platform the game is built for.</summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.WindowsPlayer; } }

        /// <summary>A folder in the user's local application data; the host and tests may point it elsewhere.</summary>
        public static string persistentDataPath
        {
            get { Directory.CreateDirectory(dataPath); return dataPath; }
            set { dataPath = value; }
        }

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void LoadLevel(string name) { Engine.pendingLevel = name; }

        /// <summary>Sends OnApplicationQuit to every object; then the run ends.</summary>
        public static void Quit()
        {
            Engine.SendToAll("OnApplicationQuit");
            Engine.HasQuit = true;
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine("[log] " + message); }
        public static void Log(object message, Object context) { Log(message); }
        public static void LogError(object message) { Console.WriteLine("[error] " + message); }
        public static void LogError(object message, Object context) { LogError(message); }
        public static void LogWarning(object message) { Console.WriteLine("[warning] " + message); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }

        /// <summary>Draws nothing: there is no scene view.</summary>
        public static void DrawRay(Vector3 start, Vector3 dir) { }
    }
}
