// Stand-in for the game engine's services (UnityEngine): logging, time, input, camera, system info,
// resources, JSON, scenes, immediate-mode GUI labels and the UI event system. Hosts and tests set
// the input, the scene name and the pointer state that the engine would read from the device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    public static class Time
    {
        public static float deltaTime = 1f / 60f, fixedDeltaTime = 0.02f, time;
        public static int frameCount;
    }

    public enum KeyCode { None, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z }

    /// <summary>Keys and buttons pressed this frame, as the host delivers them; cleared after each frame.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> keys = new();
        static readonly HashSet<int> buttons = new();
        public static Vector3 mousePosition;
        public static bool GetKeyDown(KeyCode key) => keys.Contains(key);
        public static bool GetMouseButtonDown(int button) => buttons.Contains(button);
        public static void PressKey(KeyCode key) => keys.Add(key);
        public static void PressMouseButton(int button) => buttons.Add(button);
        internal static void Clear() { keys.Clear(); buttons.Clear(); }
    }

    public class Camera : Behaviour
    {
        public float nearClipPlane = 0.3f;
        public static Camera main => Object.FindObjectOfType<Camera>();
        /// <summary>The screen point is taken as the world point.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position) => position;
    }

    public static class SystemInfo
    {
        public static Rendering.GraphicsDeviceType graphicsDeviceType =>
            Environment.GetCommandLineArgs().Contains("-nographics") ? Rendering.GraphicsDeviceType.Null : Rendering.GraphicsDeviceType.OpenGLCore;
    }

    public static class Resources
    {
        /// <summary>Reads Resources/&lt;path&gt;.json beside the program into a new T; null when there is none.</summary>
        public static T Load<T>(string path) where T : Object, new()
        {
            var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json");
            if (!File.Exists(file)) return null;
            var asset = new T { name = Path.GetFileName(path) };
            JsonConvert.PopulateObject(File.ReadAllText(file), asset, JsonUtility.settings);
            return asset;
        }
    }

    public static class JsonUtility
    {
        internal static readonly JsonSerializerSettings settings = new() { ContractResolver = new SerializedFields() };
        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, settings);
        public static string ToJson(object obj) => JsonConvert.SerializeObject(obj, settings);

        /// <summary>Public fields and [SerializeField] ones, as the engine serializes.</summary>
        class SerializedFields : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type type) =>
                type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(f => f.IsPublic || f.IsDefined(typeof(SerializeField))).Cast<MemberInfo>().ToList();

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization serialization)
            {
                var property = base.CreateProperty(member, serialization);
                property.Readable = property.Writable = true;
                return property;
            }
        }
    }

    public static class GUI
    {
        /// <summary>The labels drawn in the last frame's OnGUI, for the host to show.</summary>
        public static readonly List<string> labels = new();
        public static Color color;
        public static GUISkin skin = new();
        public static void Label(Rect position, string text) => labels.Add(text);
    }

    public class GUISkin { public GUIStyle label = new(); }
    public class GUIStyle { public FontStyle fontStyle; }
    public enum FontStyle { Normal, Bold }

    public class AsyncOperation
    {
        public virtual bool isDone { get; internal set; }
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { Null, OpenGLCore }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene { public string name; }

    public static class SceneManager
    {
        /// <summary>Set by the host that loads the scene.</summary>
        public static string activeSceneName = "";
        public static Scene GetActiveScene() => new Scene { name = activeSceneName };
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem
    {
        public static EventSystem current = new();
        /// <summary>Both set by the host: the object last clicked, and whether the pointer is over the UI.</summary>
        public GameObject currentSelectedGameObject;
        public bool pointerOverGameObject;
        public bool IsPointerOverGameObject() => pointerOverGameObject;
    }
}
