// Stand-in for the Unity engine's player loop: frames with their messages, coroutines, scene
// loading, time, input, screen, saved preferences and the log. The host program drives it through
// the four entry points of EngineHost; nothing here renders or simulates physics.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>The host's entry points: not engine API.</summary>
    public static class EngineHost
    {
        /// <summary>Starts a fresh world whose saved preferences live in prefsFile.</summary>
        public static void Boot(string prefsFile)
        {
            foreach (GameObject go in Engine.objects.ToArray())
                if (!go.destroyed && go.transform.parent == null) Object.DestroyImmediate(go);
            Engine.Reset();
            PlayerPrefs.Load(prefsFile);
        }

        /// <summary>Registers the builder that makes the scene of that name.</summary>
        public static void RegisterScene(string name, Action builder) { Engine.scenes[name] = builder; }

        /// <summary>Runs one frame of the given length in seconds.</summary>
        public static void RunFrame(float seconds) { Engine.Frame(seconds); }

        /// <summary>Holds the key down during the next frame.</summary>
        public static void PressKey(KeyCode key) { Engine.nextKeys.Add(key); }

        public static bool quitRequested { get { return Engine.quit; } }
    }

    static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        internal static readonly List<GameObject> built = new List<GameObject>();
        internal static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<AsyncOperation> loads = new List<AsyncOperation>();
        internal static HashSet<KeyCode> keys = new HashSet<KeyCode>();
        internal static HashSet<KeyCode> nextKeys = new HashSet<KeyCode>();
        internal static int building;
        internal static bool quit;
        internal static bool inFixed;
        static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

        internal static void Reset()
        {
            objects.Clear();
            behaviours.Clear();
            pendingDestroy.Clear();
            coroutines.Clear();
            loads.Clear();
            keys.Clear();
            nextKeys.Clear();
            scenes.Clear();
            quit = false;
            Time.Reset();
            Application.loadedLevelName = "";
        }

        /// <summary>Calls the named message on a component when its script has it, public or not.</summary>
        internal static void Send(Component target, string message, params object[] args)
        {
            Type type = target.GetType();
            string key = type.FullName + "." + message + "/" + args.Length;
            if (!methods.TryGetValue(key, out MethodInfo method))
            {
                for (Type t = type; method == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.Name == message && m.GetParameters().Length == args.Length) { method = m; break; }
                methods[key] = method;
            }
            if (method == null) return;
            try
            {
                object result = method.Invoke(target, args);
                // A message written as a coroutine runs as one.
                if (result is IEnumerator && target is MonoBehaviour) ((MonoBehaviour)target).StartCoroutine((IEnumerator)result);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException.GetType().Name + " in " + type.Name + "." + message + ": " + e.InnerException.Message + "\n" + e.InnerException.StackTrace);
            }
        }

        static void SendAll(string message, bool startIfNeeded)
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (b.destroyed || !b.enabledField || !b.gameObject.activeInHierarchy) continue;
                if (startIfNeeded)
                {
                    if (b.started) continue;
                    b.started = true;
                    Send(b, "Start");
                }
                else if (b.started) Send(b, message);
            }
        }

        internal static void Frame(float seconds)
        {
            keys = nextKeys;
            nextKeys = new HashSet<KeyCode>();
            Time.Advance(seconds);
            foreach (AsyncOperation op in loads.ToArray())
            {
                loads.Remove(op);
                Application.LoadLevel(op.level);
                op.isDone = true;
            }
            SendAll("Start", true);
            while (Time.fixedTime + Time.fixedDeltaTime <= Time.frameTime + 1e-5f)
            {
                Time.fixedTime += Time.fixedDeltaTime;
                inFixed = true;
                SendAll("FixedUpdate", false);
                inFixed = false;
            }
            SendAll("Start", true);
            SendAll("Update", false);
            ResumeWaiting(false);
            SendAll("LateUpdate", false);
            ResumeWaiting(true);
            foreach (Object o in pendingDestroy.ToArray()) Object.DestroyImmediate(o);
            pendingDestroy.Clear();
            keys.Clear();
        }

        static void ResumeWaiting(bool atEndOfFrame)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy)
                {
                    coroutines.Remove(c);
                    continue;
                }
                object w = c.waitingFor;
                bool ready;
                if (w is WaitForEndOfFrame) ready = atEndOfFrame;
                else if (atEndOfFrame) ready = false;
                else if (w is WaitForSeconds) ready = Time.time >= c.yieldTime + ((WaitForSeconds)w).seconds;
                else if (w is AsyncOperation) ready = ((AsyncOperation)w).isDone;
                else ready = Time.frameCount > c.yieldFrame;
                if (!ready) continue;
                coroutines.Remove(c);
                Resume(c);
            }
        }

        internal static void Resume(Coroutine c)
        {
            bool more;
            try
            {
                more = c.routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogError(e.GetType().Name + " in coroutine of " + c.owner.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
                more = false;
            }
            if (!more) return;
            c.waitingFor = c.routine.Current;
            c.yieldFrame = Time.frameCount;
            c.yieldTime = Time.time;
            coroutines.Add(c);
        }

        internal static void StopCoroutines(MonoBehaviour owner) { coroutines.RemoveAll(c => c.owner == owner); }

        internal static void Build(string level)
        {
            building++;
            built.Clear();
            scenes[level]();
            building--;
            foreach (GameObject go in built.ToArray())
                if (go.transform.parent == null && go.activeInHierarchy) go.Propagate(true);
            built.Clear();
        }
    }

    public static class Time
    {
        public static float timeScale = 1f;
        public static int frameCount { get; private set; }
        /// <summary>
        /// Grows only by the frame lengths the host passes to RunFrame, so it follows simulated
        /// rather than wall-clock time, unlike Unity, where it reads the real clock since startup.
        /// </summary>
        public static float realtimeSinceStartup { get; private set; }
        /// <summary>
        /// Fixed at 0.02 seconds with no setter, unlike Unity, where 0.02 is only the default and
        /// Time.fixedDeltaTime can be assigned.
        /// </summary>
        public static float fixedDeltaTime { get { return 0.02f; } }
        internal static float frameTime;
        internal static float fixedTime;
        static float frameDelta;

        public static float time { get { return Engine.inFixed ? fixedTime : frameTime; } }
        public static float deltaTime { get { return Engine.inFixed ? fixedDeltaTime : frameDelta; } }

        internal static void Advance(float seconds)
        {
            frameCount++;
            realtimeSinceStartup += seconds;
            frameDelta = seconds * timeScale;
            frameTime += frameDelta;
        }

        internal static void Reset()
        {
            timeScale = 1f;
            frameCount = 0;
            realtimeSinceStartup = frameTime = fixedTime = frameDelta = 0f;
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        internal string level;
        public bool isDone { get; internal set; }
    }

    public static class Application
    {
        public static string loadedLevelName { get; internal set; }

        /// <summary>Destroys every root object not kept by DontDestroyOnLoad and builds the named scene.</summary>
        public static void LoadLevel(string name)
        {
            foreach (GameObject go in Engine.objects.ToArray())
                if (!go.destroyed && go.transform.parent == null && !go.keep) Object.DestroyImmediate(go);
            loadedLevelName = name;
            Engine.Build(name);
        }

        /// <summary>Loads the scene at the start of the next frame, and is done then.</summary>
        public static AsyncOperation LoadLevelAsync(string name)
        {
            AsyncOperation op = new AsyncOperation { level = name };
            Engine.loads.Add(op);
            return op;
        }

        /// <summary>
        /// Only prints the address to the console, unlike Unity, which opens it in the device's
        /// browser.
        /// </summary>
        public static void OpenURL(string url) { Console.WriteLine("Application.OpenURL: " + url); }

        /// <summary>
        /// Only prints and sets the flag the host reads through EngineHost.quitRequested, and
        /// frames go on while the host keeps calling RunFrame, unlike Unity, where Quit closes a
        /// built player.
        /// </summary>
        public static void Quit()
        {
            Console.WriteLine("Application.Quit");
            Engine.quit = true;
        }
    }

    /// <summary>
    /// Only None and Escape exist here, unlike Unity's KeyCode, which lists every key.
    /// </summary>
    public enum KeyCode { None = 0, Escape = 27 }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) { return Engine.keys.Contains(key); }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static class Screen
    {
        /// <summary>
        /// Plain writable fields that start at 1280 by 720 and follow no window, unlike Unity,
        /// where Screen.width and height are read-only and report the current display size.
        /// </summary>
        public static int width = 1280;
        public static int height = 720;
        public static int sleepTimeout;
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogError(object message) { Console.WriteLine("ERROR: " + message); }
    }

    /// <summary>Saved preferences, read from the file the host names and written back by Save.</summary>
    public static class PlayerPrefs
    {
        /// <summary>
        /// Holds only ints and strings, with no SetFloat or GetFloat, unlike Unity's PlayerPrefs.
        /// </summary>
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        static string file;

        internal static void Load(string path)
        {
            file = path;
            values.Clear();
            if (!File.Exists(path)) return;
            foreach (string line in File.ReadAllLines(path))
            {
                string[] part = line.Split('\t');
                if (part.Length != 3) continue;
                values[part[1]] = part[0] == "i" ? (object)int.Parse(part[2]) : part[2].Replace("\\n", "\n");
            }
        }

        /// <summary>
        /// Writes the file only when called, unlike Unity, which also saves preferences when the
        /// application quits, so values set here and never saved are lost when the host ends.
        /// </summary>
        public static void Save()
        {
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, object> kv in values)
                lines.Add((kv.Value is int ? "i" : "s") + "\t" + kv.Key + "\t" + kv.Value.ToString().Replace("\n", "\\n"));
            File.WriteAllLines(file, lines);
        }

        public static bool HasKey(string key) { return values.ContainsKey(key); }
        public static void DeleteAll() { values.Clear(); }
        public static void SetInt(string key, int value) { values[key] = value; }
        public static void SetString(string key, string value) { values[key] = value; }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { return values.TryGetValue(key, out object v) && v is int ? (int)v : defaultValue; }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return values.TryGetValue(key, out object v) && v is string ? (string)v : defaultValue; }
    }
}
