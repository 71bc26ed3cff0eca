// Stand-in for Unity's runtime services: Time, Input/Touch, Screen, Application, Debug, SystemInfo, PlayerPrefs
// (a file under persistentDataPath), JsonUtility (System.Text.Json over public and [SerializeField] fields),
// Resources, WWW (jar:file:// paths read from StreamingAssets), RemoteSettings (no server: defaults), GUI,
// AsyncOperation and SceneManagement.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public static class Time
    {
        public static float time => (float)Engine.time;
        public static float deltaTime => Engine.FrameStep;
        public static int frameCount => Engine.frameCount;
    }

    public enum TouchPhase { Began, Moved, Ended, Canceled }
    public struct Touch
    {
        public int fingerId;
        public Vector2 position, deltaPosition;
        public TouchPhase phase;
    }
    public enum KeyCode { None, Escape }

    public static class Input
    {
        internal static Touch[] current = new Touch[0];
        internal static KeyCode key;
        public static Touch[] touches => current;
        public static int touchCount => current.Length;
        public static Vector3 mousePosition { get; internal set; }
        /// <summary>
        /// True whenever the stored key equals k, for as long as it stays set; Unity's GetKeyDown
        /// is true only in the frame the key goes down.
        /// </summary>
        public static bool GetKeyDown(KeyCode k) => key == k;
    }

    public static class Screen
    {
        /// <summary>
        /// Plain settable fields that start at 750 by 1334 and change only when code assigns them;
        /// in Unity they are read-only and report the real screen.
        /// </summary>
        public static int width = 750, height = 1334;
    }

    public enum SystemLanguage { English, French, German, Italian, Japanese, Korean, Portuguese, Russian, Spanish, Thai, Vietnamese, ChineseSimplified, ChineseTraditional }

    public static class Application
    {
        public static string persistentDataPath { get; internal set; } = Path.GetTempPath();
        public static string dataPath = Path.Combine(AppContext.BaseDirectory, "Assets");
        public static SystemLanguage systemLanguage = SystemLanguage.English;
        public static int targetFrameRate;
        public static string identifier = "com.example.parade";
        /// <summary>
        /// Only records the URL; Unity opens it in a browser.
        /// </summary>
        public static void OpenURL(string url) => Engine.Record("OpenURL: " + url);
        public static void Quit() { Engine.Record("Application.Quit"); Engine.QuitRequested = true; }
    }

    public static class SystemInfo
    {
        public static string deviceModel = "Stand-in phone";
        public static string operatingSystem = "Android (stand-in)";
    }

    public static class Debug
    {
        public static bool isDebugBuild = false;
        public static void Log(object m) => Engine.Record("Log: " + m);
        public static void LogWarning(object m) => Engine.Record("Warning: " + m);
        public static void LogError(object m) => Engine.Record("Error: " + m);
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, int> ints;
        static string loadedFrom;
        static string File => Path.Combine(Application.persistentDataPath, "playerprefs.json");
        static Dictionary<string, int> Data
        {
            get
            {
                if (loadedFrom != Application.persistentDataPath)
                {
                    loadedFrom = Application.persistentDataPath;
                    ints = System.IO.File.Exists(File) ? JsonSerializer.Deserialize<Dictionary<string, int>>(System.IO.File.ReadAllText(File)) : new Dictionary<string, int>();
                }
                return ints;
            }
        }
        public static int GetInt(string key, int defaultValue = 0) => Data.TryGetValue(key, out var v) ? v : defaultValue;
        /// <summary>
        /// Writes the whole file on every SetInt; Unity keeps changes in memory until Save or quit.
        /// </summary>
        public static void SetInt(string key, int value) { Data[key] = value; Save(); }
        public static bool HasKey(string key) => Data.ContainsKey(key);
        public static void Save() => System.IO.File.WriteAllText(File, JsonSerializer.Serialize(Data));
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };
        static IEnumerable<FieldInfo> Fields(Type t) => t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsNotSerialized);
        static bool Plain(Type t) => t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType;

        public static string ToJson(object obj) => ToNode(obj)?.ToJsonString() ?? "{}";
        static JsonNode ToNode(object v)
        {
            if (v == null) return null;
            var t = v.GetType();
            if (Plain(t) && !(t.IsValueType && !t.IsPrimitive && !t.IsEnum && t.Namespace != null && t.Namespace.StartsWith("UnityEngine"))) return JsonSerializer.SerializeToNode(v, t, options);
            if (v is System.Collections.IList l) { var a = new JsonArray(); foreach (var e in l) a.Add(ToNode(e)); return a; }
            var o = new JsonObject();
            foreach (var f in Fields(t)) o[f.Name] = ToNode(f.GetValue(v));
            return o;
        }
        public static T FromJson<T>(string json) => (T)FromNode(JsonNode.Parse(json), typeof(T));
        static object FromNode(JsonNode n, Type t)
        {
            if (n == null) return t.IsValueType ? Activator.CreateInstance(t) : null;
            if (Plain(t) && !(t.IsValueType && !t.IsPrimitive && !t.IsEnum && t.Namespace != null && t.Namespace.StartsWith("UnityEngine"))) return n.Deserialize(t, options);
            if (t.IsArray)
            {
                var a = n.AsArray();
                var r = Array.CreateInstance(t.GetElementType(), a.Count);
                for (int i = 0; i < a.Count; i++) r.SetValue(FromNode(a[i], t.GetElementType()), i);
                return r;
            }
            if (typeof(System.Collections.IList).IsAssignableFrom(t))
            {
                var l = (System.Collections.IList)Activator.CreateInstance(t);
                foreach (var e in n.AsArray()) l.Add(FromNode(e, t.GetGenericArguments()[0]));
                return l;
            }
            var obj = Activator.CreateInstance(t, true);
            var jo = n.AsObject();
            foreach (var f in Fields(t)) if (jo.TryGetPropertyValue(f.Name, out var fv)) f.SetValue(obj, FromNode(fv, f.FieldType));
            return obj;
        }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
        /// エンジンに絵も音もないので、パスの名前を持つ白紙のアセットを返す
        public static Object Load(string path)
        {
            // Every path yields an asset, so Load never returns null here; Unity returns null when
            // nothing exists at the path.
            if (!loaded.TryGetValue(path, out var o) || o.destroyed)
                loaded[path] = o = Engine.MakePrefab(new GameObject(path));
            return o;
        }
    }

    public class AsyncOperation
    {
        public bool allowSceneActivation = true;
        public float progress { get; internal set; }
        public bool isDone { get; internal set; }
        internal int scene;
        // 読み込みは数フレームで 0.9 まで進み、許可されればシーンを切り替える
        internal void Advance()
        {
            if (progress < 0.9f) { progress = Mathf.Min(0.9f, progress + 0.3f); return; }
            if (!allowSceneActivation) return;
            progress = 1; isDone = true; Engine.loading = null;
            Engine.RequestScene(scene);
        }
    }

    public class WWW : IDisposable
    {
        public string text { get; private set; }
        /// <summary>
        /// Always true because the constructor reads the file at once; Unity's WWW loads
        /// asynchronously, and a missing file gives empty text here rather than an error.
        /// </summary>
        public bool isDone => true;
        public void Dispose() { }
        public WWW(string url)
        {
            string path = url;
            const string jar = "jar:file://";
            if (path.StartsWith(jar))
            {
                path = path.Substring(jar.Length);
                int bang = path.IndexOf("!/assets/");
                if (bang >= 0) path = Path.Combine(path.Substring(0, bang), "StreamingAssets", path.Substring(bang + "!/assets/".Length));
            }
            else if (path.StartsWith("file://")) path = path.Substring("file://".Length);
            text = File.Exists(path) ? File.ReadAllText(path) : "";
        }
    }

    public static class RemoteSettings
    {
        public delegate void UpdatedEventHandler();
        public static event UpdatedEventHandler Updated;
        // リモートのサーバーはない: 与えられた既定値を返す
        public static int GetInt(string key, int defaultValue = 0) => defaultValue;
        public static float GetFloat(string key, float defaultValue = 0) => defaultValue;
    }

    public static class GUI
    {
        /// <summary>
        /// Empty body, so focus never moves here, unlike Unity.
        /// </summary>
        public static void FocusControl(string name) { }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(int index) => Engine.RequestScene(index);
        public static AsyncOperation LoadSceneAsync(int index)
        {
            var op = new AsyncOperation { scene = index };
            Engine.loading = op;
            return op;
        }
    }
}
