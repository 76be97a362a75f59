// Stand-in of Unity (UnityEngine): a plain replacement, not the engine, with only the types and
// members that the game's scripts call. Engine plays Unity's player loop: the host registers its
// scenes and calls Frame() once a frame.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        public static void Destroy(Object obj) { Engine.destroyed.Add(obj); }

        public static void DontDestroyOnLoad(Object target)
        {
            (target as GameObject ?? ((Component)target).gameObject).kept = true;
        }

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            // Only the name with "(Clone)", the position and the rotation carry over in this stub:
            // the copy is a new, active GameObject with no components, unlike Unity, which clones
            // the original's components, children and active state.
            GameObject copy = new GameObject(original.name + "(Clone)");
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            return copy;
        }
    }

    public class Component : Object
    {
        internal bool awoken, started;
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
    }

    public class MonoBehaviour : Component { }

    public class Transform : Component
    {
        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool kept;
        public bool activeSelf { get; private set; } = true;
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            Engine.objects.Add(this);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this, name = name };
            components.Add(component);
            if (activeSelf) Engine.Awake(component);
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            // Transform is kept apart from the components list here, so GetComponent<Transform>()
            // gives null in this stub, unlike Unity, which returns the object's Transform.
            return components.OfType<T>().FirstOrDefault();
        }

        public T[] GetComponents<T>() where T : Component
        {
            return components.OfType<T>().ToArray();
        }

        public void SetActive(bool value)
        {
            activeSelf = value;
            // Activation here only awakes components not yet awoken and deactivation calls
            // nothing, unlike Unity, which also calls OnEnable and OnDisable.
            if (value) components.ToList().ForEach(Engine.Awake);
        }
    }

    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> destroyed = new List<Object>();
        internal static readonly ConcurrentQueue<Action> messages = new ConcurrentQueue<Action>();
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> keysPressed = new HashSet<KeyCode>();
        static readonly Dictionary<int, Action> scenes = new Dictionary<int, Action>();
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static double lastFrame;
        internal static int sceneToLoad = -1;

        /// <summary>What GUI.Label drew in the last frame.</summary>
        public static readonly List<string> labels = new List<string>();

        public static IEnumerable<GameObject> ActiveObjects { get { return objects.Where(o => o.activeSelf).ToList(); } }

        public static void RegisterScene(int buildIndex, Action build) { scenes[buildIndex] = build; }

        public static void Press(KeyCode key) { lock (keysPressed) keysPressed.Add(key); }

        /// <summary>Destroys every object, kept ones too, and forgets pending input and loads.</summary>
        public static void Reset()
        {
            objects.Clear();
            destroyed.Clear();
            messages.Clear();
            lock (keysPressed) keysPressed.Clear();
            sceneToLoad = -1;
        }

        internal static void Awake(Component component)
        {
            if (component.awoken) return;
            component.awoken = true;
            Call(component, "Awake");
        }

        static void Call(Component component, string method)
        {
            MethodInfo m = component.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            try { m?.Invoke(component, null); }
            catch (TargetInvocationException e) { Debug.Log(e.InnerException); }
        }

        static IEnumerable<Component> Running()
        {
            return ActiveObjects.SelectMany(o => o.components.ToList());
        }

        /// <summary>Runs one frame: Start, Update and OnGUI of every component, then Destroy and LoadScene.</summary>
        public static void Frame()
        {
            double now = clock.Elapsed.TotalSeconds;
            Time.deltaTime = (float)(now - lastFrame);
            lastFrame = now;
            keysDown.Clear();
            lock (keysPressed) { keysDown.UnionWith(keysPressed); keysPressed.Clear(); }
            while (messages.TryDequeue(out Action message)) message();
            foreach (Component c in Running())
            {
                if (!c.started) { c.started = true; Call(c, "Start"); }
                Call(c, "Update");
            }
            labels.Clear();
            foreach (Component c in Running()) Call(c, "OnGUI");
            foreach (Object o in destroyed)
            {
                // Objects removed here, and those dropped on a scene load, get no OnDestroy call
                // in this stub, unlike Unity, which calls OnDestroy on their scripts.
                if (o is Component c) c.gameObject.components.Remove(c);
                else objects.Remove((GameObject)o);
            }
            destroyed.Clear();
            if (sceneToLoad < 0) return;
            int index = sceneToLoad;
            sceneToLoad = -1;
            objects.RemoveAll(o => !o.kept);
            scenes[index]();
        }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    }

    public struct Quaternion
    {
        public float x, y, z, w;
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public enum KeyCode { B, C, F, S }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) { return Engine.keysDown.Contains(key); }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    public static class GUI
    {
        public static void Label(Rect position, string text) { Engine.labels.Add(text); }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
    }

    public static class Mathf
    {
        public static int Clamp(int value, int min, int max) { return value < min ? min : value > max ? max : value; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(int sceneBuildIndex) { Engine.sceneToLoad = sceneBuildIndex; }
    }
}
