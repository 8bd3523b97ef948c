// Stand-in for the Unity engine: time, logging, device info, PlayerPrefs, JsonUtility, scenes, and
// Host, the one entry the Player and the tests use to boot the game, run frames, click and look.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Text;
using System.Text.Json;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public class Logger
    {
        public bool logEnabled = true;
    }

    public static class Debug
    {
        public static readonly Logger unityLogger = new Logger();

        static void Write(string kind, object message)
        {
            if (unityLogger.logEnabled) Console.WriteLine(kind + message);
        }

        public static void Log(object message) => Write("", message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
        public static void LogException(Exception e) => Write("Exception: ", e);
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        public static NetworkReachability internetReachability { get; internal set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        // UNITY_DATA_PATH sets the folder (tests use a temporary one).
        public static string persistentDataPath { get; } =
            Environment.GetEnvironmentVariable("UNITY_DATA_PATH") ?? Path.Combine(AppContext.BaseDirectory, "persistent");
    }

    public static class SystemInfo
    {
        // Stable on one machine for one data folder.
        public static string deviceUniqueIdentifier { get; } = Convert.ToHexString(System.Security.Cryptography.MD5.HashData(
            Encoding.UTF8.GetBytes(Environment.MachineName + Application.persistentDataPath))).ToLowerInvariant();
        public static string deviceName => Environment.MachineName;
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1080 in this stub; Unity reports the real screen width in pixels.
        /// </summary>
        public static int width => 1080;
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();
        public static int Range(int min, int max) => max <= min ? min : random.Next(min, max);
    }

    // Kept in a JSON file in Application.persistentDataPath.
    public static class PlayerPrefs
    {
        static Dictionary<string, double> values;
        static string File => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, double> Values => values ??= System.IO.File.Exists(File)
            ? JsonSerializer.Deserialize<Dictionary<string, double>>(System.IO.File.ReadAllText(File))
            : new Dictionary<string, double>();

        /// <summary>
        /// Every set rewrites the whole file at once in this stub; Unity keeps changes in memory
        /// until PlayerPrefs.Save is called or the application quits.
        /// </summary>
        static void Set(string key, double value)
        {
            Values[key] = value;
            Directory.CreateDirectory(Application.persistentDataPath);
            System.IO.File.WriteAllText(File, JsonSerializer.Serialize(values));
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) ? (int)v : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0) => Values.TryGetValue(key, out var v) ? (float)v : defaultValue;
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
    }

    public static class JsonUtility
    {
        /// <summary>
        /// Besides fields, this stub also writes public settable properties named in the JSON;
        /// Unity's JsonUtility ignores properties.
        /// </summary>
        public static T FromJson<T>(string json)
        {
            var obj = Activator.CreateInstance(typeof(T), true);
            using var doc = JsonDocument.Parse(json);
            Prefabs.SetMembers(obj, doc.RootElement);
            return (T)obj;
        }
    }

    // The host's side: the Unity player's boot, frame loop, input and screen.
    public static class Host
    {
        // Tests set this: each frame first waits for the web requests in flight.
        public static bool WaitForNetwork;
        internal static string pendingScene;
        internal static AsyncOperation pendingLoad;

        public static void Boot()
        {
            foreach (var m in InitMethods(RuntimeInitializeLoadType.BeforeSceneLoad)) Invoke(m);
            SceneManager.active = new Scene { name = "Boot" };
            foreach (var m in InitMethods(RuntimeInitializeLoadType.AfterSceneLoad)) Invoke(m);
        }

        static void Invoke(MethodInfo m)
        {
            try { m.Invoke(null, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        static IEnumerable<MethodInfo> InitMethods(RuntimeInitializeLoadType when) =>
            Types.All().Where(t => t.Assembly != typeof(Host).Assembly)
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(m => m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()?.loadType == when);

        public static void Frame(float deltaTime)
        {
            if (WaitForNetwork) Networking.Net.WaitAll();
            Time.frameCount++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            if (pendingScene != null) SceneManager.Load();
            Engine.Broadcast("Update");
            Engine.RunCoroutines(false);
            Engine.Broadcast("LateUpdate");
            Engine.RunCoroutines(true);
        }

        public static void Focus(bool focus) => Engine.Broadcast("OnApplicationFocus", focus);

        public static void Network(bool on) => Application.internetReachability =
            on ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;

        // The UI root is the root object that carries the UI camera.
        static GameObject UIRoot() => Engine.Live().FirstOrDefault(o => o.transform.parent == null && o.GetComponent<Camera>() != null);

        // Clicks the object at path under the UI root; returns null, or why nothing was clicked.
        public static string Click(string path)
        {
            var t = UIRoot()?.transform.Find(path);
            if (t == null) return "not found: " + path;
            if (!t.gameObject.activeInHierarchy) return "not active: " + path;
            for (; t != null; t = t.parent)
            {
                var handlers = t.GetComponents<IPointerClickHandler>().Where(h => ((Behaviour)h).isActiveAndEnabled).ToList();
                if (handlers.Count == 0) continue;
                foreach (var h in handlers)
                {
                    try { h.OnPointerClick(new PointerEventData()); }
                    catch (Exception e) { Debug.LogException(e); }
                }
                return null;
            }
            return "nothing to click at " + path;
        }

        public static string Dump()
        {
            var sb = new StringBuilder();
            var root = UIRoot();
            if (root != null)
                foreach (Transform t in root.transform) DumpNode(sb, t, 0);
            foreach (var a in Engine.Live().SelectMany(o => o.comps).OfType<AudioSource>().Where(a => a.isPlaying))
                sb.AppendLine($"♪ {a.clip.name}{(a.loop ? " (loop)" : "")}");
            return sb.ToString();
        }

        static void DumpNode(StringBuilder sb, Transform t, int depth)
        {
            if (!t.gameObject.activeSelf || t.GetComponent<CanvasGroup>()?.alpha <= 0) return;
            sb.Append(' ', depth * 2).Append(t.name);
            foreach (var c in t.gameObject.comps)
            {
                if (c is UI.Text text) sb.Append(" \"").Append(text.text.Replace("\r", "").Replace("\n", "\\n")).Append('"');
                else if (c is UI.Toggle toggle) sb.Append(toggle.isOn ? " [on]" : " [off]");
                else if (c is UI.Button) sb.Append(" [button]");
                else if (c is UI.RawImage raw && raw.texture != null) sb.Append($" <{raw.texture.width}x{raw.texture.height}>");
                else if (c is UI.Image img && (img.color.r, img.color.g, img.color.b, img.color.a) != (1, 1, 1, 1)) sb.Append(" color " + img.color);
            }
            if (t.localScale != Vector3.one) sb.Append($" scale {t.localScale.x:0.00}");
            if (t.localEulerAngles != Vector3.zero) sb.Append(" rotation " + t.localEulerAngles);
            sb.AppendLine();
            foreach (Transform child in t) DumpNode(sb, child, depth + 1);
        }
    }

    // The types of the assemblies loaded beside the engine (its own load context), by full and short name.
    internal static class Types
    {
        static Dictionary<string, Type> byName;

        internal static IEnumerable<Type> All()
        {
            var ctx = AssemblyLoadContext.GetLoadContext(typeof(Types).Assembly);
            var seen = new HashSet<Assembly>();
            var todo = new Stack<Assembly>(ctx.Assemblies);
            while (todo.Count > 0)
            {
                var a = todo.Pop();
                if (!seen.Add(a) || a.GetName().Name.StartsWith("System") || a.GetName().Name.StartsWith("Microsoft")) continue;
                foreach (var r in a.GetReferencedAssemblies())
                {
                    try { todo.Push(ctx.LoadFromAssemblyName(r)); }
                    catch (Exception) { }
                }
            }
            return seen.Where(a => !a.IsDynamic && !a.GetName().Name.StartsWith("System") && !a.GetName().Name.StartsWith("Microsoft"))
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } });
        }

        internal static Type Find(string name)
        {
            if (byName == null || !byName.ContainsKey(name))
            {
                byName = new Dictionary<string, Type>();
                foreach (var t in All())
                {
                    byName[t.FullName] = t;
                    byName.TryAdd(t.Name, t);
                }
            }
            return byName.TryGetValue(name, out var found) ? found : null;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    // No scene files exist: a scene is an empty one of that name.
    public static class SceneManager
    {
        internal static Scene active;

        public static Scene GetActiveScene() => active;

        public static void LoadScene(string sceneName) => LoadSceneAsync(sceneName);

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            Host.pendingScene = sceneName;
            return Host.pendingLoad = new AsyncOperation();
        }

        internal static void Load()
        {
            foreach (var o in Engine.Live().Where(o => o.transform.parent == null && !o.dontDestroy)) Object.Destroy(o);
            active = new Scene { name = Host.pendingScene };
            Host.pendingScene = null;
            Host.pendingLoad.done = true;
        }
    }
}
