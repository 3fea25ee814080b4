// Stand-in for the Unity engine's application services: Application, Screen, PlayerPrefs,
// Resources, Debug, Time, Input, Cursor, GUI, GUIUtility, SystemInfo, WWW and JsonUtility
// (not the real engine; nothing is rendered).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using TMPro;

namespace UnityEngine
{
    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English,
        Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian,
        Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian,
        SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese,
        ChineseSimplified, ChineseTraditional, Unknown
    }

    public enum RuntimePlatform
    {
        OSXPlayer = 1,
        WindowsPlayer = 2,
        LinuxPlayer = 13,
    }

    public enum OperatingSystemFamily
    {
        Other, MacOSX, Windows, Linux
    }

    public static class Application
    {
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>Env JALVEVAN_DATA_DIR if set, else &lt;user data folder&gt;/Jalvevan; created on demand.</summary>
        public static string persistentDataPath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("JALVEVAN_DATA_DIR");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData,
                                                                 Environment.SpecialFolderOption.Create), "Jalvevan");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        /// <summary>
        /// These are fixed values in this stub, whereas Unity reports the version and product name
        /// from the player settings.
        /// </summary>
        public static string version { get { return "1.0"; } }
        public static string productName { get { return "Jalvevan"; } }
        public static string unityVersion { get { return "engine stand-in"; } }

        public static RuntimePlatform platform
        {
            get
            {
                if (OperatingSystem.IsWindows()) return RuntimePlatform.WindowsPlayer;
                if (OperatingSystem.IsMacOS()) return RuntimePlatform.OSXPlayer;
                return RuntimePlatform.LinuxPlayer;
            }
        }

        /// <summary>Prints the URL instead of opening it.</summary>
        public static void OpenURL(string url)
        {
            Console.WriteLine("OpenURL " + url);
        }

        /// <summary>The language of the process's UI culture.</summary>
        public static SystemLanguage systemLanguage
        {
            get
            {
                CultureInfo c = CultureInfo.CurrentUICulture;
                // Only the codes below are mapped, so a Czech or Danish culture gives Unknown
                // here, whereas Unity would return Czech or Danish.
                switch (c.TwoLetterISOLanguageName)
                {
                    case "ar": return SystemLanguage.Arabic;
                    case "de": return SystemLanguage.German;
                    case "en": return SystemLanguage.English;
                    case "es": return SystemLanguage.Spanish;
                    case "fr": return SystemLanguage.French;
                    case "id": return SystemLanguage.Indonesian;
                    case "it": return SystemLanguage.Italian;
                    case "ja": return SystemLanguage.Japanese;
                    case "ko": return SystemLanguage.Korean;
                    case "nl": return SystemLanguage.Dutch;
                    case "pl": return SystemLanguage.Polish;
                    case "pt": return SystemLanguage.Portuguese;
                    case "ru": return SystemLanguage.Russian;
                    case "sv": return SystemLanguage.Swedish;
                    case "th": return SystemLanguage.Thai;
                    case "zh":
                        string n = c.Name;
                        if (n.Contains("Hant") || n.EndsWith("TW") || n.EndsWith("HK") || n.EndsWith("MO"))
                            return SystemLanguage.ChineseTraditional;
                        if (n.Contains("Hans") || n.EndsWith("CN") || n.EndsWith("SG"))
                            return SystemLanguage.ChineseSimplified;
                        return SystemLanguage.Chinese;
                    default: return SystemLanguage.Unknown;
                }
            }
        }
    }

    public struct Resolution
    {
        public int width;
        public int height;

        public override string ToString()
        {
            return width + " x " + height;
        }
    }

    /// <summary>A 1920x1080 monitor; the window size is what SetResolution last asked for.</summary>
    public static class Screen
    {
        static int h = 1080;

        public static Resolution currentResolution { get { return new Resolution { width = 1920, height = 1080 }; } }
        public static int height { get { return h; } }
        public static bool fullScreen { get; set; }

        /// <summary>Prints what it was asked and takes it as the window size.</summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Console.WriteLine("SetResolution " + width + "x" + height + " fullscreen=" + fullscreen);
            // The new height applies at once here, whereas Unity applies a resolution change when
            // the current frame is finished.
            h = height;
            fullScreen = fullscreen;
        }
    }

    /// <summary>String preferences kept in playerprefs.json under Application.persistentDataPath.</summary>
    public static class PlayerPrefs
    {
        static readonly object sync = new object();
        static Dictionary<string, string> values;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }

        static Dictionary<string, string> Values
        {
            get
            {
                if (values == null) values = Load();
                return values;
            }
        }

        static Dictionary<string, string> Load()
        {
            try
            {
                if (File.Exists(FilePath))
                    return JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath))
                           ?? new Dictionary<string, string>();
            }
            catch (Exception e)
            {
                Debug.LogWarning("PlayerPrefs: could not read " + FilePath + ": " + e.Message);
            }
            return new Dictionary<string, string>();
        }

        static void Write()
        {
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values, Formatting.Indented));
        }

        /// <summary>"" when the key is missing.</summary>
        public static string GetString(string key)
        {
            return GetString(key, "");
        }

        public static string GetString(string key, string defaultValue)
        {
            lock (sync) return Values.TryGetValue(key, out var v) ? v : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            lock (sync)
            {
                Values[key] = value ?? "";
                // The file is rewritten on every change, whereas Unity writes preferences to disk
                // on Save or on quit.
                Write();
            }
        }

        public static void DeleteKey(string key)
        {
            lock (sync)
            {
                Values.Remove(key);
                Write();
            }
        }

        public static void DeleteAll()
        {
            lock (sync)
            {
                Values.Clear();
                Write();
            }
        }

        public static void Save()
        {
            lock (sync) Write();
        }

        internal static void Reload()
        {
            lock (sync) values = null;
        }
    }

    /// <summary>
    /// Text files from &lt;output&gt;/Assets/Resources, prefab templates the host registered, and
    /// blank placeholders for fonts and art.
    /// </summary>
    public static class Resources
    {
        static readonly Dictionary<string, Object> placeholders = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        public static Object Load(string path)
        {
            return (Object)EngineHost.GetPrefab(path) ?? LoadText(path);
        }

        static Object Load(string path, Type type)
        {
            if (type == typeof(TextAsset)) return LoadText(path);
            if (type == typeof(GameObject)) return EngineHost.GetPrefab(path);
            // A font, sprite, texture or material path always yields a blank placeholder here,
            // even when no such asset exists, whereas Unity returns null.
            if (type == typeof(TMP_FontAsset) || type == typeof(Sprite) || type == typeof(Texture2D) || type == typeof(Material))
            {
                lock (placeholders)
                {
                    string key = type.Name + ":" + EngineHost.NormalizePath(path);
                    if (!placeholders.TryGetValue(key, out var asset) || !asset)
                    {
                        asset = (Object)Activator.CreateInstance(type);
                        asset.name = Path.GetFileName(EngineHost.NormalizePath(path));
                        placeholders[key] = asset;
                    }
                    return asset;
                }
            }
            // Any other asset type gives null in this stub, even where Unity would load an
            // existing asset of that type.
            return null;
        }

        static TextAsset LoadText(string path)
        {
            // Only a .txt file is found here, whereas Unity also loads text assets stored as
            // .json, .csv, .bytes and other text extensions.
            string file = Path.Combine(AppContext.BaseDirectory, "Assets", "Resources", EngineHost.NormalizePath(path) + ".txt");
            if (!File.Exists(file)) return null;
            return new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(EngineHost.NormalizePath(path)) };
        }
    }

    /// <summary>Log calls write one line to standard output.</summary>
    public static class Debug
    {
        /// <summary>Always a development build.</summary>
        public static bool isDebugBuild { get { return true; } }

        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + message);
        }

        public static void LogException(Exception exception)
        {
            Console.WriteLine("Exception: " + exception);
        }
    }

    public static class Time
    {
        static float dt;
        static int frames;

        /// <summary>Length of the current frame in seconds.</summary>
        public static float deltaTime { get { return dt; } }
        internal static int frameCount { get { return frames; } }

        internal static void BeginFrame(float deltaTime)
        {
            dt = deltaTime;
            frames++;
        }

        internal static void ResetState()
        {
            dt = 0;
            frames = 0;
        }
    }

    public enum KeyCode
    {
        None = 0,
        Return = 13,
        Escape = 27,
        Space = 32,
        F12 = 293,
    }

    /// <summary>Input the host simulates: a mouse position and key presses.</summary>
    public static class Input
    {
        static readonly object sync = new object();
        static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; internal set; }

        /// <summary>True during the frame after EngineHost.PressKey(key).</summary>
        public static bool GetKeyDown(KeyCode key)
        {
            lock (sync) return down.Contains(key);
        }

        internal static void Press(KeyCode key)
        {
            lock (sync) pressed.Add(key);
        }

        internal static void BeginFrame()
        {
            lock (sync)
            {
                down.Clear();
                down.UnionWith(pressed);
                pressed.Clear();
            }
        }

        internal static void EndFrame()
        {
            lock (sync) down.Clear();
        }

        internal static void ResetState()
        {
            lock (sync)
            {
                pressed.Clear();
                down.Clear();
            }
            mousePosition = Vector3.zero;
        }
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    public static class GUI
    {
        static string lastDraw;
        static int lastDrawFrame = -1;

        /// <summary>Prints what it was asked to draw (a repeat of the previous frame's draw is not printed again).</summary>
        public static void DrawTexture(Rect position, Texture texture)
        {
            string what = "DrawTexture " + position + " " + (texture ? texture.name : "null");
            if (what != lastDraw || Time.frameCount > lastDrawFrame + 1)
                Console.WriteLine(what);
            lastDraw = what;
            lastDrawFrame = Time.frameCount;
        }
    }

    public static class GUIUtility
    {
        static string copyBuffer = "";

        /// <summary>The clipboard: a plain string, printed when set.</summary>
        public static string systemCopyBuffer
        {
            get { return copyBuffer; }
            set
            {
                copyBuffer = value ?? "";
                Console.WriteLine("Clipboard: " + copyBuffer);
            }
        }

        internal static void ResetState()
        {
            copyBuffer = "";
        }
    }

    /// <summary>Facts about this machine, from the runtime.</summary>
    public static class SystemInfo
    {
        public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }

        public static OperatingSystemFamily operatingSystemFamily
        {
            get
            {
                if (OperatingSystem.IsWindows()) return OperatingSystemFamily.Windows;
                if (OperatingSystem.IsMacOS()) return OperatingSystemFamily.MacOSX;
                if (OperatingSystem.IsLinux()) return OperatingSystemFamily.Linux;
                return OperatingSystemFamily.Other;
            }
        }

        public static string deviceModel { get { return "PC (" + RuntimeInformation.OSArchitecture + ")"; } }
        /// <summary>A stable hex id derived from the machine and user names.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
                return Convert.ToHexString(hash).ToLowerInvariant();
            }
        }

        public static string processorType { get { return RuntimeInformation.ProcessArchitecture.ToString(); } }
        /// <summary>Megabytes.</summary>
        public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
    }

    public static class WWW
    {
        /// <summary>Form URL encoding: '+' for spaces, %XX for the rest.</summary>
        public static string EscapeURL(string s)
        {
            return System.Net.WebUtility.UrlEncode(s);
        }
    }

    /// <summary>JSON over public fields and [SerializeField] private fields (no properties).</summary>
    public static class JsonUtility
    {
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings { ContractResolver = new FieldResolver() };

        public static string ToJson(object obj)
        {
            if (obj == null) return "";
            return JsonConvert.SerializeObject(obj, settings);
        }

        public static T FromJson<T>(string json)
        {
            // Newtonsoft also accepts a top-level array or primitive here, whereas Unity's
            // JsonUtility handles only objects.
            return JsonConvert.DeserializeObject<T>(json, settings);
        }

        sealed class FieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var members = new List<MemberInfo>();
                for (Type t = objectType; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        // Backing fields are skipped, so an auto-property marked [field:
                        // SerializeField] is not written, though Unity serializes it.
                        if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.Name.Contains("k__BackingField")) continue;
                        if (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) members.Add(f);
                    }
                }
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = true;
                p.Writable = true;
                return p;
            }
        }
    }
}
