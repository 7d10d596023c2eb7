// Stand-in for UnityEngine's Debug, Application, PlayerPrefs, Resources, TextAsset, QualitySettings,
// JsonUtility, attributes, UnityException, and the Events/Serialization/Assertions namespaces (Unity does
// not run here). Logs go to Engine.Log; PlayerPrefs live in a JSON file under persistentDataPath.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public class Debug
    {
        static readonly object s_lock = new object();
        /// <summary>
        /// Only LogException passes a stack trace to logMessageReceived. Every other message gets
        /// an empty string here, where Unity normally supplies the caller's stack.
        /// </summary>
        static void Write(LogType type, string message, string stack)
        {
            lock (s_lock) Engine.Log?.WriteLine("[" + type + "] " + message);
            Application.Raise(message, stack, type);
        }
        static string Str(object o) => o?.ToString() ?? "Null";
        public static void Log(object message) => Write(LogType.Log, Str(message), "");
        /// <summary>
        /// The context argument is ignored here. In Unity it ties the message to that object in the
        /// Editor.
        /// </summary>
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => Write(LogType.Warning, Str(message), "");
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Write(LogType.Error, Str(message), "");
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message + "\n" + exception.StackTrace, exception.StackTrace ?? "");
        public static void LogException(Exception exception, Object context) => LogException(exception);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
    }

    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static void Raise(string c, string s, LogType t) => logMessageReceived?.Invoke(c, s, t);

        // PUZZLES_DATA if set, else ./data; made on demand.
        public static string persistentDataPath
        {
            get
            {
                var p = Environment.GetEnvironmentVariable("PUZZLES_DATA");
                if (string.IsNullOrEmpty(p)) p = Path.Combine(Directory.GetCurrentDirectory(), "data");
                Directory.CreateDirectory(p);
                return p;
            }
        }
        /// <summary>
        /// This is always true here, while in the Unity Editor it is false outside Play mode.
        /// </summary>
        public static bool isPlaying => true;
        public static int targetFrameRate { get; set; } = -1;
        public static NetworkReachability internetReachability => Engine.InternetReachability;
        /// <summary>
        /// The URL is only written to Engine.Log. Nothing is opened, whereas Unity hands the URL to
        /// the system browser.
        /// </summary>
        public static void OpenURL(string url) => Engine.Log?.WriteLine("[OpenURL] " + url);
        public static void Quit() => Engine.QuitRequested = true;
    }

    public class PlayerPrefs
    {
        internal static Dictionary<string, string[]> s_data;
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
        static Dictionary<string, string[]> Data
        {
            get
            {
                if (s_data == null)
                    s_data = File.Exists(FilePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, string[]>();
                return s_data;
            }
        }
        static string Get(string key, string kind) => key != null && Data.TryGetValue(key, out var v) && v[0] == kind ? v[1] : null;
        public static void SetInt(string key, int value) => Data[key] = new[] { "int", value.ToString(CultureInfo.InvariantCulture) };
        public static void SetFloat(string key, float value) => Data[key] = new[] { "float", value.ToString("R", CultureInfo.InvariantCulture) };
        public static void SetString(string key, string value) => Data[key] = new[] { "string", value };
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => Get(key, "int") is string s ? int.Parse(s, CultureInfo.InvariantCulture) : defaultValue;
        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue) => Get(key, "float") is string s ? float.Parse(s, CultureInfo.InvariantCulture) : defaultValue;
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => Get(key, "string") ?? defaultValue;
        public static bool HasKey(string key) => Data.ContainsKey(key);
        /// <summary>
        /// The JSON file is written only by this method. Unity also saves PlayerPrefs on its own
        /// when the application quits.
        /// </summary>
        public static void Save() => File.WriteAllText(FilePath, JsonSerializer.Serialize(Data));
    }

    public class TextAsset : Object
    {
        readonly string m_text;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_text = text ?? ""; }
        public string text => m_text;
    }

    // Assets are blank placeholders made on first load (Engine.ResourceBuilders may supply them).
    public sealed class Resources
    {
        internal static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>();
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path) => Load(path, typeof(Object));
        public static Object Load(string path, Type systemTypeInstance)
        {
            var key = path + "|" + systemTypeInstance.FullName;
            if (!s_cache.TryGetValue(key, out var o) || o == null)
            {
                var n = path.Substring(path.LastIndexOf('/') + 1);
                if (Engine.ResourceBuilders.TryGetValue(path, out var build)) o = build();
                else if (systemTypeInstance == typeof(GameObject) || systemTypeInstance == typeof(Object)) o = Engine.NewPrefab(n);
                else if (typeof(Component).IsAssignableFrom(systemTypeInstance)) o = Engine.NewPrefab(n).AddComponent(systemTypeInstance);
                else
                {
                    try { o = Activator.CreateInstance(systemTypeInstance, true) as Object; } catch (Exception) { o = null; }
                    if (o != null) o.name = n;
                }
                if (o is GameObject go && typeof(Component).IsAssignableFrom(systemTypeInstance)) o = go.GetComponent(systemTypeInstance);
                s_cache[key] = o;
            }
            return systemTypeInstance.IsInstanceOfType(o) ? o : null;
        }
        /// <summary>
        /// Nothing is freed and s_cache is left as it is; the returned operation is already
        /// finished. Unity unloads assets that nothing references and completes asynchronously.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Finish(); return op; }
    }

    public sealed class QualitySettings : Object
    {
        /// <summary>
        /// This is a fixed list of six names, where Unity returns the quality levels set up in the
        /// project.
        /// </summary>
        public static string[] names => new[] { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        // Nothing is drawn here, so the level is not kept.
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { }
    }

    public class UnityException : SystemException
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
        public UnityException(string message, Exception innerException) : base(message, innerException) { }
    }

    // Same fields as Unity's serializer; Object references and unknown members are left out.
    public static class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var ms = new MemoryStream();
            using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Indented = prettyPrint }))
                WriteObject(w, obj, 0);
            return Encoding.UTF8.GetString(ms.ToArray());
        }
        static void WriteObject(Utf8JsonWriter w, object o, int depth)
        {
            w.WriteStartObject();
            foreach (var f in Serializer.Fields(o.GetType()))
            {
                if (typeof(Object).IsAssignableFrom(f.FieldType)) continue;
                w.WritePropertyName(f.Name);
                WriteValue(w, f.GetValue(o), f.FieldType, depth);
            }
            w.WriteEndObject();
        }
        static void WriteValue(Utf8JsonWriter w, object v, Type t, int depth)
        {
            if (t == typeof(string)) w.WriteStringValue((string)v ?? "");
            else if (t == typeof(bool)) w.WriteBooleanValue((bool)v);
            else if (t.IsEnum) w.WriteNumberValue(Convert.ToInt64(v));
            else if (t == typeof(float)) w.WriteNumberValue((float)v);
            else if (t == typeof(double)) w.WriteNumberValue((double)v);
            else if (t.IsPrimitive) w.WriteRawValue(Convert.ToString(v, CultureInfo.InvariantCulture));
            else if (t.IsArray || Serializer.IsList(t))
            {
                var et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                w.WriteStartArray();
                if (v != null) foreach (var e in (IEnumerable)v) WriteValue(w, e, et, depth + 1);
                w.WriteEndArray();
            }
            else if (v == null || depth > 10) { w.WriteStartObject(); w.WriteEndObject(); }
            else WriteObject(w, v, depth + 1);
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrWhiteSpace(json)) throw new ArgumentException("JSON parse error: The document is empty.");
            var o = Serializer.New(type);
            FromJsonOverwrite(json, o);
            return o;
        }
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            using var doc = JsonDocument.Parse(json);
            Fill(doc.RootElement, objectToOverwrite);
        }
        static void Fill(JsonElement e, object o)
        {
            if (e.ValueKind != JsonValueKind.Object) return;
            foreach (var f in Serializer.Fields(o.GetType()))
                if (e.TryGetProperty(f.Name, out var p) && !typeof(Object).IsAssignableFrom(f.FieldType))
                    try { f.SetValue(o, Read(p, f.FieldType)); } catch (Exception x) when (x is FormatException || x is InvalidOperationException || x is OverflowException) { }
        }
        static object Read(JsonElement e, Type t)
        {
            if (t == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
            if (t == typeof(bool)) return e.ValueKind == JsonValueKind.True || (e.ValueKind == JsonValueKind.Number && e.GetDouble() != 0);
            if (t.IsEnum) return Enum.ToObject(t, e.GetInt64());
            if (t.IsPrimitive) return Convert.ChangeType(e.GetDouble(), t, CultureInfo.InvariantCulture);
            if (t.IsArray || Serializer.IsList(t))
            {
                var et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                var l = new List<object>();
                if (e.ValueKind == JsonValueKind.Array) foreach (var x in e.EnumerateArray()) l.Add(Read(x, et));
                if (t.IsArray) { var a = Array.CreateInstance(et, l.Count); for (int i = 0; i < l.Count; i++) a.SetValue(l[i], i); return a; }
                var r = (IList)Activator.CreateInstance(t);
                foreach (var x in l) r.Add(x);
                return r;
            }
            var o = Serializer.New(t);
            Fill(e, o);
            return o;
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    public abstract class PropertyAttribute : Attribute { }
    public class HeaderAttribute : PropertyAttribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }
    public class TooltipAttribute : PropertyAttribute { public readonly string tooltip; public TooltipAttribute(string tooltip) { this.tooltip = tooltip; } }
    public sealed class ExecuteInEditMode : Attribute { }
    public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) : this(requiredComponent) { m_Type1 = requiredComponent2; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3)
            : this(requiredComponent, requiredComponent2) { m_Type2 = requiredComponent3; }
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class FormerlySerializedAsAttribute : Attribute
    {
        public string oldName { get; }
        public FormerlySerializedAsAttribute(string oldName) { this.oldName = oldName; }
    }
}

namespace UnityEngine.Assertions
{
    // Present so that `using UnityEngine.Assertions;` binds.
    public static class Assert
    {
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase { }

    // Listeners added at run time are not serialized, so a copy made by Instantiate starts empty.
    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        [NonSerialized] readonly List<UnityAction> m_Calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => m_Calls.Add(call);
        public void Invoke() { foreach (var c in m_Calls.ToArray()) c(); }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        [NonSerialized] readonly List<UnityAction<T0>> m_Calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => m_Calls.Add(call);
        public void Invoke(T0 arg0) { foreach (var c in m_Calls.ToArray()) c(arg0); }
    }
}
