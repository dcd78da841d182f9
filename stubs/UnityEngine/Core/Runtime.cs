// Stand-in for the Unity engine's runtime statics: Time (driven by the Engine's fixed frame step, not the wall clock),
// Debug (to Engine.Log, the console by default), Application (an Android player, as the game is built), Screen, SystemInfo, PlayerPrefs (in
// memory, saved as JSON under Application.persistentDataPath) and Random (seeded, deterministic).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }
    public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, WindowsWebPlayer = 5, IPhonePlayer = 8, Android = 11 }
    public enum SystemLanguage { English = 10, Unknown = 42 }
    public enum DeviceType { Unknown = 0, Handheld = 1, Console = 2, Desktop = 3 }

    public static class Time
    {
        internal static float s_time, s_delta, s_unscaledDelta, s_unscaledTime, s_levelLoadTime;
        internal static int s_frame;
        static float s_scale = 1f;

        public static float time => s_time;
        public static float deltaTime => s_delta;
        /// <summary>
        /// Unity smooths this value over recent frames; this stub returns the plain deltaTime of
        /// the last step.
        /// </summary>
        public static float smoothDeltaTime => s_delta;
        public static float unscaledDeltaTime => s_unscaledDelta;
        public static float unscaledTime => s_unscaledTime;
        /// <summary>
        /// Unity measures real elapsed time here; in this stub it is the sum of the unscaled frame
        /// steps, the same as unscaledTime.
        /// </summary>
        public static float realtimeSinceStartup => s_unscaledTime;
        public static float fixedTime => s_time;
        /// <summary>
        /// In Unity, fixedDeltaTime defaults to 0.02 but can be set; this stub fixes it at 0.02 and
        /// has no setter.
        /// </summary>
        public static float fixedDeltaTime => 0.02f;
        public static float timeSinceLevelLoad => s_time - s_levelLoadTime;
        public static int frameCount => s_frame;
        public static float timeScale { get => s_scale; set => s_scale = Math.Max(0f, value); }

        internal static void Advance(float step)
        {
            s_frame++;
            s_unscaledDelta = step;
            s_unscaledTime += step;
            s_delta = step * s_scale;
            s_time += s_delta;
        }
        internal static void Reset() { s_time = s_delta = s_unscaledDelta = s_unscaledTime = s_levelLoadTime = 0f; s_frame = 0; s_scale = 1f; }
    }

    public static class Debug
    {
        static readonly object s_lock = new object();

        public static void Log(object message) => Write(LogType.Log, message, null);
        /// <summary>
        /// Unity uses the context object to point at the sender in the editor; every overload in
        /// this stub ignores it.
        /// </summary>
        public static void Log(object message, Object context) => Write(LogType.Log, message, null);
        public static void LogWarning(object message) => Write(LogType.Warning, message, null);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message, null);
        public static void LogError(object message) => Write(LogType.Error, message, null);
        public static void LogError(object message, Object context) => Write(LogType.Error, message, null);
        public static void LogException(Exception exception) => LogException(exception, null);
        internal static void LogException(Exception exception, Object context)
            => Write(LogType.Exception, exception.GetType().FullName + ": " + exception.Message, exception.StackTrace ?? "");
        /// <summary>
        /// Unity pauses the editor on Break and draws a Scene-view line for DrawLine; both bodies
        /// are empty here.
        /// </summary>
        public static void Break() { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }

        static void Write(LogType type, object message, string stackTrace)
        {
            string text = message?.ToString() ?? "Null";
            string prefix = type == LogType.Log ? "[Log] " : type == LogType.Warning ? "[Warning] " : type == LogType.Exception ? "[Exception] " : "[Error] ";
            lock (s_lock) Engine.Log?.Invoke(prefix + text + (string.IsNullOrEmpty(stackTrace) ? "" : "\n" + stackTrace));
            Application.RaiseLog(text, stackTrace ?? "", type);
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        [ThreadStatic] static bool s_inHandler;
        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            var handlers = logMessageReceived;
            if (handlers == null || s_inHandler) return;
            s_inHandler = true;
            try { handlers(condition, stackTrace, type); }
            catch (Exception e) { Engine.Log?.Invoke("[Exception] in logMessageReceived: " + e); }
            finally { s_inHandler = false; }
        }
        internal static void ResetLogHandlers() => logMessageReceived = null;

        public static RuntimePlatform platform => RuntimePlatform.Android;   // the game is built for Android
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static string version => "1.0.0";
        public static string bundleIdentifier => "com.jallatro.standin";
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        public static int targetFrameRate { get; set; } = -1;
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("JALLATRO_DATA");
                if (string.IsNullOrEmpty(path)) path = Path.Combine(Path.GetTempPath(), "jallatro-standin", "persistent");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);
        public static void Quit() { Engine.QuitRequested = true; Debug.Log("Application.Quit"); }
        public static void LoadLevel(string name) => SceneManager.LoadScene(name);
        public static void LoadLevelAdditive(string name) => Engine.QueueSceneLoad(name, -1, true);
    }

    public static class Screen
    {
        /// <summary>
        /// Unity reports the real screen or window size; this stub always answers 1280 by 720.
        /// </summary>
        public static int width => 1280;
        public static int height => 720;
        public static int sleepTimeout { get; set; } = -2;
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier => "standin-device-0001";
        public static string deviceModel => "Stand-in PC";
        public static DeviceType deviceType => DeviceType.Desktop;
        public static string operatingSystem => System.Runtime.InteropServices.RuntimeInformation.OSDescription;
        public static int graphicsMemorySize => 2048;
        public static int systemMemorySize => 8192;
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, object> s_values;
        static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.json");

        static Dictionary<string, object> Values
        {
            get
            {
                if (s_values != null) return s_values;
                s_values = new Dictionary<string, object>();
                try
                {
                    if (File.Exists(FilePath))
                        foreach (var p in JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)))
                            s_values[p.Key] = p.Value is long l ? (object)(int)l : p.Value?.ToString();
                }
                catch (Exception e) { Debug.LogWarning("PlayerPrefs: could not read " + FilePath + ": " + e.Message); }
                return s_values;
            }
        }

        public static int GetInt(string key, int defaultValue) => Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static void SetInt(string key, int value) => Values[key] = value;
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static void SetString(string key, string value) => Values[key] = value ?? "";
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) => Values.Remove(key);
        public static void DeleteAll() => Values.Clear();
        public static void Save() => File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values, Formatting.Indented));

        internal static void Reset()
        {
            s_values = new Dictionary<string, object>();
            if (File.Exists(FilePath)) File.Delete(FilePath);
        }
    }

    public static class Random
    {
        static System.Random s_random = new System.Random(0);
        static int s_seed;

        public static int seed { get => s_seed; set { s_seed = value; s_random = new System.Random(value); } }
        public static float value => (float)s_random.NextDouble();
        /// <summary>
        /// Unity's float Range can return max itself; here NextDouble stays below 1, so max is
        /// never returned.
        /// </summary>
        public static float Range(float min, float max) => min + (float)s_random.NextDouble() * (max - min);
        public static int Range(int min, int max) => max <= min ? min : s_random.Next(min, max);
        public static Vector2 insideUnitCircle
        {
            get
            {
                double angle = s_random.NextDouble() * Math.PI * 2, r = Math.Sqrt(s_random.NextDouble());
                return new Vector2((float)(r * Math.Cos(angle)), (float)(r * Math.Sin(angle)));
            }
        }
    }
}
