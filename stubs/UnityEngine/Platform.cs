// Stand-in for Unity's engine: Application, Screen, SystemInfo, PlayerPrefs, Debug, Input, the keyboard and WWW on an Android-like device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;

namespace UnityEngine
{
    public static class Application
    {
        /// <summary>The device's storage folder: DOMINO_DATA, else a folder under the user's home.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("DOMINO_DATA");
                if (string.IsNullOrEmpty(path)) path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".domino-device");
                Directory.CreateDirectory(path);
                return path;
            }
        }
        /// <summary>
        /// Unlike Unity, which reports the device it runs on, this stub gives fixed answers for the
        /// platform, the play state, the version, the bundle, the language and the reachability.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static bool isPlaying { get { return true; } }
        public static int targetFrameRate = 60;
        public static string unityVersion { get { return "5.6.0f3"; } }
        public static string bundleIdentifier { get { return "com.example.dominoes"; } }
        public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
        public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }

        /// <summary>
        /// Unlike Unity, which opens the URL in the device's browser, this stub opens nothing and
        /// only passes a line to Handset.Show.
        /// </summary>
        public static void OpenURL(string url) { Handset.Show("open url " + url); }
        public static void ExternalCall(string functionName, params object[] args)
        {
            Handset.Show("external call " + functionName + "(" + string.Join(", ", args.Select(a => a == null ? "null" : a.ToString())) + ")");
        }
        public static void Quit() { Engine.Quit(); }
        public static AsyncOperation LoadLevelAsync(int index) { return AsyncOperation.LoadScene(index); }
    }

    public static class Screen
    {
        public static int width { get { return 640; } }
        /// <summary>
        /// Unlike Unity, where Screen.height is the display's height whether or not the on-screen
        /// keyboard shows, this stub takes Handset.KeyboardHeight off a fixed 1136.
        /// </summary>
        public static int height { get { return 1136 - Handset.KeyboardHeight; } }
        public static float dpi { get { return 326f; } }
    }

    public static class SystemInfo
    {
        /// <summary>Made once and kept in the device's storage folder.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                string file = Path.Combine(Application.persistentDataPath, "device-id");
                if (!File.Exists(file)) File.WriteAllText(file, Guid.NewGuid().ToString("N"));
                return File.ReadAllText(file).Trim();
            }
        }
        public static string deviceModel { get { return "Stand-in Phone"; } }
        public static string operatingSystem { get { return "Android OS 7.0 / API-24"; } }
    }

    /// <summary>Preferences kept in a JSON file in the device's storage folder, written on every change.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }

        static Dictionary<string, object> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, object>();
                if (File.Exists(FilePath))
                    using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(FilePath)))
                        foreach (JsonProperty p in doc.RootElement.EnumerateObject())
                        {
                            JsonElement v = p.Value.GetProperty("v");
                            string kind = p.Value.GetProperty("t").GetString();
                            values[p.Name] = kind == "i" ? (object)v.GetInt32() : kind == "f" ? (object)v.GetSingle() : v.GetString();
                        }
                return values;
            }
        }

        /// <summary>
        /// Unity keeps changes in memory until Save or a normal quit, but this stub rewrites the
        /// whole JSON file on every Set.
        /// </summary>
        static void Set(string key, object value) { Values[key] = value; Save(); }
        public static void Save()
        {
            var doc = Values.ToDictionary(p => p.Key, p => new Dictionary<string, object> { { "t", p.Value is int ? "i" : p.Value is float ? "f" : "s" }, { "v", p.Value } });
            File.WriteAllText(FilePath, JsonSerializer.Serialize(doc));
        }
        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value ?? ""); }
        public static int GetInt(string key, int defaultValue = 0) { object v; return Values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue; }
        public static float GetFloat(string key, float defaultValue = 0f) { object v; return Values.TryGetValue(key, out v) && v is float ? (float)v : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { object v; return Values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue; }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
    }

    /// <summary>Logs go to Player.log in the device's storage folder; errors also to standard error.</summary>
    public static class Debug
    {
        static readonly object gate = new object();
        static void Write(string kind, object message, bool toConsole)
        {
            string line = DateTime.Now.ToString("HH:mm:ss.fff") + " " + kind + " " + message;
            lock (gate) File.AppendAllText(Path.Combine(Application.persistentDataPath, "Player.log"), line + Environment.NewLine);
            if (toConsole) Console.Error.WriteLine(line);
        }
        public static void Log(object message) { Write("Log", message, false); }
        public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
        public static void LogWarning(object message) { Write("Warning", message, false); }
        public static void LogError(object message) { Write("Error", message, true); }
        public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }
        public static void LogException(Exception e) { Write("Exception", e, true); }
    }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public Vector2 deltaPosition;
        public float deltaTime;
        public int tapCount;
        public TouchPhase phase;
    }

    /// <summary>Touch and key state as the device stand-in sets it for the current frame.</summary>
    public static class Input
    {
        internal static Touch? touch;
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> keysNext = new HashSet<KeyCode>();
        public static string inputString { get; internal set; }
        /// <summary>
        /// Unity reports every finger on the screen, but this stub holds at most one touch. The
        /// mouse position below is that touch's position, or zero when there is none.
        /// </summary>
        public static Touch[] touches { get { return touch.HasValue ? new[] { touch.Value } : new Touch[0]; } }
        public static int touchCount { get { return touch.HasValue ? 1 : 0; } }
        public static Vector3 mousePosition { get { return touch.HasValue ? (Vector3)touch.Value.position : Vector3.zero; } }
        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
        internal static void BeginFrame()
        {
            keysDown.Clear();
            foreach (KeyCode k in keysNext) keysDown.Add(k);
            keysNext.Clear();
            Handset.BeginFrame();
        }
        internal static void EndFrame() { inputString = ""; }
    }

    public enum TouchPhase { Began, Moved, Ended }
    public enum KeyCode { Escape = 27 }
    public enum TouchScreenKeyboardType { Default }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum RuntimePlatform { OSXEditor = 0, OSXWebPlayer = 3, WindowsWebPlayer = 5, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, WebGLPlayer = 17 }
    public enum SystemLanguage { English = 10 }

    /// <summary>The on-screen keyboard; the device's typed `type` line fills it and presses Done.</summary>
    public class TouchScreenKeyboard
    {
        public static bool hideInput;
        internal static TouchScreenKeyboard Current;
        public string text;
        public bool done;
        public bool active = true;

        /// <summary>
        /// Unity applies the keyboard type, autocorrection, multiline, secure, alert and
        /// placeholder arguments, but this stub ignores them all and keeps only the text.
        /// </summary>
        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType type = TouchScreenKeyboardType.Default, bool autocorrection = true, bool multiline = false, bool secure = false, bool alert = false, string placeholder = "")
        {
            Current = new TouchScreenKeyboard { text = text ?? "" };
            return Current;
        }
    }

    /// <summary>An HTTP GET or POST through HttpClient; done when the reply has arrived.</summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient client = new HttpClient();
        volatile bool finished;
        public string url { get; private set; }
        public string error { get; private set; }
        public byte[] bytes { get; private set; }
        public string text { get { return bytes == null ? "" : System.Text.Encoding.UTF8.GetString(bytes); } }
        public Dictionary<string, string> responseHeaders { get; private set; }
        public override bool keepWaiting { get { return !finished; } }
        public Texture2D texture
        {
            get { var t = new Texture2D(2, 2); t.LoadImage(bytes); return t; }
        }

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            responseHeaders = new Dictionary<string, string>();
            var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
            if (postData != null) request.Content = new ByteArrayContent(postData);
            if (headers != null)
                foreach (var h in headers)
                    if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null)
                        request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
            client.SendAsync(request).ContinueWith(task =>
            {
                try
                {
                    HttpResponseMessage response = task.Result;
                    bytes = response.Content.ReadAsByteArrayAsync().Result;
                    foreach (var h in response.Headers.Concat(response.Content.Headers)) responseHeaders[h.Key.ToUpperInvariant()] = string.Join(",", h.Value);
                    if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
                catch (Exception e) { error = e.GetBaseException().Message; }
                finished = true;
            });
        }
        /// <summary>
        /// Unlike Unity, where Dispose aborts an unfinished download, this stub does nothing here
        /// and the request still runs to its end.
        /// </summary>
        public void Dispose() { }
        public static string EscapeURL(string s) { return s == null ? null : Uri.EscapeDataString(s).Replace("%20", "+"); }
    }

    public static class Network
    {
        public static NetworkPlayer player { get { return new NetworkPlayer(); } }
    }
    public struct NetworkPlayer
    {
        /// <summary>
        /// Unlike Unity, which gives the machine's own local address, this stub always gives the
        /// loopback address.
        /// </summary>
        public string ipAddress { get { return "127.0.0.1"; } }
    }
}

