// Stand-in for the Unity engine: only the members FastFeet's scripts call, and the player loop that
// runs a loaded scene one frame of 0.02 s at a time (Awake, Start, FixedUpdate, Update, coroutines, tweens).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public class SerializeFieldAttribute : Attribute { }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 operator *(float k, Vector3 v) => new Vector3(k * v.x, k * v.y, k * v.z);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0:0.###},{1:0.###},{2:0.###}", x, y, z);
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            a = 1;
        }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", r, g, b);
    }

    public static class Mathf
    {
        public static float Sin(float f) => (float)Math.Sin(f);
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();
        public static int Range(int min, int max) => random.Next(min, max);
    }

    public static class Time
    {
        /// <summary>
        /// This stub gives 0.02 for every frame, unlike Unity, where deltaTime is the measured
        /// length of the last frame.
        /// </summary>
        public static float deltaTime => 0.02f;
        public static float time;
    }

    public enum KeyCode { Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9 }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        // Host side: the key is down during the next frame.
        public static void Press(KeyCode key) => down.Add(key);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    public static class Application
    {
        public static string dataPath = Path.Combine(AppContext.BaseDirectory, "Data");
        public static string temporaryCachePath => Path.GetTempPath();
        public static bool quitRequested;
        /// <summary>
        /// Only sets a flag that the host's loop checks, unlike Unity, where Quit closes the
        /// player.
        /// </summary>
        public static void Quit() => quitRequested = true;
    }

    public static class JsonUtility
    {
        /// <summary>
        /// With these options, System.Text.Json reads and writes public fields and public
        /// properties but not private [SerializeField] fields. Unity's JsonUtility includes those
        /// fields and skips properties.
        /// </summary>
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };
        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), options);
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
    }

    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string name, string value) => fields.Add(new KeyValuePair<string, string>(name, value));
        public void AddField(string name, int value) => AddField(name, value.ToString());
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class WaitForFixedUpdate { }

    public class AsyncOperation
    {
        internal Func<bool> done;
        public bool isDone => done();
    }

    public class Transform
    {
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
    }

    public class GameObject
    {
        public string name;
        public GameObject parent;
        public readonly Transform transform = new Transform();
        readonly List<Component> components = new List<Component>();
        bool active = true;

        public GameObject(string name, GameObject parent = null)
        {
            this.name = name;
            this.parent = parent;
            PlayerLoop.objects.Add(this);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && (parent == null || parent.activeInHierarchy);

        public void SetActive(bool value)
        {
            // Only the flag changes here; Unity also calls OnEnable or OnDisable on the object's
            // components.
            active = value;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            // Awake and Start both wait for the first frame that finds the object active, whereas
            // Unity calls Awake inside AddComponent when the object is active.
            PlayerLoop.unstarted.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
    }

    public class Component
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        /// <summary>
        /// Searches inactive children too, unlike Unity's parameterless call, which skips
        /// components on inactive objects.
        /// </summary>
        public T GetComponentInChildren<T>() where T : class => InChildren<T>(gameObject);

        static T InChildren<T>(GameObject o) where T : class => o.GetComponent<T>()
            ?? PlayerLoop.objects.Where(child => child.parent == o).Select(InChildren<T>).FirstOrDefault(c => c != null);
    }

    public class MonoBehaviour : Component
    {
        public void StartCoroutine(IEnumerator routine) => PlayerLoop.Start(routine);
        public static void print(object message) => Debug.Log(message);

        public static T FindObjectOfType<T>() => PlayerLoop.objects.Where(o => o.activeInHierarchy)
            .Select(o => o.GetComponent<T>()).FirstOrDefault(c => c != null);
    }

    // The host's side: the objects of the loaded scene and the frames that run them.
    public static class PlayerLoop
    {
        class Routine
        {
            public IEnumerator body;
            public float until;
            public int frame;
        }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> unstarted = new List<Component>();
        static readonly List<Routine> routines = new List<Routine>();
        static int frameCount;

        public static IEnumerable<GameObject> Objects => objects;

        public static void Reset()
        {
            objects.Clear();
            unstarted.Clear();
            routines.Clear();
            LeanTween.tweens.Clear();
            Input.down.Clear();
            Time.time = 0;
            Application.quitRequested = false;
        }

        public static void Frame()
        {
            frameCount++;
            Time.time += Time.deltaTime;
            List<Component> starting = unstarted.Where(c => c.gameObject.activeInHierarchy).ToList();
            unstarted.RemoveAll(starting.Contains);
            starting.ForEach(c => Call(c, "Awake"));
            starting.ForEach(c => Call(c, "Start"));
            CallAll("FixedUpdate");
            Resume(true);
            CallAll("Update");
            Resume(false);
            LeanTween.Update();
            Input.down.Clear();
        }

        internal static void Start(IEnumerator body)
        {
            Routine routine = new Routine { body = body };
            routines.Add(routine);
            Step(routine);
        }

        static void CallAll(string method)
        {
            foreach (Component c in objects.Where(o => o.activeInHierarchy).SelectMany(o => o.GetComponents<Component>()).ToList())
            {
                if (!unstarted.Contains(c))
                    Call(c, method);
            }
        }

        static void Call(Component c, string method)
        {
            MethodInfo m = c.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            if (m != null)
                Guard(() => m.Invoke(c, null));
        }

        static void Resume(bool fixedPhase)
        {
            foreach (Routine r in routines.ToList())
            {
                object wait = r.body.Current;
                if (r.frame == frameCount || (wait is WaitForFixedUpdate) != fixedPhase || Time.time < r.until - 0.001f
                    || (wait is AsyncOperation op && !op.isDone))
                    continue;
                Step(r);
            }
        }

        static void Step(Routine r)
        {
            r.frame = frameCount;
            bool more = false;
            if (!Guard(() => more = r.body.MoveNext()) || !more)
                routines.Remove(r);
            else if (r.body.Current is WaitForSeconds wait)
                r.until = Time.time + wait.seconds;
        }

        public static bool Guard(Action action)
        {
            try
            {
                action();
                return true;
            }
            catch (Exception e)
            {
                Debug.LogError(e is TargetInvocationException ? e.InnerException : e);
                return false;
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager { }
}
