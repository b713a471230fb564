// Stand-in for the Unity engine: logging, the application, player prefs, resources, scene loading,
// events and the script attributes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine.Events;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        /// <summary>
        /// The context argument is ignored and the message only goes to the console and
        /// logMessageReceived; Unity uses the context to point at the object in the editor.
        /// </summary>
        public static void Log(object message, Object context = null) => Write(LogType.Log, message);
        public static void LogWarning(object message, Object context = null) => Write(LogType.Warning, message);
        public static void LogError(object message, Object context = null) => Write(LogType.Error, message);

        static void Write(LogType type, object message)
        {
            Console.WriteLine(type == LogType.Log ? $"{message}" : $"{type}: {message}");
            Application.RaiseLog($"{message}", type);
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event Action quitting;

        /// <summary>
        /// Listeners always get an empty stack trace here, where Unity passes the trace of the log
        /// call.
        /// </summary>
        internal static void RaiseLog(string message, LogType type) => logMessageReceived?.Invoke(message, "", type);
        /// <summary>
        /// Only raises quitting and leaves the process running; Unity closes the player.
        /// </summary>
        public static void Quit() => quitting?.Invoke();
    }

    // Kept between runs in a file of the user's, one "key<TAB>int|float<TAB>value" a line: read on
    // first use, written when a value is set.
    public static class PlayerPrefs
    {
        static readonly string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "unity3d",
            Assembly.GetEntryAssembly()?.GetName().Name ?? "Game", "prefs");
        static Dictionary<string, object> values;

        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Values.TryGetValue(key, out object v) && v is float f ? f : defaultValue;
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);

        static Dictionary<string, object> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, object>();
                if (File.Exists(file))
                    foreach (string[] line in File.ReadAllLines(file).Select(line => line.Split('\t')).Where(line => line.Length == 3))
                        values[line[0]] = line[1] == "int" ? int.Parse(line[2], CultureInfo.InvariantCulture) : (object)float.Parse(line[2], CultureInfo.InvariantCulture);
                return values;
            }
        }

        /// <summary>
        /// The whole file is rewritten on every set, where Unity keeps changes in memory until Save
        /// or quitting.
        /// </summary>
        static void Set(string key, object value)
        {
            Values[key] = value;
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllLines(file, values.Select(pair =>
                $"{pair.Key}\t{(pair.Value is int ? "int" : "float")}\t{Convert.ToString(pair.Value, CultureInfo.InvariantCulture)}"));
        }
    }

    public static class Resources
    {
        // Reads the Resources folder copied beside the build: shaders and WAV sounds.
        public static T Load<T>(string path) where T : Object
        {
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            if (typeof(T) == typeof(Shader) && File.Exists(file + ".shader"))
            {
                Match match = Regex.Match(File.ReadAllText(file + ".shader"), "Shader\\s+\"([^\"]+)\"");
                return match.Success ? (T)(Object)new Shader { name = match.Groups[1].Value } : null;
            }
            if (typeof(T) == typeof(AudioClip) && File.Exists(file + ".wav"))
                return (T)(Object)AudioClip.FromWav(Path.GetFileName(path), File.ReadAllBytes(file + ".wav"));
            return null;
        }

        public static T GetBuiltinResource<T>(string path) where T : Object, new() => new T { name = Path.GetFileNameWithoutExtension(path) };
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    /// <summary>
    /// The limits are discarded here; Unity keeps them in the attribute's min and max fields for
    /// the inspector.
    /// </summary>
    public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    public sealed class MinAttribute : Attribute { public MinAttribute(float min) { } }
    public sealed class TextAreaAttribute : Attribute { public TextAreaAttribute(int minLines, int maxLines) { } }
    public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
    public sealed class DisallowMultipleComponent : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent, Type requiredComponent2 = null, Type requiredComponent3 = null)
        {
            m_Type0 = requiredComponent;
            m_Type1 = requiredComponent2;
            m_Type2 = requiredComponent3;
        }
    }

    public sealed class DefaultExecutionOrder : Attribute
    {
        public int order { get; }
        public DefaultExecutionOrder(int order) => this.order = order;
    }

    public enum RuntimeInitializeLoadType { AfterSceneLoad, BeforeSceneLoad, SubsystemRegistration }
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.Remove(call);

        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToArray()) call();
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal int handle;
        public string name { get; internal set; }
        public bool isLoaded => handle != 0 && handle == SceneManager.loadedHandle;

        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
        public override bool Equals(object other) => other is Scene s && s.handle == handle;
        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        internal static int loadedHandle = 1;
        static Scene active = new Scene { handle = 1, name = "" };
        static string pending;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => active;
        public static void LoadScene(string sceneName) => pending = sceneName;
        public static void MoveGameObjectToScene(GameObject go, Scene scene) => go.ownScene = scene;

        // A load asked for during a frame happens at the start of the next one: the old scene's
        // objects are destroyed, then sceneLoaded lets the host build the new scene.
        internal static void LoadPending()
        {
            if (pending == null) return;
            Scene old = active;
            active = new Scene { handle = old.handle + 1, name = pending };
            pending = null;
            loadedHandle = 0;
            foreach (GameObject go in Engine.objects.ToArray())
                if (!go.destroyed && go.transform.parent == null && go.scene == old) go.DestroyNow();
            loadedHandle = active.handle;
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
        }
    }
}
