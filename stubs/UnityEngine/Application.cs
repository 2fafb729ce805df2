// Stand-in for UnityEngine.Application, Resources, Input, Screen, LayerMask and Debug.
// Paths and names come from the start program; input, prefabs and layer names are fed by the host.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public static class Application
    {
        private static string s_PersistentDataPath;
        private static bool s_Quitting;
        private static bool s_QuitCancelled;

        /// <summary>
        /// The folder sits beside the running assembly. A Unity player keeps it inside its data
        /// folder instead.
        /// </summary>
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

        public static string persistentDataPath
        {
            get
            {
                // The default is LocalApplicationData/company/product, and the folder is created.
                // A Unity player on Windows uses the LocalLow folder instead.
                var path = s_PersistentDataPath ?? Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
                    companyName, productName);
                try
                {
                    Directory.CreateDirectory(path);
                }
                catch (Exception e)
                {
                    Debug.LogWarning($"persistentDataPath '{path}': {e.Message}");
                }
                return path;
            }
        }

        // Stand-in's own: points persistentDataPath elsewhere (tests, the host).
        public static void SetPersistentDataPath(string path) => s_PersistentDataPath = path;

        private static Assembly Entry => Assembly.GetEntryAssembly();

        public static string productName =>
            Entry?.GetCustomAttribute<AssemblyProductAttribute>()?.Product ?? Entry?.GetName().Name ?? "";

        public static string companyName => Entry?.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company ?? "DefaultCompany";

        public static string version
        {
            get
            {
                var info = Entry?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
                if (!string.IsNullOrEmpty(info)) return info.Split('+')[0];
                return Entry?.GetName().Version?.ToString() ?? "";
            }
        }

        public static SystemLanguage systemLanguage
        {
            get
            {
                var culture = CultureInfo.CurrentUICulture;
                var n = culture.Name;
                if (n.StartsWith("zh", StringComparison.OrdinalIgnoreCase))
                {
                    bool traditional = n.Contains("Hant") || n.EndsWith("TW") || n.EndsWith("HK") || n.EndsWith("MO");
                    return traditional ? SystemLanguage.ChineseTraditional : SystemLanguage.ChineseSimplified;
                }
                try
                {
                    var english = CultureInfo.GetCultureInfo(culture.TwoLetterISOLanguageName).EnglishName;
                    if (Enum.TryParse(english, out SystemLanguage language)) return language;
                }
                catch (CultureNotFoundException)
                {
                }
                // Any other language gives English here, where Unity reports
                // SystemLanguage.Unknown.
                return SystemLanguage.English;
            }
        }

        public static int targetFrameRate { get; set; } = -1;

        // Stand-in's own: set once a Quit was not cancelled; the host stops then.
        public static bool HasQuit { get; private set; }

        public static void Quit()
        {
            if (s_Quitting || HasQuit) return;
            s_Quitting = true;
            s_QuitCancelled = false;
            try
            {
                Engine.SendToAll("OnApplicationQuit");
            }
            finally
            {
                s_Quitting = false;
            }
            if (!s_QuitCancelled) HasQuit = true;
        }

        public static void CancelQuit()
        {
            if (s_Quitting) s_QuitCancelled = true;
        }

        // The browser is the host's: the address is printed.
        public static void OpenURL(string url) => Console.WriteLine("OpenURL: " + url);

        internal static void ResetState()
        {
            targetFrameRate = -1;
            HasQuit = false;
            s_Quitting = false;
            s_QuitCancelled = false;
        }
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Func<GameObject>> s_Builders = new Dictionary<string, Func<GameObject>>();
        private static readonly Dictionary<string, GameObject> s_Built = new Dictionary<string, GameObject>();

        // Stand-in's own: a prefab the host builds on first Load, in asset mode (no scene, no messages).
        public static void RegisterPrefab(string name, Func<GameObject> build)
        {
            s_Builders[name] = build;
            s_Built.Remove(name);
        }

        public static Object Load(string path)
        {
            if (s_Built.TryGetValue(path, out var built) && built != null) return built;
            if (!s_Builders.TryGetValue(path, out var build)) return null;
            Engine.EnsureContext();
            Engine.s_AssetDepth++;
            try
            {
                built = build();
            }
            finally
            {
                Engine.s_AssetDepth--;
            }
            s_Built[path] = built;
            return built;
        }

        public static AsyncOperation UnloadUnusedAssets() => SceneManagement.SceneManager.CompleteAtEndOfFrame();

        internal static void ResetState() => s_Built.Clear();
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> s_Keys = new HashSet<KeyCode>();
        private static readonly HashSet<int> s_Buttons = new HashSet<int>();
        private static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();

        public static bool GetKey(KeyCode key) => s_Keys.Contains(key);

        public static bool GetMouseButton(int button) => s_Buttons.Contains(button);

        /// <summary>
        /// An axis the host never set gives 0 here. Unity throws an ArgumentException for an axis
        /// name that is not set up in the input settings.
        /// </summary>
        public static float GetAxis(string axisName) => s_Axes.TryGetValue(axisName, out var v) ? v : 0f;

        // Stand-in's own: the host's input. Values stay until the host changes them.
        public static void SetKey(KeyCode key, bool down)
        {
            if (down) s_Keys.Add(key);
            else s_Keys.Remove(key);
        }

        public static void SetMouseButton(int button, bool down)
        {
            if (down) s_Buttons.Add(button);
            else s_Buttons.Remove(button);
        }

        public static void SetAxis(string name, float value) => s_Axes[name] = value;

        internal static void ResetState()
        {
            s_Keys.Clear();
            s_Buttons.Clear();
            s_Axes.Clear();
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Width and height stay at 1920 by 1080 here, while Unity reports the size of the actual
        /// window.
        /// </summary>
        public static int width { get; private set; } = 1920;

        public static int height { get; private set; } = 1080;
    }

    public struct LayerMask
    {
        private static readonly string[] s_Names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };
        private static readonly string[] s_Layers = new string[32];

        static LayerMask()
        {
            Array.Copy(s_Names, s_Layers, s_Names.Length);
        }

        // Stand-in's own: a layer name of the project settings.
        public static void RegisterLayer(int index, string name)
        {
            if (index < 0 || index >= 32) throw new ArgumentOutOfRangeException(nameof(index));
            s_Layers[index] = name;
        }

        public static int NameToLayer(string layerName) => layerName == null ? -1 : Array.IndexOf(s_Layers, layerName);
    }

    public static class Debug
    {
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);

        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);

        public static void LogException(Exception exception) => Engine.LogException(exception);
    }
}
