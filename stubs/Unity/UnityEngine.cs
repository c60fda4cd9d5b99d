// Stand-in for the Unity engine (UnityEngine): only what the project's scripts and the example host call.
// Unity does not run here; this runs the scripts' lifecycle, coroutines and frame loop in plain .NET.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        // Deep copy of the hierarchy; each component's fields are copied, references inside the copy remapped.
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var map = new Dictionary<Object, Object>();
            GameObject copy = Clone(original as GameObject ?? ((Component)(Object)original).gameObject, parent, map);
            foreach (var pair in map)
            {
                if (pair.Key is Component from && !(from is Transform))
                {
                    for (Type t = from.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
                    {
                        // Unlike Unity, which copies only serialized fields, every instance field
                        // declared below MonoBehaviour is copied here, private ones included.
                        // UnityEvent fields are skipped, so the copy keeps the fresh empty events
                        // its constructor made and gets none of the original's listeners.
                        foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        {
                            object value = field.GetValue(from);
                            if (value is Events.UnityEvent) continue;
                            if (value is Object o && map.ContainsKey(o)) value = map[o];
                            field.SetValue(pair.Value, value);
                        }
                    }
                }
            }
            copy.Enable();
            return (T)map[original];
        }

        static GameObject Clone(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name);
            copy.transform.SetParent(parent);
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (Component c in source.components.Where(c => !(c is Transform)))
            {
                map[c] = copy.Attach((Component)Activator.CreateInstance(c.GetType()));
            }
            foreach (Transform child in source.transform.children.ToList()) Clone(child.gameObject, copy.transform, map);
            copy.transform.localScale = source.transform.localScale;
            copy.activeSelf = source.activeSelf;
            return copy;
        }

        /// <summary>
        /// Unlike Unity, destruction is immediate rather than at the end of the frame, and only a
        /// GameObject is accepted, so a component fails the cast. No OnDisable or OnDestroy is
        /// sent; the subtree leaves the engine and coroutines whose owner is no longer listed are
        /// dropped.
        /// </summary>
        public static void Destroy(Object obj)
        {
            var go = (GameObject)obj;
            go.transform.SetParent(null);
            foreach (GameObject o in go.Tree()) Engine.objects.Remove(o);
            Engine.coroutines.RemoveAll(c => !Engine.objects.Contains(c.owner.gameObject));
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public Vector3 localScale = Vector3.one;
        public Vector3 localEulerAngles;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        /// <summary>
        /// Adds each angle to the stored Euler angles and wraps the result into 0–360, so 10 plus
        /// −40 gives 330. Unity composes rotations in local space, which differs from this once
        /// more than one axis turns.
        /// </summary>
        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            localEulerAngles = new Vector3(Wrap(localEulerAngles.x + xAngle), Wrap(localEulerAngles.y + yAngle), Wrap(localEulerAngles.z + zAngle));
        }

        static float Wrap(float angle) => (angle % 360 + 360) % 360;
    }

    public class RectTransform : Transform { }

    public class MonoBehaviour : Component
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine { owner = this, routine = routine };
            Engine.coroutines.Add(co);
            Engine.Step(co);
            return co;
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine co in Engine.coroutines.Where(c => c.owner == this)) co.stopped = true;
            Engine.coroutines.RemoveAll(c => c.owner == this);
        }

        /// <summary>
        /// Empty in this stub, unlike Unity, which cancels pending Invoke calls of that method.
        /// </summary>
        public void CancelInvoke(string methodName) { }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool stopped;
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public Transform transform { get; }
        public bool activeSelf { get; internal set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            // Every object gets a RectTransform here, whereas a new GameObject in Unity has a
            // plain Transform.
            transform = (Transform)Attach(new RectTransform());
            Engine.objects.Add(this);
        }

        internal Component Attach(Component c)
        {
            c.gameObject = this;
            c.name = name;
            components.Add(c);
            return c;
        }

        internal IEnumerable<GameObject> Tree() => new[] { this }.Concat(transform.children.SelectMany(t => t.gameObject.Tree()));

        public T AddComponent<T>() where T : Component, new()
        {
            T c = (T)Attach(new T());
            Serializer.Fill(c, 0);
            if (activeInHierarchy && c is MonoBehaviour m)
            {
                Engine.Awake(m);
                Engine.Send(m, "OnEnable");
            }
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// Deactivating sends no OnDisable here, unlike Unity.
        /// </summary>
        public void SetActive(bool value)
        {
            bool was = activeInHierarchy;
            activeSelf = value;
            if (!was && activeInHierarchy) Enable();
        }

        // Awake (once) and OnEnable for this object and its active children, as when it becomes active in the hierarchy.
        internal void Enable()
        {
            if (!activeInHierarchy) return;
            List<MonoBehaviour> behaviours = components.OfType<MonoBehaviour>().ToList();
            foreach (MonoBehaviour m in behaviours) Engine.Awake(m);
            foreach (MonoBehaviour m in behaviours) Engine.Send(m, "OnEnable");
            foreach (Transform child in transform.children.ToList()) child.gameObject.Enable();
        }
    }

    // Creates null public/[SerializeField] fields whose type is a [Serializable] class, as Unity's serializer does.
    static class Serializer
    {
        internal static void Fill(object target, int depth)
        {
            if (depth > 7) return;
            foreach (FieldInfo field in target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                Type t = field.FieldType;
                bool serialized = field.IsPublic || field.IsDefined(typeof(SerializeField), true);
                if (serialized && field.GetValue(target) == null && t.IsClass && t.IsSerializable && t != typeof(string) && !t.IsArray
                    && !t.IsGenericType && !typeof(Delegate).IsAssignableFrom(t) && !typeof(Object).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null)
                {
                    object value = Activator.CreateInstance(t);
                    field.SetValue(target, value);
                    Fill(value, depth + 1);
                }
            }
        }
    }

    // The frame loop that the host drives.
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static double lastFrame;

        internal static void Awake(MonoBehaviour m)
        {
            if (m.awoken) return;
            m.awoken = true;
            Send(m, "Awake");
        }

        internal static void Send(MonoBehaviour m, string method)
        {
            MethodInfo info = m.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            try { info?.Invoke(m, null); }
            catch (TargetInvocationException e) { Debug.Log("exception: " + e.InnerException); }
        }

        internal static void Step(Coroutine co)
        {
            bool alive;
            try { alive = co.routine.MoveNext(); }
            catch (Exception e) { Debug.Log("exception: " + e); alive = false; }
            if (!alive || co.stopped) coroutines.Remove(co);
        }

        public static void Frame()
        {
            double now = clock.Elapsed.TotalSeconds;
            Time.deltaTime = (float)(now - lastFrame);
            lastFrame = now;
            List<MonoBehaviour> behaviours = objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
            foreach (MonoBehaviour m in behaviours.Where(m => !m.started))
            {
                m.started = true;
                Send(m, "Start");
            }
            foreach (MonoBehaviour m in behaviours) Send(m, "Update");
            foreach (Coroutine co in coroutines.ToList())
            {
                if (co.stopped || (co.routine.Current is YieldInstruction wait && wait.keepWaiting)) continue;
                Step(co);
            }
        }

        // Runs frames until no coroutine is left, or for at most capSeconds.
        public static void RunUntilIdle(double capSeconds = 30)
        {
            double end = clock.Elapsed.TotalSeconds + capSeconds;
            lastFrame = clock.Elapsed.TotalSeconds;
            do
            {
                Thread.Sleep(10);
                Frame();
            }
            while (coroutines.Count > 0 && clock.Elapsed.TotalSeconds < end);
        }

        public static void Reset()
        {
            objects.Clear();
            coroutines.Clear();
            PlayerPrefs.prefs = null;
            MaterialUI.DialogManager.openAlert = null;
        }
    }

    public class YieldInstruction
    {
        internal virtual bool keepWaiting => false;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        readonly DateTime until;
        /// <summary>
        /// Waits on wall-clock UTC time, unlike Unity's WaitForSeconds, which counts scaled game
        /// time.
        /// </summary>
        public WaitForSeconds(float seconds) { until = DateTime.UtcNow.AddSeconds(seconds); }
        internal override bool keepWaiting => DateTime.UtcNow < until;
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine("log: " + message);
    }

    public static class Application
    {
        public static string persistentDataPath
        {
            get
            {
                // Unity gives a per-platform folder. Here it is PERSISTENT_DATA_PATH, or a data
                // folder under the working directory when that variable is unset or empty, and the
                // folder is created on each read.
                string path = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
                path = Path.GetFullPath(string.IsNullOrEmpty(path) ? "data" : path);
                Directory.CreateDirectory(path);
                return path;
            }
        }
    }

    // Kept as JSON in a file in persistentDataPath; written on every change.
    public static class PlayerPrefs
    {
        internal static Dictionary<string, object> prefs;
        static string loadedFrom;

        static string File => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, object> Prefs
        {
            get
            {
                if (prefs == null || loadedFrom != File)
                {
                    loadedFrom = File;
                    prefs = System.IO.File.Exists(File) ? Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(System.IO.File.ReadAllText(File), new Newtonsoft.Json.JsonSerializerSettings { DateParseHandling = Newtonsoft.Json.DateParseHandling.None }) : new Dictionary<string, object>();
                }
                return prefs;
            }
        }

        static void Set(string key, object value)
        {
            Prefs[key] = value;
            Save();
        }

        static void Save() => System.IO.File.WriteAllText(File, Newtonsoft.Json.JsonConvert.SerializeObject(Prefs));

        public static string GetString(string key, string defaultValue = "") => Prefs.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
        public static int GetInt(string key, int defaultValue = 0) => Prefs.TryGetValue(key, out object v) && !(v is string) ? Convert.ToInt32(v) : defaultValue;
        public static void SetString(string key, string value) => Set(key, value);
        public static void SetInt(string key, int value) => Set(key, value);
        public static bool HasKey(string key) => Prefs.ContainsKey(key);

        public static void DeleteKey(string key)
        {
            Prefs.Remove(key);
            Save();
        }
    }

    public static class JsonUtility
    {
        /// <summary>
        /// Newtonsoft here also fills public properties and skips private [SerializeField] fields,
        /// unlike Unity's JsonUtility, which reads only serializable fields.
        /// </summary>
        public static T FromJson<T>(string json) => Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 operator *(Vector3 v, float f) => new Vector3(v.x * f, v.y * f, v.z * f);
        public override string ToString() => $"({x:0.##}, {y:0.##}, {z:0.##})";
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1, 1, 1);
        public static Color black => new Color(0, 0, 0);
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TextAreaAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
}
