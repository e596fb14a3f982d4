// Stand-in for part of the Unity engine (not Unity's code): input, camera, screen, settings, PlayerPrefs,
// logging, application, rendering and audio components that keep what they are told.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow, DownArrow, RightArrow, LeftArrow, LeftShift, LeftControl,
        Mouse0, Mouse1, Mouse2
    }

    /// <summary>Answers what the host set for the frame; down flags clear after each frame. The Horizontal and
    /// Vertical axes come from the held keys, as Unity's default input manager maps them.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
        public static Vector3 mousePosition { get; private set; }

        public static bool GetKey(KeyCode k) => held.Contains(k);
        public static bool GetKeyDown(KeyCode k) => down.Contains(k);
        public static bool GetMouseButtonDown(int b) => down.Contains(KeyCode.Mouse0 + b);
        public static bool anyKey => held.Count > 0;
        /// <summary>
        /// Gives -1, 0 or 1 straight from the held keys, with no smoothing and no joystick, unlike
        /// Unity's GetAxis, which ramps the value by the axis's sensitivity and gravity. Any axis
        /// name other than these two gives 0 in this stub, where Unity throws an ArgumentException.
        /// </summary>
        public static float GetAxis(string name)
            => name == "Horizontal" ? Axis(KeyCode.D, KeyCode.RightArrow, KeyCode.A, KeyCode.LeftArrow)
             : name == "Vertical" ? Axis(KeyCode.W, KeyCode.UpArrow, KeyCode.S, KeyCode.DownArrow) : 0f;
        static float Axis(KeyCode plus, KeyCode plusAlt, KeyCode minus, KeyCode minusAlt)
            => (GetKey(plus) || GetKey(plusAlt) ? 1f : 0f) - (GetKey(minus) || GetKey(minusAlt) ? 1f : 0f);

        // Host side.
        public static void SetKey(KeyCode k, bool isHeld) { if (isHeld) held.Add(k); else held.Remove(k); }
        public static void PressKey(KeyCode k) { held.Add(k); down.Add(k); }
        public static void SetMouseButton(int b, bool isHeld) => SetKey(KeyCode.Mouse0 + b, isHeld);
        public static void PressMouseButton(int b) => PressKey(KeyCode.Mouse0 + b);
        public static void SetMousePosition(Vector3 p) => mousePosition = p;
        internal static void EndFrame() => down.Clear();
        internal static void Reset() { held.Clear(); down.Clear(); mousePosition = Vector3.zero; }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float orthographicSize = 5f;
        const float sensorHeight = 24f;
        // The lens that gives the vertical field of view on a 24 mm high sensor.
        public float focalLength
        {
            get => sensorHeight / 2 / MathF.Tan(fieldOfView * Mathf.Deg2Rad / 2);
            set => fieldOfView = 2 * MathF.Atan(sensorHeight / 2 / value) * Mathf.Rad2Deg;
        }

        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera"));

        float Aspect => (float)Screen.width / Screen.height;

        public Ray ScreenPointToRay(Vector3 p)
        {
            float nx = 2f * p.x / Screen.width - 1f, ny = 2f * p.y / Screen.height - 1f;
            var q = transform.rotation;
            float t = MathF.Tan(fieldOfView * Mathf.Deg2Rad / 2);
            return new Ray(transform.position, q * new Vector3(nx * t * Aspect, ny * t, 1));
        }

        public Vector3 WorldToScreenPoint(Vector3 w)
        {
            var l = Quaternion.Inverse(transform.rotation) * (w - transform.position);
            float t = MathF.Tan(fieldOfView * Mathf.Deg2Rad / 2);
            float nx = l.x / (l.z * t * Aspect), ny = l.y / (l.z * t);
            return new Vector3((nx + 1) / 2 * Screen.width, (ny + 1) / 2 * Screen.height, l.z);
        }
    }

    public struct Resolution
    {
        public int width, height;
        public int refreshRate;
        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; set; } = true;
        /// <summary>Set by the host: the monitor's modes (one size may come at several refresh rates).</summary>
        public static Resolution[] resolutions { get; set; } =
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 144 },
        };
        /// <summary>
        /// The refresh rate is always 60 here, and the size is whatever SetResolution last set,
        /// whereas Unity reports the display's current mode.
        /// </summary>
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
        public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
        /// <summary>
        /// The preferred refresh rate is ignored in this stub, while Unity asks the display for
        /// that rate.
        /// </summary>
        public static void SetResolution(int w, int h, bool full, int preferredRefreshRate) => SetResolution(w, h, full);
    }

    public static class SystemInfo
    {
        public static int processorCount => Environment.ProcessorCount;
        /// <summary>
        /// These hardware figures are fixed numbers that the host may set, where Unity reads them
        /// from the machine.
        /// </summary>
        public static int systemMemorySize { get; set; } = 16384;
        public static int graphicsMemorySize { get; set; } = 4096;
        public static int processorFrequency { get; set; } = 3000;
    }

    public enum ShadowQuality { Disable, HardOnly, All }

    public static class QualitySettings
    {
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        public static int masterTextureLimit { get; set; }
        public static int antiAliasing { get; set; }
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Values live only in this process's memory and are lost when it ends, whereas Unity's
        /// PlayerPrefs write them to disk.
        /// </summary>
        static readonly Dictionary<string, object> store = new Dictionary<string, object>();
        public static void SetInt(string k, int v) => store[k] = v;
        public static void SetFloat(string k, float v) => store[k] = v;
        public static void SetString(string k, string v) => store[k] = v;
        public static int GetInt(string k, int d = 0) => store.TryGetValue(k, out var v) && v is int i ? i : d;
        public static float GetFloat(string k, float d = 0f) => store.TryGetValue(k, out var v) && v is float f ? f : d;
        public static string GetString(string k, string d = "") => store.TryGetValue(k, out var v) && v is string s ? s : d;
        public static bool HasKey(string k) => store.ContainsKey(k);
        public static void DeleteAll() => store.Clear();
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public class Logger
    {
        public bool logEnabled = true;
    }

    public static class Debug
    {
        public static Logger unityLogger { get; } = new Logger();
        static void Write(LogType type, string text)
        {
            if (!unityLogger.logEnabled) return;
            Console.WriteLine((type == LogType.Log ? "" : type + ": ") + text);
            Application.Raise(text, type);
        }
        public static void Log(object message) => Write(LogType.Log, message?.ToString() ?? "Null");
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => Write(LogType.Warning, message?.ToString() ?? "Null");
        public static void LogError(object message) => Write(LogType.Error, message?.ToString() ?? "Null");
        public static void LogException(Exception e) => Write(LogType.Exception, e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
        public static void LogException(Exception e, Object context) => LogException(e);
        /// <summary>
        /// These draw nothing in this stub, while Unity draws the line in the Scene view.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        /// <summary>Stand-in: Quit and OpenURL record their calls.</summary>
        public static bool quitRequested { get; private set; }
        public static string openedURL { get; private set; }
        public static void Quit() => quitRequested = true;
        public static void OpenURL(string url) => openedURL = url;
        /// <summary>
        /// The stack trace passed to listeners is always empty here, where Unity passes the trace
        /// of the logging call.
        /// </summary>
        internal static void Raise(string text, LogType type) => logMessageReceived?.Invoke(text, "", type);
        internal static void Reset() { quitRequested = false; openedURL = null; }
    }

    public class Material : Object
    {
        public Color color = Color.white;
        public Material() { }
        public Material(Material source) { color = source.color; name = source.name; }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial = new Material();
        [NonSerialized] Material _own;
        // As in Unity, .material gives this renderer its own copy of the shared material.
        public Material material
        {
            get { if (_own == null || _own.destroyed) sharedMaterial = _own = new Material(sharedMaterial); return _own; }
            set { sharedMaterial = _own = value; }
        }
    }
    public class MeshRenderer : Renderer { }

    public class Sprite : Object
    {
        /// <summary>Set by the host: the sprite's rectangle in pixels, as its asset holds it.</summary>
        public Rect rect;
    }
    public class AudioClip : Object { }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        public void SetBool(string n, bool v) => parameters[n] = v;
        public bool GetBool(string n) => parameters.TryGetValue(n, out var v) && v is bool b && b;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float maxDistance = 500f;
        /// <summary>Stand-in: how many times Play or PlayOneShot was called.</summary>
        public int playCount;
        public void Play() => playCount++;
    }

    public static class AudioListener
    {
        public static float volume { get; set; } = 1f;
    }
}
