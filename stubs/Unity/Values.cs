// Unity stand-in: value types and small engine services (vectors, Rect, Color, Mathf, Random,
// Time, Debug to the console, PlayerPrefs in a file, Application's folders, Resources giving blank
// placeholders for missing art, the clipboard of TextEditor).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public override string ToString() { return "(" + x + ", " + y + ")"; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 one { get { return new Vector3(1, 1, 1); } }
        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0); }
        public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public static Quaternion identity { get { return new Quaternion { w = 1 }; } }
        /// <summary>
        /// The angles are ignored and identity is always returned. Unity's Euler builds the
        /// rotation from them.
        /// </summary>
        public static Quaternion Euler(float x, float y, float z) { return identity; }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white { get { return new Color(1, 1, 1, 1); } }
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) { return value < min ? min : value > max ? max : value; }
        public static int Clamp(int value, int min, int max) { return value < min ? min : value > max ? max : value; }
        public static int CeilToInt(float f) { return (int)Math.Ceiling(f); }
        public static float Abs(float f) { return Math.Abs(f); }
        public static int Abs(int i) { return Math.Abs(i); }
        public static float Min(float a, float b) { return Math.Min(a, b); }
        public static float Max(float a, float b) { return Math.Max(a, b); }
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();
        /// <summary>
        /// NextDouble stays below 1, so max is never returned. Unity's float Range includes max.
        /// </summary>
        public static float Range(float min, float max) { return min + (float)random.NextDouble() * (max - min); }
        public static int Range(int min, int max) { return random.Next(min, max); }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + message); }
        public static void LogException(Exception e) { Console.WriteLine("Exception: " + e); }
    }

    /// <summary>The folders of a run. HMSCANNER_HOME moves them (runs and tests each take their own);
    /// persistentDataPath is a folder inside it, so that what is written beside it stays.</summary>
    public static class Application
    {
        static string Home
        {
            get
            {
                string home = Environment.GetEnvironmentVariable("HMSCANNER_HOME");
                if (string.IsNullOrEmpty(home)) home = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "HMScanner");
                return home;
            }
        }

        /// <summary>Made once a run, at its first use, as the player makes it at start-up.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Path.Combine(Home, "Data");
                if (!dataPathMade) Directory.CreateDirectory(path);
                dataPathMade = true;
                return path;
            }
        }
        internal static bool dataPathMade;

        internal static string prefsFile { get { return Path.Combine(Home, "PlayerPrefs.txt"); } }

        public static void Quit() { Player.quitting = true; }
    }

    /// <summary>Kept in one text file, a line a key: type, key and value, tab-separated and escaped.</summary>
    public static class PlayerPrefs
    {
        /// <summary>Read anew each time, so a second run or another process sees what was set.</summary>
        static Dictionary<string, string> Values
        {
            get
            {
                Dictionary<string, string> values = new Dictionary<string, string>();
                if (File.Exists(Application.prefsFile))
                {
                    foreach (string line in File.ReadAllLines(Application.prefsFile, Encoding.UTF8))
                    {
                        string[] parts = line.Split('\t');
                        if (parts.Length == 2) values[Unescape(parts[0])] = Unescape(parts[1]);
                    }
                }
                return values;
            }
        }

        static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }

        static string Unescape(string s)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    char c = s[++i];
                    sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
                }
                else sb.Append(s[i]);
            }
            return sb.ToString();
        }

        static void Set(string key, string value)
        {
            Dictionary<string, string> values = Values;
            values[key] = value;
            Directory.CreateDirectory(Path.GetDirectoryName(Application.prefsFile));
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, string> kv in values) lines.Add(Escape(kv.Key) + "\t" + Escape(kv.Value));
            File.WriteAllLines(Application.prefsFile, lines.ToArray(), new UTF8Encoding(false));
        }

        public static string GetString(string key, string defaultValue = "")
        {
            string v;
            return Values.TryGetValue(key, out v) ? v : defaultValue;
        }
        public static void SetString(string key, string value) { Set(key, value); }

        public static int GetInt(string key, int defaultValue = 0)
        {
            string v;
            int i;
            // A value stored with SetString that parses as a number comes back here. In Unity,
            // GetInt gives the default for a key that was stored as a string.
            return Values.TryGetValue(key, out v) && int.TryParse(v, out i) ? i : defaultValue;
        }
        public static void SetInt(string key, int value) { Set(key, value.ToString()); }
    }

    public static class Resources
    {
        /// <summary>Missing art: a blank placeholder sprite (the scripts load sprites only).</summary>
        public static T Load<T>(string path) where T : Object
        {
            // Any path gives a new blank sprite, cast to T, so a T other than Sprite throws. Unity
            // returns the asset at the path, or null when none is there.
            return (T)(object)Sprite.Blank(path);
        }
        public static void UnloadUnusedAssets() { }
    }

    public static class GUIUtility
    {
        /// <summary>
        /// This is a plain string and never reaches the system clipboard, unlike Unity's property.
        /// </summary>
        public static string systemCopyBuffer = string.Empty;
    }

    public class TextEditor
    {
        public string text = string.Empty;
        bool selected;
        public void SelectAll() { selected = true; }
        public void Copy() { if (selected) GUIUtility.systemCopyBuffer = text; }
    }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// This is always true here. Unity's isDone stays false until the operation finishes.
        /// </summary>
        public virtual bool isDone { get { return true; } }
    }
}
