// Stand-in for the Unity engine: the frame loop, scenes, coroutines, trigger contacts and the
// static services (Time, Input, Screen, PlayerPrefs...). The host registers scene builders and
// runs frames through Engine; nothing is rendered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// The engine's part, for the host: scene builders, frames, input and what the scripts left
    /// for it to read.
    /// </summary>
    public static class Engine
    {
        private class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator body;
            public int resumeFrame;
            public float resumeAt;
        }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static readonly List<(Object obj, float at)> destroyLater = new List<(Object, float)>();
        internal static string sceneForNewObjects;
        internal static bool building;
        internal static string activeScene;
        internal static string pendingSingle;
        internal static readonly List<string> pendingAdditive = new List<string>();
        internal static readonly List<string> pendingUnload = new List<string>();
        private static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        private static readonly List<Routine> routines = new List<Routine>();
        private static HashSet<(Collider2D, Collider2D)> contacts = new HashSet<(Collider2D, Collider2D)>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>
        /// Called with the scene's name each time a scene has been built.
        /// </summary>
        public static event Action<string> SceneLoaded;

        /// <summary>
        /// Errors logged and exceptions thrown by the scripts since the last Reset.
        /// </summary>
        public static int errors { get; internal set; }

        public static IReadOnlyList<string> guiLabels => GUILayout.labels;

        public static string AnimatorState(Animator animator) => animator.GetCurrentAnimatorStateInfo(0).stateName;

        public static void RegisterScene(string name, Action builder)
        {
            builders[name] = builder;
        }

        public static void PressKey(KeyCode key)
        {
            Input.keysDown.Add(key);
        }

        public static void PressMouse(float x, float y)
        {
            Input.mousePosition = new Vector3(x, y, 0f);
            Input.mouseDown = true;
        }

        /// <summary>
        /// One frame: Start, Update, coroutines, animators, triggers, OnGUI, then destroys and
        /// scene loads.
        /// </summary>
        public static void Frame(float seconds = 1f / 30f)
        {
            Time.frameCount++;
            Time.deltaTime = seconds * Time.timeScale;
            Time.time += Time.deltaTime;
            Time.timeSinceLevelLoad += Time.deltaTime;

            var behaviours = objects.SelectMany(o => o.components).OfType<MonoBehaviour>().ToList();
            foreach (var b in behaviours)
                if (!b.started && Runs(b))
                {
                    b.started = true;
                    Send(b, "Start");
                }
            foreach (var b in behaviours)
                if (b.started && Runs(b))
                    Send(b, "Update");
            foreach (var routine in routines.ToList())
                if (!routine.owner || !routine.owner.gameObject.activeInHierarchy)
                    routines.Remove(routine);
                else if (Time.frameCount >= routine.resumeFrame && Time.time >= routine.resumeAt)
                    Step(routine);
            foreach (var animator in objects.SelectMany(o => o.components).OfType<Animator>().ToList())
                if (Runs(animator))
                    animator.Advance(Time.deltaTime);
            // Trigger messages come after Update and coroutines here, once per frame, while Unity
            // sends them in its fixed physics step before Update.
            SendContacts();
            GUILayout.labels.Clear();
            // OnGUI is called once per frame here, while Unity calls it several times per frame,
            // once for each GUI event such as layout and repaint.
            foreach (var b in behaviours)
                if (b.started && Runs(b))
                    Send(b, "OnGUI");
            EndOfFrame();
        }

        /// <summary>
        /// Destroys every object and clears the run's state, so that a new run starts clean.
        /// </summary>
        public static void Reset()
        {
            RemoveRoots(o => true);
            routines.Clear();
            contacts.Clear();
            destroyQueue.Clear();
            destroyLater.Clear();
            pendingSingle = activeScene = sceneForNewObjects = null;
            pendingAdditive.Clear();
            pendingUnload.Clear();
            Time.timeScale = 1f;
            Time.time = Time.timeSinceLevelLoad = 0f;
            Input.keysDown.Clear();
            Input.mouseDown = false;
            Application.quitRequested = false;
            Screen.SetResolution(1280, 720, false);
            Analytics.Analytics.events.Clear();
            errors = 0;
        }

        private static bool Runs(Behaviour b) => !b.destroyed && b.isActiveAndEnabled;

        internal static void Wake(GameObject go)
        {
            if (building)
                return;
            foreach (var b in go.components.OfType<MonoBehaviour>().ToList())
                if (!b.awoken && !b.destroyed)
                {
                    // Only Awake is sent here. OnEnable and OnDisable are never sent, whether on
                    // waking, on SetActive or on setting enabled, whereas Unity sends OnEnable
                    // right after Awake.
                    b.awoken = true;
                    Send(b, "Awake");
                }
            foreach (var child in go.transform.children.ToList())
                if (child.gameObject.activeSelf)
                    Wake(child.gameObject);
        }

        /// <summary>
        /// Calls the named message on one script, private or public, as Unity does; an exception
        /// is logged and the frame goes on.
        /// </summary>
        internal static void Send(MonoBehaviour target, string message, params object[] args)
        {
            var key = (target.GetType(), message + args.Length);
            if (!methods.TryGetValue(key, out var method))
            {
                for (var type = target.GetType(); method == null && type != typeof(MonoBehaviour); type = type.BaseType)
                    method = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args.Length);
                methods[key] = method;
            }
            try
            {
                method?.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }

        internal static void SendToObject(GameObject go, string message, params object[] args)
        {
            foreach (var b in go.components.OfType<MonoBehaviour>().ToList())
                if (!b.destroyed)
                    Send(b, message, args);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator body)
        {
            var routine = new Routine { owner = owner, body = body };
            routines.Add(routine);
            Step(routine);
            return new Coroutine();
        }

        private static void Step(Routine routine)
        {
            bool more;
            try
            {
                more = routine.body.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                more = false;
            }
            if (!more)
            {
                routines.Remove(routine);
                return;
            }
            routine.resumeFrame = Time.frameCount + 1;
            // Only WaitForSeconds delays by more than a frame here. A yielded nested IEnumerator,
            // Coroutine or other instruction just resumes on the next frame, whereas Unity waits
            // for a nested coroutine to finish.
            routine.resumeAt = routine.body.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0f;
        }

        /// <summary>
        /// Every pair of enabled colliders of different roots whose rectangles overlap gets
        /// OnTriggerEnter2D on its first frame of contact and OnTriggerStay2D afterwards.
        /// </summary>
        private static void SendContacts()
        {
            var colliders = objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components).OfType<Collider2D>()
                .Where(c => c.enabled).Select(c => (collider: c, rect: c.WorldRect(), root: Root(c.transform))).ToList();
            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    var (a, ra, roota) = colliders[i];
                    var (b, rb, rootb) = colliders[j];
                    if (roota != rootb && ra.xMin < rb.xMax && rb.xMin < ra.xMax && ra.yMin < rb.yMax && rb.yMin < ra.yMax)
                        now.Add((a, b));
                }
            // A pair that stops overlapping is just dropped, and no OnTriggerExit2D is sent,
            // unlike Unity. Any two enabled colliders of different roots meet here, while Unity
            // also needs a Rigidbody2D on one side.
            var previous = contacts;
            contacts = now;
            foreach (var (a, b) in now)
            {
                var message = previous.Contains((a, b)) ? "OnTriggerStay2D" : "OnTriggerEnter2D";
                if (a && b && a.enabled && b.enabled)
                {
                    SendToObject(a.gameObject, message, b);
                    SendToObject(b.gameObject, message, a);
                }
            }
        }

        private static Transform Root(Transform t) => t.parent is null ? t : Root(t.parent);

        private static void EndOfFrame()
        {
            destroyQueue.AddRange(destroyLater.Where(d => d.at <= Time.time).Select(d => d.obj));
            destroyLater.RemoveAll(d => d.at <= Time.time);
            while (destroyQueue.Count > 0)
            {
                var batch = destroyQueue.ToList();
                destroyQueue.Clear();
                batch.ForEach(Remove);
            }
            if (pendingSingle != null)
            {
                RemoveRoots(o => true);
                routines.Clear();
                activeScene = pendingSingle;
                pendingSingle = null;
                Time.timeSinceLevelLoad = 0f;
                Build(activeScene);
            }
            foreach (var name in pendingUnload)
                RemoveRoots(o => o.scene == name);
            pendingUnload.Clear();
            foreach (var name in pendingAdditive.ToList())
                Build(name);
            pendingAdditive.Clear();
            Input.keysDown.Clear();
            Input.mouseDown = false;
        }

        private static void Build(string name)
        {
            sceneForNewObjects = name;
            building = true;
            try
            {
                // A name with no registered builder throws KeyNotFoundException out of Frame.
                // Unity instead logs an error for a scene that is not in the build and goes on.
                builders[name]();
            }
            finally
            {
                building = false;
                sceneForNewObjects = activeScene;
            }
            foreach (var root in objects.Where(o => o.scene == name && o.transform.parent is null && o.activeSelf).ToList())
                Wake(root);
            SceneLoaded?.Invoke(name);
        }

        /// <summary>
        /// Removes the chosen objects at the top of the hierarchy, their children with them.
        /// </summary>
        private static void RemoveRoots(Func<GameObject, bool> chosen)
        {
            foreach (var root in objects.Where(o => o.transform.parent is null && chosen(o)).ToList())
                Remove(root);
        }

        private static void Remove(Object obj)
        {
            if (obj.destroyed)
                return;
            if (obj is GameObject go)
            {
                foreach (var child in go.transform.children.ToList())
                    Remove(child.gameObject);
                foreach (var b in go.components.OfType<MonoBehaviour>().Where(b => b.awoken).ToList())
                    Send(b, "OnDestroy");
                go.components.ForEach(c => c.destroyed = true);
                go.transform.SetParentRaw(null);
                objects.Remove(go);
            }
            else if (obj is Component component)
            {
                if (component is MonoBehaviour b && b.awoken)
                    Send(b, "OnDestroy");
                component.gameObject.components.Remove(component);
            }
            obj.destroyed = true;
        }
    }

    public class Coroutine
    {
    }

    public class WaitForSeconds
    {
        public readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public static class Time
    {
        internal static int frameCount;

        public static float deltaTime { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static float timeSinceLevelLoad { get; internal set; }
        public static float time { get; internal set; }
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        internal static bool mouseDown;

        public static Vector3 mousePosition { get; internal set; }

        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
        /// <summary>
        /// Only the left button (0) can ever read as pressed, unlike Unity, which also reports
        /// buttons 1 and 2.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && mouseDown;
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;
        public static bool fullScreen { get; set; }
        /// <summary>
        /// A fixed 1920 by 1080 that ignores SetResolution, while Unity reports the display's
        /// actual mode.
        /// </summary>
        public static Resolution currentResolution => new Resolution { width = 1920, height = 1080 };

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;

        /// <summary>
        /// The body is empty, so the cursor image never changes, unlike in Unity.
        /// </summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode mode)
        {
        }
    }

    public static class Application
    {
        /// <summary>
        /// Set by Quit; the host ends when it reads it.
        /// </summary>
        public static bool quitRequested { get; internal set; }

        /// <summary>
        /// Only sets the flag, while Unity closes the player.
        /// </summary>
        public static void Quit()
        {
            quitRequested = true;
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Engine.errors++;
            Console.Error.WriteLine(message);
        }
    }

    /// <summary>
    /// Values live in memory for the run.
    /// </summary>
    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static string GetString(string key, string defaultValue = "") => values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static void SetInt(string key, int value) => values[key] = value;
        public static void SetString(string key, string value) => values[key] = value;
        public static bool HasKey(string key) => values.ContainsKey(key);
        public static void DeleteAll() => values.Clear();

        /// <summary>
        /// Does nothing, while Unity writes the values to disk here.
        /// </summary>
        public static void Save()
        {
        }
    }

    public static class AudioListener
    {
        public static bool pause { get; set; }
    }

    /// <summary>
    /// Records the labels drawn in OnGUI for the host to print.
    /// </summary>
    public static class GUILayout
    {
        internal static readonly List<string> labels = new List<string>();

        public static void Label(string text)
        {
            labels.Add(text);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
    }

    /// <summary>
    /// Loads happen at the end of the frame, from the builders that the host registered.
    /// </summary>
    public static class SceneManager
    {
        public static void LoadScene(string name, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (mode == LoadSceneMode.Single)
                Engine.pendingSingle = name;
            else
                Engine.pendingAdditive.Add(name);
        }

        /// <summary>
        /// Returns nothing, where Unity returns an AsyncOperation. The unload happens at the end of
        /// the frame, after a single load and before additive loads.
        /// </summary>
        public static void UnloadSceneAsync(string name)
        {
            Engine.pendingUnload.Add(name);
        }

        public static Scene GetActiveScene() => new Scene { name = Engine.activeScene };
    }
}

namespace UnityEngine.Analytics
{
    /// <summary>
    /// Records each event and prints its name and values, in place of sending it.
    /// </summary>
    public static class Analytics
    {
        public static readonly List<(string name, IDictionary<string, object> data)> events = new List<(string, IDictionary<string, object>)>();

        public static void CustomEvent(string name, IDictionary<string, object> data)
        {
            events.Add((name, data));
            Console.WriteLine("Analytics: " + name + " " + string.Join(", ", data.Select(p => p.Key + "=" + p.Value)));
        }
    }
}
