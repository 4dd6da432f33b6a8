// Stand-in for the Unity engine (not Unity itself): Time, Debug (console lines), Application, Screen,
// layers, PlayerPrefs kept in a file, and JsonUtility handed on to System.Text.Json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public static class Time
    {
        internal static double s_Time;
        internal static float s_Delta;
        internal const float s_FrameTime = 0.02f;

        public static float time => (float)s_Time;
        public static float deltaTime => s_Delta;
        /// <summary>
        /// Always 0.02 and read-only in this stub, unlike Unity, where fixedDeltaTime can be set.
        /// </summary>
        public static float fixedDeltaTime => 0.02f;
        public static int frameCount { get; internal set; }
        public static float timeScale { get; set; } = 1f;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void LogException(Exception e) => Console.WriteLine("Exception: " + e);
    }

    public static class Application
    {
        public static string persistentDataPath { get; internal set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "unity3d", "DefaultCompany", "Game");
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080 in this stub, unlike Unity, which reports the actual screen or
        /// window size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public struct LayerMask
    {
        internal static readonly string[] s_Names = new string[32];

        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };

        public static int NameToLayer(string layerName) => Array.IndexOf(s_Names, layerName);

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }

        internal static void ResetNames()
        {
            Array.Clear(s_Names);
            s_Names[0] = "Default"; s_Names[1] = "TransparentFX"; s_Names[2] = "Ignore Raycast"; s_Names[4] = "Water"; s_Names[5] = "UI";
        }

        static LayerMask() => ResetNames();
    }

    public static class PlayerPrefs
    {
        private static Dictionary<string, float> s_Floats;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        private static Dictionary<string, float> Floats
        {
            get
            {
                if (s_Floats == null)
                    s_Floats = File.Exists(FilePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, float>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, float>();
                return s_Floats;
            }
        }

        public static float GetFloat(string key, float defaultValue = 0f) => Floats.TryGetValue(key, out float v) ? v : defaultValue;
        public static void SetFloat(string key, float value) => Floats[key] = value;

        /// <summary>
        /// Nothing reaches the file until Save is called; Unity also writes prefs by itself when
        /// the application quits, which this stub does not.
        /// </summary>
        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Floats));
        }

        internal static void Unload() => s_Floats = null;
    }

    /// <summary>Public fields only, as Unity's JsonUtility has them.</summary>
    public static class JsonUtility
    {
        /// <summary>
        /// Only public fields count here; Unity's JsonUtility also takes private fields marked
        /// SerializeField.
        /// </summary>
        private static readonly JsonSerializerOptions s_Options = new JsonSerializerOptions
        {
            IncludeFields = true,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver
            {
                Modifiers =
                {
                    ti =>
                    {
                        for (int i = ti.Properties.Count - 1; i >= 0; i--)
                            if (ti.Properties[i].AttributeProvider is PropertyInfo) ti.Properties.RemoveAt(i);
                    }
                }
            }
        };

        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), s_Options);
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, s_Options);
    }
}
