// Stand-in for the Unity engine's player loop and its static services: the frame loop (EngineLoop, which the
// host drives), Time, Debug (to the console), PlayerPrefs (kept in a file), Application, Resources (reads
// src/Resources/, copied beside the build), TextAsset, SceneManager and the inspector attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;

namespace UnityEngine
{
    /// <summary>
    /// The frame loop. The host creates a scene's objects (SceneBuilder is called with the scene's name on each
    /// load) and calls Tick once per frame: Start, FixedUpdate, Update, Invoke, coroutines, OnUpdate (tweens),
    /// LateUpdate, end-of-frame coroutines, then destruction and scene loads.
    /// </summary>
    public static class EngineLoop
    {
        internal enum Phase { Immediate, Update, EndOfFrame }

        internal sealed class PendingInvoke
        {
            public readonly string m_method;
            public float m_time;
            public readonly float m_repeat;
            public PendingInvoke(string method, float time, float repeat) { m_method = method; m_time = time; m_repeat = repeat; }
        }

        private static readonly List<GameObject> s_gameObjects = new List<GameObject>();
        private static readonly List<Object> s_destroyQueue = new List<Object>();
        private static readonly List<KeyValuePair<Object, float>> s_delayedDestroys = new List<KeyValuePair<Object, float>>();
        private static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();
        private static float s_fixedAccumulator;

        /// <summary>Builds the objects of the named scene; set by the host.</summary>
        public static Action<string> SceneBuilder;
        /// <summary>Raised once a frame after the behaviours' Update, coroutines and invokes.</summary>
        public static event Action OnUpdate;
        /// <summary>Raised once a frame after LateUpdate.</summary>
        public static event Action OnLateUpdate;
        public static bool QuitRequested { get; internal set; }

        internal static void Register(GameObject go) { s_gameObjects.Add(go); }
        internal static void Unregister(GameObject go) { s_gameObjects.Remove(go); }
        internal static IEnumerable<GameObject> AllGameObjects() { return s_gameObjects.Where(g => !g.m_destroyed).ToArray(); }
        internal static void QueueDestroy(Object o) { s_destroyQueue.Add(o); }
        internal static void ScheduleDestroy(Object o, float delay) { s_delayedDestroys.Add(new KeyValuePair<Object, float>(o, Time.time + delay)); }

        private static IEnumerable<MonoBehaviour> Behaviours()
        {
            List<MonoBehaviour> all = new List<MonoBehaviour>();
            foreach (GameObject go in s_gameObjects.ToArray())
            {
                if (go.m_destroyed || !go.activeInHierarchy) continue;
                foreach (Component c in go.m_components) if (c is MonoBehaviour mb) all.Add(mb);
            }
            return all;
        }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (s_methods.TryGetValue((type, name), out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                         .Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsAbstract && !m.ContainsGenericParameters)
                         .OrderBy(m => m.GetParameters().Length).FirstOrDefault();
                if (found != null) break;
            }
            s_methods[(type, name)] = found;
            return found;
        }

        /// <summary>Calls a message method by name as the engine does; an IEnumerator result runs as a coroutine.</summary>
        internal static bool CallMessage(Object target, string name, object arg)
        {
            MethodInfo m = FindMethod(target.GetType(), name);
            if (m == null) return false;
            try
            {
                object result = m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg });
                if (result is System.Collections.IEnumerator routine && target is MonoBehaviour mb && mb.gameObject.activeInHierarchy) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
            return true;
        }

        internal static void ComponentAdded(Component c)
        {
            if (c is MonoBehaviour mb && c.gameObject.activeInHierarchy) Awaken(mb);
        }

        private static void Awaken(MonoBehaviour mb)
        {
            if (mb.m_destroyed) return;
            if (!mb.m_awoken)
            {
                mb.m_awoken = true;
                CallMessage(mb, "Awake", null);
            }
            if (mb.enabled && !mb.m_destroyed && mb.gameObject.activeInHierarchy) CallMessage(mb, "OnEnable", null);
        }

        internal static void ActiveChanged(GameObject go, bool active, bool recurse = true)
        {
            foreach (Component c in go.m_components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb.m_destroyed) continue;
                if (active) Awaken(mb);
                else
                {
                    mb.StopAllCoroutines();
                    if (mb.enabled && mb.m_awoken) CallMessage(mb, "OnDisable", null);
                }
            }
            if (!recurse) return;
            foreach (Transform child in go.transform.m_children.ToArray())
            {
                if (child.gameObject.m_activeSelf) ActiveChanged(child.gameObject, active);
            }
        }

        /// <summary>Runs the given number of frames of the given length.</summary>
        public static void RunFrames(int in_count, float in_deltaTime = 1f / 30f)
        {
            for (int i = 0; i < in_count && !QuitRequested; i++) Tick(in_deltaTime);
        }

        /// <summary>Runs frames until the condition holds or the frame count runs out; true if it held.</summary>
        public static bool RunUntil(Func<bool> in_condition, int in_maxFrames, float in_deltaTime = 1f / 30f)
        {
            for (int i = 0; i < in_maxFrames && !QuitRequested; i++)
            {
                if (in_condition()) return true;
                Tick(in_deltaTime);
            }
            return in_condition();
        }

        /// <summary>One frame of the player loop.</summary>
        public static void Tick(float in_deltaTime)
        {
            Time.BeginFrame(in_deltaTime);

            foreach (KeyValuePair<Object, float> d in s_delayedDestroys.Where(p => p.Value <= Time.time).ToArray())
            {
                s_delayedDestroys.Remove(d);
                Object.Destroy(d.Key);
            }

            foreach (MonoBehaviour mb in Behaviours())
            {
                if (mb.m_awoken && !mb.m_started && !mb.m_destroyed && !mb.m_pendingDestroy && mb.isActiveAndEnabled)
                {
                    mb.m_started = true;
                    CallMessage(mb, "Start", null);
                }
            }

            s_fixedAccumulator += Time.deltaTime;
            // At most five fixed steps run per frame, and any leftover of more than one step is
            // then dropped. Unity bounds catch-up only through maximumDeltaTime, which this stub
            // also applies to the frame delta.
            for (int step = 0; step < 5 && s_fixedAccumulator >= Time.fixedDeltaTime; step++)
            {
                s_fixedAccumulator -= Time.fixedDeltaTime;
                Time.s_inFixedUpdate = true;
                ForEachStarted("FixedUpdate");
                Physics.SendContactMessages();
                Time.s_inFixedUpdate = false;
            }
            if (s_fixedAccumulator > Time.fixedDeltaTime) s_fixedAccumulator = 0f;

            ForEachStarted("Update");

            foreach (MonoBehaviour mb in Behaviours())
            {
                foreach (PendingInvoke inv in mb.m_invokes.ToArray())
                {
                    if (mb.m_destroyed || inv.m_time > Time.time) continue;
                    if (inv.m_repeat > 0f) inv.m_time += inv.m_repeat;
                    else mb.m_invokes.Remove(inv);
                    CallMessage(mb, inv.m_method, null);
                }
            }

            StepCoroutines(Phase.Update);
            OnUpdate?.Invoke();
            ForEachStarted("LateUpdate");
            OnLateUpdate?.Invoke();
            StepCoroutines(Phase.EndOfFrame);
            FlushDestroys();
            SceneManagement.SceneManager.ProcessPendingLoads();
        }

        private static void ForEachStarted(string message)
        {
            foreach (MonoBehaviour mb in Behaviours())
            {
                if (mb.m_started && !mb.m_destroyed && mb.isActiveAndEnabled) CallMessage(mb, message, null);
            }
        }

        private static void StepCoroutines(Phase phase)
        {
            foreach (MonoBehaviour mb in Behaviours())
            {
                foreach (Coroutine c in mb.m_coroutines.ToArray())
                {
                    if (!mb.m_destroyed && mb.gameObject.activeInHierarchy) c.Step(phase);
                }
            }
        }

        internal static void FlushDestroys()
        {
            while (s_destroyQueue.Count > 0)
            {
                Object[] batch = s_destroyQueue.ToArray();
                s_destroyQueue.Clear();
                foreach (Object o in batch) o.DestroyNow();
            }
        }

        /// <summary>Destroys every object and forgets all state: a fresh engine for the next run or test.</summary>
        public static void Reset()
        {
            // The scene's objects go first, while the app-wide ones they unhook from still stand, as at a scene unload.
            DestroySceneObjects();
            foreach (GameObject go in s_gameObjects.Where(g => g.transform.parent == null).ToArray()) go.DestroyNow();
            s_gameObjects.Clear();
            s_destroyQueue.Clear();
            s_delayedDestroys.Clear();
            s_fixedAccumulator = 0f;
            QuitRequested = false;
            Time.Reset();
            SceneManagement.SceneManager.Reset();
        }

        internal static void DestroySceneObjects()
        {
            foreach (GameObject go in s_gameObjects.Where(g => g.transform.parent == null && !g.m_dontDestroyOnLoad && !g.m_destroyed).ToArray())
            {
                go.DestroyNow();
            }
        }

        internal static void BroadcastToAll(string message, object arg)
        {
            foreach (MonoBehaviour mb in Behaviours()) if (!mb.m_destroyed) CallMessage(mb, message, arg);
        }
    }

    public static class Time
    {
        internal static bool s_inFixedUpdate;
        private static float s_deltaTime;
        private static float s_unscaledDeltaTime;
        private static float s_levelLoadTime;

        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 1f / 3f;
        public static float deltaTime { get { return s_inFixedUpdate ? fixedDeltaTime : s_deltaTime; } }
        /// <summary>
        /// Gives the raw frame delta here, with no smoothing; Unity's value is a smoothed
        /// deltaTime.
        /// </summary>
        public static float smoothDeltaTime { get { return s_deltaTime; } }
        public static float unscaledDeltaTime { get { return s_unscaledDeltaTime; } }
        public static float time { get; private set; }
        /// <summary>
        /// Same as time in this stub; in Unity it is the time at which the latest fixed step began.
        /// </summary>
        public static float fixedTime { get { return time; } }
        public static float unscaledTime { get; private set; }
        /// <summary>The frame clock's unscaled time, so that a host running frames faster than real time stays consistent.</summary>
        public static float realtimeSinceStartup { get { return unscaledTime; } }
        public static float timeSinceLevelLoad { get { return time - s_levelLoadTime; } }
        public static int frameCount { get; private set; }

        internal static void BeginFrame(float dt)
        {
            s_unscaledDeltaTime = dt;
            s_deltaTime = Mathf.Min(dt, maximumDeltaTime) * timeScale;
            unscaledTime += dt;
            time += s_deltaTime;
            frameCount++;
        }
        internal static void LevelLoaded() { s_levelLoadTime = time; }
        internal static void Reset() { time = 0f; unscaledTime = 0f; frameCount = 0; s_deltaTime = 0f; s_unscaledDeltaTime = 0f; s_levelLoadTime = 0f; timeScale = 1f; }
    }

    public static class Debug
    {
        /// <summary>
        /// Always false in this stub; Unity reports true in the editor and in development builds.
        /// </summary>
        public static bool isDebugBuild { get { return false; } }

        private static void Write(string level, object message)
        {
            Console.WriteLine(level + (message == null ? "Null" : message.ToString()));
        }

        public static void Log(object message) { Write("", message); }
        /// <summary>
        /// The context object is ignored in this stub; in Unity it links the console entry to that
        /// object in the editor.
        /// </summary>
        public static void Log(object message, Object context) { Write("", message); }
        public static void LogFormat(string format, params object[] args) { Write("", string.Format(format, args)); }
        public static void LogWarning(object message) { Write("Warning: ", message); }
        public static void LogWarning(object message, Object context) { Write("Warning: ", message); }
        public static void LogWarningFormat(string format, params object[] args) { Write("Warning: ", string.Format(format, args)); }
        public static void LogError(object message) { Write("Error: ", message); }
        public static void LogError(object message, Object context) { Write("Error: ", message); }
        public static void LogErrorFormat(string format, params object[] args) { Write("Error: ", string.Format(format, args)); }
        public static void LogException(Exception exception) { Write("Exception: ", exception); }
        public static void LogException(Exception exception, Object context) { Write("Exception: ", exception); }
        public static void Assert(bool condition) { if (!condition) Write("Error: ", "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) Write("Error: ", "Assertion failed: " + message); }
        public static void Assert(bool condition, object message, Object context) { Assert(condition, message); }
        /// <summary>
        /// The DrawLine and DrawRay overloads do nothing in this stub; Unity draws the line in the
        /// Scene view, and in the Game view when gizmos are on.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
        /// <summary>
        /// Does nothing in this stub; in Unity it pauses the editor.
        /// </summary>
        public static void Break() { }
    }

    /// <summary>Key-value preferences kept in a JSON file in the data folder (GAME_DATA_DIR, else the user's local app data).</summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, string> s_values;
        private static string s_path;

        private static Dictionary<string, string> Values
        {
            get
            {
                string path = Path.Combine(Application.persistentDataPath, "playerprefs.json");
                if (s_values == null || s_path != path)
                {
                    s_path = path;
                    s_values = File.Exists(path) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();
                }
                return s_values;
            }
        }

        /// <summary>
        /// Every Set writes the whole file to disk at once; Unity keeps changes in memory until
        /// Save or quit.
        /// </summary>
        private static void Set(string key, string value) { Values[key] = value; Save(); }
        private static string Get(string key, char type) { return Values.TryGetValue(key, out string v) && v.Length > 1 && v[0] == type ? v.Substring(2) : null; }

        public static void SetInt(string key, int value) { Set(key, "i:" + value.ToString(System.Globalization.CultureInfo.InvariantCulture)); }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { string v = Get(key, 'i'); return v != null ? int.Parse(v, System.Globalization.CultureInfo.InvariantCulture) : defaultValue; }
        public static void SetFloat(string key, float value) { Set(key, "f:" + value.ToString("R", System.Globalization.CultureInfo.InvariantCulture)); }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { string v = Get(key, 'f'); return v != null ? float.Parse(v, System.Globalization.CultureInfo.InvariantCulture) : defaultValue; }
        public static void SetString(string key, string value) { Set(key, "s:" + value); }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return Get(key, 's') ?? defaultValue; }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
        public static void DeleteAll() { Values.Clear(); Save(); }
        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(s_path));
            File.WriteAllText(s_path, JsonConvert.SerializeObject(Values, Formatting.Indented));
        }
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
        Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
        Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
        Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown, Hungarian = 18
    }

    public static class Application
    {
        /// <summary>GAME_DATA_DIR if set, else a folder in the user's local application data.</summary>
        public static string persistentDataPath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "GameStandIn");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
        public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }
        public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }
        public static string temporaryCachePath { get { string dir = Path.Combine(Path.GetTempPath(), "GameStandIn"); Directory.CreateDirectory(dir); return dir; } }
        public static bool isPlaying { get { return true; } }
        /// <summary>
        /// Fixed values in this stub, whatever the host system. Unity reports the real editor
        /// state, mobile flag and platform.
        /// </summary>
        public static bool isEditor { get { return false; } }
        public static bool isMobilePlatform { get { return false; } }
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        /// <summary>
        /// Settable here and English until set; Unity's is read-only and comes from the operating
        /// system's language.
        /// </summary>
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        /// <summary>
        /// Fixed in this stub; Unity returns the version set in the player settings.
        /// </summary>
        public static string version { get { return "1.0"; } }
        public static string unityVersion { get { return "stand-in"; } }
        /// <summary>
        /// Unity's default is -1. Here the value has no effect: the frame rate is whatever the
        /// host's Tick calls make it.
        /// </summary>
        public static int targetFrameRate { get; set; } = 30;
        public static bool runInBackground { get; set; }
        public static string loadedLevelName { get { return SceneManagement.SceneManager.GetActiveScene().name; } }
        public static int loadedLevel { get { return SceneManagement.SceneManager.GetActiveScene().buildIndex; } }

        public static void LoadLevel(string name) { SceneManagement.SceneManager.LoadScene(name); }
        public static void LoadLevel(int index) { SceneManagement.SceneManager.LoadScene(index); }
        public static AsyncOperation LoadLevelAsync(string name) { return SceneManagement.SceneManager.LoadSceneAsync(name); }
        public static void LoadLevelAdditive(string name) { SceneManagement.SceneManager.LoadScene(name, SceneManagement.LoadSceneMode.Additive); }
        public static AsyncOperation LoadLevelAdditiveAsync(string name) { return SceneManagement.SceneManager.LoadSceneAsync(name, SceneManagement.LoadSceneMode.Additive); }
        /// <summary>
        /// Only logs the link here; Unity opens it in the system browser or matching app.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }

        /// <summary>Sends OnApplicationQuit and stops the frame loop.</summary>
        public static void Quit()
        {
            if (EngineLoop.QuitRequested) return;
            EngineLoop.BroadcastToAll("OnApplicationQuit", null);
            EngineLoop.QuitRequested = true;
        }

        /// <summary>Sends OnApplicationPause to every active behaviour, as the engine does when the app is sent to the background or back.</summary>
        public static void SimulatePause(bool in_paused)
        {
            EngineLoop.BroadcastToAll("OnApplicationPause", in_paused);
            EngineLoop.BroadcastToAll("OnApplicationFocus", !in_paused);
        }
    }

    public class TextAsset : Object
    {
        private readonly byte[] m_bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_bytes = System.Text.Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { m_bytes = bytes; }
        public string text { get { return System.Text.Encoding.UTF8.GetString(m_bytes).TrimStart('\uFEFF'); } }
        public byte[] bytes { get { return m_bytes; } }
        public override string ToString() { return text; }
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    /// <summary>
    /// Loads from the Resources folder beside the build (GAME_RESOURCES_DIR overrides it): text and data files as
    /// TextAsset, JSON as a ScriptableObject of the asked type, and any other file as a blank instance of the
    /// asked type (missing art is a placeholder). A path with no file gives null, as in the engine.
    /// </summary>
    public static class Resources
    {
        public static string RootPath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("GAME_RESOURCES_DIR");
                if (!string.IsNullOrEmpty(dir)) return dir;
                dir = Path.Combine(AppContext.BaseDirectory, "Resources");
                return Directory.Exists(dir) ? dir : Path.Combine(Directory.GetCurrentDirectory(), "src", "Resources");
            }
        }

        private static string FindFile(string path)
        {
            string full = Path.Combine(RootPath, path.Replace('\\', '/'));
            string dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return null;
            string baseName = Path.GetFileName(full);
            return Directory.GetFiles(dir).Where(f => Path.GetFileNameWithoutExtension(f) == baseName && !f.EndsWith(".meta")).OrderBy(f => f).FirstOrDefault();
        }

        private static Object LoadFile(string file, Type type)
        {
            string name = Path.GetFileNameWithoutExtension(file);
            Object result = null;
            if (type == typeof(Object) || type == typeof(TextAsset))
            {
                result = new TextAsset(File.ReadAllBytes(file));
            }
            else if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                ScriptableObject so = ScriptableObject.CreateInstance(type);
                JsonConvert.PopulateObject(File.ReadAllText(file), so);
                result = so;
            }
            else if (typeof(Object).IsAssignableFrom(type) && !typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject) && !type.IsAbstract)
            {
                result = (Object)Activator.CreateInstance(type, true);
            }
            if (result != null) result.name = name;
            return result;
        }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        /// <summary>Set by the host: builds the prefab at a GameObject path (an inactive template), or null.</summary>
        public static Func<string, GameObject> PrefabProvider;

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (systemTypeInstance == typeof(GameObject)) return PrefabProvider?.Invoke(path);
            string file = FindFile(path);
            return file == null ? null : LoadFile(file, systemTypeInstance);
        }
        public static T[] LoadAll<T>(string path) where T : Object { return LoadAll(path, typeof(T)).Cast<T>().ToArray(); }
        public static Object[] LoadAll(string path, Type type)
        {
            string dir = Path.Combine(RootPath, path);
            if (!Directory.Exists(dir)) return new Object[0];
            return Directory.GetFiles(dir).Where(f => !f.EndsWith(".meta")).OrderBy(f => f).Select(f => LoadFile(f, type)).Where(o => o != null).ToArray();
        }
        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }
        /// <summary>
        /// The asset is loaded before this returns, and the request is already complete. In Unity,
        /// isDone is false until the load finishes on a later frame.
        /// </summary>
        public static ResourceRequest LoadAsync(string path, Type type)
        {
            ResourceRequest request = new ResourceRequest { asset = Load(path, type) };
            request.Complete();
            return request;
        }
        /// <summary>
        /// Does nothing in this stub; Unity frees the asset's memory.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload) { }
        public static AsyncOperation UnloadUnusedAssets() { AsyncOperation op = new AsyncOperation(); op.Complete(); return op; }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class TooltipAttribute : Attribute { public readonly string tooltip; public TooltipAttribute(string tooltip) { this.tooltip = tooltip; } }
    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute { public readonly float min, max; public RangeAttribute(float min, float max) { this.min = min; this.max = max; } }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }
    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Class)]
    public class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)]
    public class SelectionBase : Attribute { }
    /// <summary>AddComponent adds the named components first when the object lacks them.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; m_Type2 = requiredComponent3; }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        internal int m_handle;
        public string name { get { return SceneManager.NameOf(m_handle); } }
        public int buildIndex { get { return SceneManager.BuildIndexOf(name); } }
        public bool isLoaded { get { return m_handle != 0 && SceneManager.IsLoaded(m_handle); } }
        public bool IsValid() { return m_handle != 0; }
        public int handle { get { return m_handle; } }
        public GameObject[] GetRootGameObjects()
        {
            int h = m_handle;
            return EngineLoop.AllGameObjects().Where(g => g.transform.parent == null && g.m_sceneHandle == h).ToArray();
        }
        public static bool operator ==(Scene a, Scene b) { return a.m_handle == b.m_handle; }
        public static bool operator !=(Scene a, Scene b) { return a.m_handle != b.m_handle; }
        public override bool Equals(object o) { return o is Scene s && s.m_handle == m_handle; }
        public override int GetHashCode() { return m_handle; }
    }

    /// <summary>
    /// Scene loading: the load happens at the end of the frame; a single load destroys the old scenes' objects
    /// (those kept by DontDestroyOnLoad stay), then EngineLoop.SceneBuilder creates the new scene's objects.
    /// BuildScenes lists the scenes by build index.
    /// </summary>
    public static class SceneManager
    {
        private static readonly Dictionary<int, string> s_loaded = new Dictionary<int, string>();
        private static readonly List<(string name, LoadSceneMode mode, AsyncOperation op)> s_pending = new List<(string, LoadSceneMode, AsyncOperation)>();
        private static int s_nextHandle = 1;
        private static int s_activeHandle;
        internal static int LoadingSceneHandle;

        public static List<string> BuildScenes { get; } = new List<string>();
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static int sceneCount { get { return s_loaded.Count; } }

        internal static string NameOf(int handle) { return s_loaded.TryGetValue(handle, out string n) ? n : ""; }
        internal static bool IsLoaded(int handle) { return s_loaded.ContainsKey(handle); }
        internal static int BuildIndexOf(string name) { return BuildScenes.IndexOf(name); }
        internal static Scene GetSceneByHandle(int handle) { return new Scene { m_handle = handle }; }

        public static Scene GetActiveScene() { return new Scene { m_handle = s_activeHandle }; }
        public static Scene GetSceneByName(string name) { return new Scene { m_handle = s_loaded.FirstOrDefault(p => p.Value == name).Key }; }
        public static bool SetActiveScene(Scene scene) { if (!scene.isLoaded) return false; s_activeHandle = scene.m_handle; return true; }

        public static void LoadScene(string name) { LoadScene(name, LoadSceneMode.Single); }
        public static void LoadScene(int index) { LoadScene(BuildScenes[index], LoadSceneMode.Single); }
        public static void LoadScene(string name, LoadSceneMode mode) { s_pending.Add((name, mode, null)); }
        public static AsyncOperation LoadSceneAsync(string name) { return LoadSceneAsync(name, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(string name, LoadSceneMode mode)
        {
            AsyncOperation op = new AsyncOperation();
            s_pending.Add((name, mode, op));
            return op;
        }

        /// <summary>Loads a scene at once, as the engine does with the first scene at start-up.</summary>
        public static void LoadSceneNow(string name, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (mode == LoadSceneMode.Single)
            {
                EngineLoop.DestroySceneObjects();
                s_loaded.Clear();
            }
            int handle = s_nextHandle++;
            s_loaded[handle] = name;
            if (mode == LoadSceneMode.Single || s_activeHandle == 0) s_activeHandle = handle;
            // An unknown scene name is added to the build list and loaded. Unity refuses to load a
            // scene that is not in the build settings.
            if (!BuildScenes.Contains(name)) BuildScenes.Add(name);
            int previous = LoadingSceneHandle;
            LoadingSceneHandle = handle;
            try
            {
                EngineLoop.SceneBuilder?.Invoke(name);
            }
            finally
            {
                LoadingSceneHandle = previous == 0 || mode == LoadSceneMode.Single ? s_activeHandle : previous;
            }
            if (mode == LoadSceneMode.Single)
            {
                Time.LevelLoaded();
                EngineLoop.BroadcastToAll("OnLevelWasLoaded", BuildIndexOf(name));
            }
            sceneLoaded?.Invoke(new Scene { m_handle = handle }, mode);
        }

        internal static void ProcessPendingLoads()
        {
            while (s_pending.Count > 0)
            {
                var next = s_pending[0];
                s_pending.RemoveAt(0);
                LoadSceneNow(next.name, next.mode);
                next.op?.Complete();
            }
        }

        internal static void Reset()
        {
            s_loaded.Clear();
            s_pending.Clear();
            s_activeHandle = 0;
            LoadingSceneHandle = 0;
        }
    }
}
