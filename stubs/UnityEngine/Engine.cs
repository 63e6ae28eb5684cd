// Stand-in for the Unity player loop (not Unity itself). The host program registers scene
// builders and prefabs, opens the first scene, sets input and steps frames: pending Starts,
// FixedUpdate, trigger messages, Update, OnGUI, then destroys and scene loads at the frame's end.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>Seconds of game time one frame takes at a timeScale of 1.</summary>
        public const float FrameSeconds = 0.02f;

        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<GameObject> destroyQueue = new List<GameObject>();
        internal static string pendingLevel;
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly List<string> sceneOrder = new List<string>();
        internal static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        static readonly Dictionary<string, MethodInfo> messages = new Dictionary<string, MethodInfo>();
        static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

        /// <summary>What the last OnGUI pass drew, one line an item.</summary>
        public static List<string> Drawn = new List<string>();
        internal static List<string> drawing = new List<string>();

        /// <summary>Set once Application.Quit has run.</summary>
        public static bool HasQuit { get; internal set; }

        public static void AddScene(string name, Action build)
        {
            scenes[name] = build;
            if (!sceneOrder.Contains(name)) sceneOrder.Add(name);
        }

        /// <summary>A new prefab, kept out of the scene, that Resources.Load(name) returns.</summary>
        public static GameObject AddPrefab(string name)
        {
            GameObject prefab = new GameObject(name, true);
            prefabs[name] = prefab;
            return prefab;
        }

        /// <summary>Builds the first scene; it gets no OnLevelWasLoaded.</summary>
        public static void Open(string scene)
        {
            Application.loadedLevelName = scene;
            Application.loadedLevel = sceneOrder.IndexOf(scene);
            scenes[scene]();
        }

        /// <summary>Drops every object, scene, prefab and input, and resets time, for a new run.</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects) MarkDestroyed(go);
            objects.Clear();
            destroyQueue.Clear();
            scenes.Clear();
            sceneOrder.Clear();
            prefabs.Clear();
            touching.Clear();
            pendingLevel = null;
            HasQuit = false;
            Time.time = 0;
            Time.timeScale = 1;
            Input.EndFrame();
            Input.held.Clear();
        }

        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames && !HasQuit; i++) Frame();
        }

        internal static bool constructing;

        /// <summary>A new component, its constructor run with the time closed to it.</summary>
        internal static Component Construct(Type type)
        {
            constructing = true;
            try
            {
                return (Component)Activator.CreateInstance(type, true);
            }
            finally
            {
                constructing = false;
            }
        }

        static void Frame()
        {
            Time.deltaTime = FrameSeconds * Time.timeScale;
            Time.time += Time.deltaTime;
            if (Time.timeScale > 0)
            {
                RunStarts();
                Broadcast("FixedUpdate");
                RunStarts();
                Triggers();
            }
            RunStarts();
            Broadcast("Update");
            RunStarts();
            drawing = new List<string>();
            foreach (MonoBehaviour b in Behaviours())
            {
                GUI.skin = defaultSkin;
                Invoke(b, "OnGUI");
            }
            Drawn = drawing;
            EndFrame();
        }

        static readonly GUISkin defaultSkin = new GUISkin();

        static void EndFrame()
        {
            foreach (GameObject go in destroyQueue.ToArray()) DestroyNow(go);
            destroyQueue.Clear();
            Input.EndFrame();
            if (pendingLevel != null && !HasQuit)
            {
                string level = pendingLevel;
                pendingLevel = null;
                foreach (GameObject go in objects.ToArray())
                {
                    if (go.transform.parent == null && !go.keepOnLoad) DestroyNow(go);
                }
                Open(level);
                SendToAll("OnLevelWasLoaded", Application.loadedLevel);
            }
        }

        static void DestroyNow(GameObject go)
        {
            foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
            go.transform.parent = null;
            MarkDestroyed(go);
            objects.Remove(go);
        }

        static void MarkDestroyed(GameObject go)
        {
            go.destroyed = true;
            foreach (Component c in go.components) c.destroyed = true;
        }

        public static IEnumerable<GameObject> Active()
        {
            return objects.Where(go => go.activeInHierarchy).ToArray();
        }

        static IEnumerable<MonoBehaviour> Behaviours()
        {
            return Active().SelectMany(go => go.components.OfType<MonoBehaviour>()).ToArray();
        }

        /// <summary>Start for every awake, enabled, active behaviour not yet started, until none is left.</summary>
        static void RunStarts()
        {
            MonoBehaviour[] pending;
            while ((pending = Behaviours().Where(b => b.awoken && !b.started && b.enabled).ToArray()).Length > 0)
            {
                foreach (MonoBehaviour b in pending)
                {
                    b.started = true;
                    Invoke(b, "Start");
                }
            }
        }

        /// <summary>A frame message: to the enabled, started behaviours of active objects.</summary>
        static void Broadcast(string message)
        {
            foreach (MonoBehaviour b in Behaviours())
            {
                if (b.enabled && b.started && b.gameObject.activeInHierarchy) Invoke(b, message);
            }
        }

        /// <summary>An event (a scene loaded, the application quitting): to every behaviour of active objects.</summary>
        internal static void SendToAll(string message, params object[] args)
        {
            foreach (MonoBehaviour b in Behaviours()) Invoke(b, message, args);
        }

        static void Send(GameObject go, string message, Collider2D other)
        {
            foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>().ToArray())
            {
                if (go.activeInHierarchy) Invoke(b, message, other);
            }
        }

        /// <summary>Calls the named message on a behaviour, private ones included; exceptions are logged, as Unity does.</summary>
        internal static void Invoke(Component c, string message, params object[] args)
        {
            if (!(c is MonoBehaviour)) return;
            Type type = c.GetType();
            string key = type.FullName + "." + message;
            if (!messages.TryGetValue(key, out MethodInfo method))
            {
                for (Type t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args.Length);
                }
                messages[key] = method;
            }
            if (method == null) return;
            try
            {
                method.Invoke(c, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }

        /// <summary>Enter, Stay and Exit messages for trigger colliders that overlap another collider.</summary>
        static void Triggers()
        {
            BoxCollider2D[] colliders = Active().SelectMany(go => go.components.OfType<BoxCollider2D>()).Where(c => c.enabled).ToArray();
            HashSet<(Collider2D, Collider2D)> now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < colliders.Length; i++)
            {
                for (int j = i + 1; j < colliders.Length; j++)
                {
                    BoxCollider2D a = colliders[i], b = colliders[j];
                    if ((a.isTrigger || b.isTrigger) && a.gameObject != b.gameObject && a.Overlaps(b)) now.Add((a, b));
                }
            }
            foreach ((Collider2D a, Collider2D b) in now)
            {
                if (!touching.Contains((a, b)))
                {
                    Send(a.gameObject, "OnTriggerEnter2D", b);
                    Send(b.gameObject, "OnTriggerEnter2D", a);
                }
                Send(a.gameObject, "OnTriggerStay2D", b);
                Send(b.gameObject, "OnTriggerStay2D", a);
            }
            foreach ((Collider2D a, Collider2D b) in touching)
            {
                if (now.Contains((a, b)) || a.gameObject.destroyed || b.gameObject.destroyed) continue;
                Send(a.gameObject, "OnTriggerExit2D", b);
                Send(b.gameObject, "OnTriggerExit2D", a);
            }
            touching = now;
        }

        // Input, as the host sets it between frames.

        /// <summary>Key down for one frame, then up for one.</summary>
        public static void Press(KeyCode key)
        {
            Hold(key);
            Release(key);
        }

        public static void Hold(KeyCode key)
        {
            Input.held.Add(key);
            Input.down.Add(key);
            Step();
        }

        public static void Release(KeyCode key)
        {
            Input.held.Remove(key);
            Input.up.Add(key);
            Step();
        }

        /// <summary>Moves the mouse to GUI coordinates (origin top-left) for one frame.</summary>
        public static void Mouse(float x, float y)
        {
            Input.mousePosition = new Vector3(x, Screen.height - y, 0);
            Step();
        }

        /// <summary>A left click at GUI coordinates: the button under it returns true once.</summary>
        public static void Click(float x, float y)
        {
            Input.mouseDown = true;
            Input.click = new Vector2(x, y);
            Mouse(x, y);
        }
    }
}
