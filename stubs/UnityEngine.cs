// Stand-in for the Unity engine: a plain, headless replacement of the members JokeCards calls, so its
// code can run without the engine. Objects, components and transforms, Instantiate and Destroy, the
// Awake/Start/Update/OnDisable/OnDestroy messages, coroutines, and Time.Frame, the stand-in's own call
// that advances the clock and runs one frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;
        internal bool kept;

        public static implicit operator bool(Object o) => o is not null && !o.destroyed;
        public static bool operator ==(Object a, Object b) => a ? ReferenceEquals(a, b) : !b;
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static GameObject Instantiate(GameObject original, Transform parent = null)
        {
            GameObject copy = GameObject.Clone(original, parent);
            copy.name = original.name + "(Clone)";
            return copy;
        }

        /// <summary>
        /// Destruction happens at once in this stub, unlike Unity, which delays it until the end of
        /// the current frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject g)
            {
                foreach (Transform child in g.transform) Destroy(child.gameObject);
                foreach (Component c in g.components.ToList()) c.Kill();
                g.destroyed = true;
                g.transform.parent = null;
                GameObject.all.Remove(g);
            }
            else if (obj is Component c && !(c is Transform))
            {
                c.gameObject.components.Remove(c);
                c.Kill();
            }
        }

        /// <summary>
        /// Only a GameObject is accepted here and only a flag is set, unlike Unity, which also
        /// accepts a component and keeps its whole object across scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object obj) => ((GameObject)obj).kept = true;
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        public Transform transform;
        public bool activeSelf = true;

        public GameObject(string name = "GameObject", params Type[] components)
        {
            this.name = name;
            all.Add(this);
            bool ui = components.Any(t => typeof(RectTransform).IsAssignableFrom(t) || typeof(UI.Graphic).IsAssignableFrom(t));
            transform = Attach(ui ? new RectTransform() : new Transform());
            // As for a prefab, every component is in place before any of them wakes.
            foreach (Component c in components.Where(t => !typeof(Transform).IsAssignableFrom(t)).Select(t => Attach((Component)Activator.CreateInstance(t))).ToList()) c.Wake();
        }

        internal GameObject(string name, Transform parent, params Type[] components) : this(name, components) => transform.parent = parent;

        internal bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        internal T Attach<T>(T c) where T : Component
        {
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour b) MonoBehaviour.live.Add(b);
            return c;
        }

        /// <summary>A copy with fresh components, their public fields copied and no mutable setting shared.</summary>
        internal static GameObject Clone(GameObject source, Transform parent)
        {
            GameObject copy = new GameObject(source.name, parent, source.transform.GetType()) { activeSelf = source.activeSelf };
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localScale = source.transform.localScale;
            foreach (Component original in source.components.Where(c => !(c is Transform)))
            {
                Component c = copy.Attach((Component)Activator.CreateInstance(original.GetType()));
                // Only public fields are copied, and a field holding a plain reference object gets
                // a shallow copy, unlike Unity, which copies serialized fields, private ones
                // marked SerializeField included.
                foreach (FieldInfo f in original.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                {
                    object v = f.GetValue(original);
                    f.SetValue(c, v is null || v is string || v is ValueType || v is Object ? v : typeof(object).GetMethod("MemberwiseClone", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(v, null));
                }
            }
            foreach (Transform child in source.transform) Clone(child.gameObject, copy.transform);
            // Every copied component wakes even when the copy is inactive, unlike Unity, which
            // delays Awake until the object becomes active.
            foreach (Component c in copy.components) c.Wake();
            return copy;
        }

        /// <summary>
        /// Only the flag changes in this stub; Unity also sends OnEnable or OnDisable, and Awake on
        /// a first activation.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component
        {
            T c = Attach(Activator.CreateInstance<T>());
            c.Wake();
            return c;
        }

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() where T : Component => components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>() where T : Component => GetComponentsInChildren<T>().FirstOrDefault();

        /// <summary>
        /// Components on inactive children are included here, unlike Unity, whose default skips
        /// them.
        /// </summary>
        public T[] GetComponentsInChildren<T>() where T : Component =>
            GetComponents<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>())).ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        internal virtual void Wake() { }

        internal virtual void Kill() => destroyed = true;

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() where T : Component => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() where T : Component => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() where T : Component => gameObject.GetComponentsInChildren<T>();

        public T GetComponentInParent<T>() where T : Component =>
            GetComponent<T>() ?? transform.parent?.GetComponentInParent<T>();
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform _parent;
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;

        public Transform parent
        {
            get => _parent;
            set
            {
                _parent?.children.Remove(this);
                _parent = value;
                value?.children.Add(this);
            }
        }

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public Transform Find(string n) => children.FirstOrDefault(c => c.gameObject.name == n);
        /// <summary>
        /// A root transform throws here, unlike Unity, which gives its index among the scene's root
        /// objects.
        /// </summary>
        public int GetSiblingIndex() => parent.children.IndexOf(this);
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public class RectTransform : Transform { }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal static readonly List<MonoBehaviour> live = new List<MonoBehaviour>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        internal bool started;

        internal void Send(string message)
        {
            if (!messages.TryGetValue((GetType(), message), out MethodInfo m))
            {
                messages[(GetType(), message)] = m = GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            }
            m?.Invoke(this, null);
        }

        internal override void Wake() => Send("Awake");

        internal override void Kill()
        {
            base.Kill();
            live.Remove(this);
            if (gameObject.activeInHierarchy) Send("OnDisable");
            Send("OnDestroy");
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine c = new Coroutine { routine = routine, owner = this };
            c.Step();
            Coroutine.running.Add(c);
            return c;
        }

        public void StopCoroutine(Coroutine routine) => routine.done = true;
    }

    public class Coroutine
    {
        internal static readonly List<Coroutine> running = new List<Coroutine>();
        internal IEnumerator routine;
        internal MonoBehaviour owner;
        internal bool done;

        internal void Step()
        {
            // Only a CustomYieldInstruction holds the routine back; a yielded Coroutine or
            // IEnumerator is passed over, unlike Unity, which waits for it to finish.
            if (!(routine.Current is CustomYieldInstruction wait && wait.keepWaiting))
            {
                done |= !routine.MoveNext();
            }
        }
    }

    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    public class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) => this.predicate = predicate;
        public override bool keepWaiting => !predicate();
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly float end;
        public WaitForSecondsRealtime(float time) => end = Time.time + time;
        public override bool keepWaiting => Time.time < end;
    }

    public static class Time
    {
        public static float time;
        public static float deltaTime;
        public static int frameCount;

        /// <summary>
        /// Stand-in only: advances the clock by deltaTime and runs one frame: Start for the behaviours
        /// that have not started, Update for all, then one step of every coroutine.
        /// </summary>
        public static void Frame(float deltaTime = 0.02f)
        {
            Time.deltaTime = deltaTime;
            time += deltaTime;
            frameCount++;
            List<MonoBehaviour> behaviours = MonoBehaviour.live.Where(b => b.gameObject.activeInHierarchy).ToList();
            // Start and Update go to disabled behaviours too, unlike Unity, which sends neither
            // while enabled is false.
            foreach (MonoBehaviour b in behaviours.Where(b => !b.started))
            {
                b.started = true;
                if (b) b.Send("Start");
            }
            foreach (MonoBehaviour b in behaviours.Where(b => b)) b.Send("Update");
            foreach (Coroutine c in Coroutine.running.ToList().Where(c => !c.done && c.owner)) c.Step();
            Coroutine.running.RemoveAll(c => c.done || !c.owner);
        }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public float this[int index] => index == 0 ? x : y;
        public float magnitude => MathF.Sqrt(x * x + y * y);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(float d, Vector3 a) => new Vector3(d * a.x, d * a.y, d * a.z);
        public static float Distance(Vector3 a, Vector3 b) => MathF.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));
    }

    public struct Quaternion { }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color red => new Color(1f, 0f, 0f, 1f);
        public static Color white => new Color(1f, 1f, 1f, 1f);
        public static Color Lerp(Color x, Color y, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t);
        }
        public static bool operator ==(Color x, Color y) => x.r == y.r && x.g == y.g && x.b == y.b && x.a == y.a;
        public static bool operator !=(Color x, Color y) => !(x == y);
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
        public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static float Pow(float f, float p) => MathF.Pow(f, p);
        public static float Abs(float f) => Math.Abs(f);
        public static int RoundToInt(float f) => (int)Math.Round(f, MidpointRounding.ToEven);
    }

    public static class Random
    {
        private static readonly System.Random random = new System.Random();
        public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public static class ColorUtility
    {
        public static string ToHtmlStringRGBA(Color c) =>
            string.Concat(new[] { c.r, c.g, c.b, c.a }.Select(v => Mathf.RoundToInt(Mathf.Clamp01(v) * 255f).ToString("X2")));
    }

    public class Animator : Behaviour
    {
        public float speed = 1f;
        /// <summary>
        /// Play does nothing in this stub, unlike Unity, which moves the animator into the state
        /// with that hash.
        /// </summary>
        public void Play(int stateNameHash) { }
    }

    public class SpriteMask : Behaviour { }

    public class SpriteRenderer : Behaviour { }

    public class ScriptableObject : Object { }

    /// <summary>
    /// Reads the stand-in's plain bundle format: one object a line, its name then its component types,
    /// indented two spaces a level below its parent; a line starting with # is a comment.
    /// </summary>
    public class AssetBundle : Object
    {
        private readonly Dictionary<string, GameObject> assets = new Dictionary<string, GameObject>();

        public T LoadAsset<T>(string name) where T : Object => assets.TryGetValue(name, out GameObject g) ? g as T : null;

        public static AssetBundle LoadFromStream(Stream stream)
        {
            AssetBundle bundle = new AssetBundle();
            List<Transform> path = new List<Transform>();
            foreach (string line in new StreamReader(stream).ReadToEnd().Split('\n').Where(l => l.Trim() != "" && !l.StartsWith("#")))
            {
                int depth = (line.Length - line.TrimStart().Length) / 2;
                string[] words = line.Trim().Split(' ');
                Type[] types = words.Skip(1).Select(w => typeof(Object).Assembly.GetTypes().First(t => t.Name == w)).ToArray();
                GameObject g = new GameObject(words[0], depth == 0 ? null : path[depth - 1], types);
                if (depth == 0)
                {
                    DontDestroyOnLoad(g);
                    bundle.assets[g.name] = g;
                }
                path.RemoveRange(depth, path.Count - depth);
                path.Add(g.transform);
            }
            return bundle;
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class Image : Graphic { }
}
