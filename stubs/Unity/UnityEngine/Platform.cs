// Stand-in for UnityEngine's Time, Input, KeyCode, Cursor, Screen, Application, SystemInfo, GUIUtility and Debug (Unity engine, not available here).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public static class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();

        public static float time { get; private set; }
        public static float unscaledTime => time;
        public static float deltaTime { get; private set; }
        public static int frameCount { get; private set; }

        internal static void Restart(bool resetFrames)
        {
            clock.Restart();
            time = deltaTime = 0;
            if (resetFrames) frameCount = 0;
        }

        internal static void BeginFrame()
        {
            float now = (float)clock.Elapsed.TotalSeconds;
            deltaTime = now - time;
            time = now;
            frameCount++;
        }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, KeypadEnter = 271, UpArrow = 273, DownArrow, RightArrow, LeftArrow
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static bool GetKeyDown(KeyCode key) => down.Contains(key);

        /// <summary>
        /// An axis not set in this frame reads 0 here, while Unity throws ArgumentException for an
        /// axis name that is not set up in the Input Manager.
        /// </summary>
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out var v) ? v : 0f;

        public static void SetKeyDown(KeyCode key) => down.Add(key);

        public static void SetAxis(string axisName, float value) => axes[axisName] = value;

        internal static void EndFrame()
        {
            down.Clear();
            axes.Clear();
        }
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    public static class Screen
    {
        public static bool fullScreen { get; set; }
    }

    public static class Application
    {
        static string dataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "unity3d");

        public static string persistentDataPath { get => dataDir; set => dataDir = value; }

        /// <summary>
        /// This stub only writes the URL to the host's output, while Unity opens it with the
        /// system's default handler.
        /// </summary>
        public static void OpenURL(string url) => EngineHost.Output("open: " + url);
    }

    public static class SystemInfo
    {
        static string id;

        public static string deviceUniqueIdentifier => id ??= Hash(File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName);

        static string Hash(string s) => Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(s))).ToLowerInvariant();
    }

    public static class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }

    public static class Debug
    {
        public static void Log(object message) => EngineHost.Output("log: " + message);
        /// <summary>
        /// Warnings and errors share Log's prefix here, while Unity records each one with its own
        /// log type.
        /// </summary>
        public static void LogWarning(object message) => Log(message);
        public static void LogError(object message) => Log(message);

        public static void LogException(Exception e)
        {
            string at = "";
            foreach (var frame in new StackTrace(e).GetFrames())
            {
                var type = frame.GetMethod()?.DeclaringType;
                if (type == null || (type.Namespace ?? "").StartsWith("System")) continue;
                at = type.Name.StartsWith("<") ? " (at " + type.DeclaringType?.Name + "." + type.Name.Substring(1, type.Name.IndexOf('>') - 1) + ")" : " (at " + type.Name + "." + frame.GetMethod().Name + ")";
                break;
            }
            Log(e.GetType().Name + ": " + e.Message + at);
        }
    }
}
