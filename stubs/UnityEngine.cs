// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI, UnityEngine.SceneManagement). It is not the
// engine: only the types and members that the game's scripts use, and Engine.Step, the frame that the
// example and the tests step in place of Unity's player loop. Nothing is drawn; the physics is overlapping
// 2D boxes and one ray test against boxes, enough for an orthographic camera.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2 (float x, float y) { this.x = x; this.y = y; }
        public static Vector2 operator + (Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static float Distance (Vector2 a, Vector2 b) => Mathf.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y));
        public static implicit operator Vector2 (Vector3 v) => new Vector2(v.x, v.y);
        public static implicit operator Vector3 (Vector2 v) => new Vector3(v.x, v.y, 0);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3 (float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 operator * (Vector3 v, float f) => new Vector3(v.x * f, v.y * f, v.z * f);
    }

    public static class Mathf
    {
        public const float Infinity = float.PositiveInfinity;
        public static float Abs (float f) => Math.Abs(f);
        public static float Sqrt (float f) => (float)Math.Sqrt(f);
        public static float Pow (float f, float p) => (float)Math.Pow(f, p);
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute (string header) { }
    }

    public class Object
    {
        public string name;
        internal bool destroyed;

        // Like Unity's, an object is false once destroyed.
        public static implicit operator bool (Object o) => o is not null && !o.destroyed;

        public static T FindObjectOfType<T> () where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        public static T[] FindObjectsOfType<T> () where T : Object =>
            Engine.objects.Where(g => g.activeSelf).SelectMany(g => g.components).OfType<T>().ToArray();

        // A copy of the object with copies of its components.
        public static GameObject Instantiate (GameObject original)
        {
            GameObject copy = new GameObject(original.name + "(Clone)");
            copy.components.Clear();
            foreach (Component c in original.components) {
                // MemberwiseClone also copies the awoken and started flags, so a clone of a
                // behaviour that has already started gets no Awake or Start, unlike Unity, which
                // calls both on the copy.
                Component clone = (Component)c.MemberwiseClone();
                clone.gameObject = copy;
                copy.components.Add(clone);
            }
            copy.SetActive(original.activeSelf);
            return copy;
        }

        public static void Destroy (Object obj)
        {
            // The object is marked and dropped from the scene at once, unlike Unity, which
            // destroys at the end of the frame; a destroyed component stays in its object's list.
            obj.destroyed = true;
            Engine.objects.Remove(obj as GameObject);
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public bool activeSelf { get; private set; } = true;
        public int layer;
        public Transform transform => GetComponent<Transform>();

        public GameObject (string name)
        {
            this.name = name;
            AddComponent<Transform>();
            Engine.objects.Add(this);
        }

        /// <summary>
        /// No OnEnable or OnDisable is called here, unlike Unity.
        /// </summary>
        public void SetActive (bool value) => activeSelf = value;
        public T AddComponent<T> () where T : Component => (T)AddComponent(typeof(T));
        public T GetComponent<T> () => components.OfType<T>().FirstOrDefault();

        public Component AddComponent (Type type)
        {
            Component c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            components.Add(c);
            return c;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T> () => gameObject.GetComponent<T>();
    }

    public class Transform : Component
    {
        public Vector3 position, localPosition, localScale = Vector3.one;
        public Transform parent;
        /// <summary>
        /// Only records the parent; the child's position does not follow it, unlike Unity.
        /// </summary>
        public void SetParent (Transform parent, bool worldPositionStays) => this.parent = parent;
    }

    public class WaitForSeconds
    {
        internal float seconds;
        public WaitForSeconds (float seconds) { this.seconds = seconds; }
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken, started;
        readonly List<IEnumerator> coroutines = new List<IEnumerator>();

        public void StartCoroutine (IEnumerator routine)
        {
            if (routine.MoveNext()) coroutines.Add(routine);
        }

        internal void StepCoroutines ()
        {
            foreach (IEnumerator routine in coroutines.ToList()) {
                if (routine.Current is WaitForSeconds wait && (wait.seconds -= Time.deltaTime) > 0) continue;
                if (!routine.MoveNext()) coroutines.Remove(routine);
            }
        }

        // Unity calls its messages by name, private methods too.
        internal void Send (string message, params object[] args) =>
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, args, null);
    }

    /// <summary>
    /// The frame that Unity's player loop would run: Awake, then Start, for behaviours not yet started;
    /// Update; coroutines; tweens; then OnTriggerEnter2D / OnTriggerExit2D for BoxCollider2D boxes that
    /// begin or stop overlapping. Objects destroyed or deactivated during the step drop out.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly HashSet<(BoxCollider2D, BoxCollider2D)> touching = new HashSet<(BoxCollider2D, BoxCollider2D)>();

        static bool Live (Component c) => c.gameObject.activeSelf && !c.gameObject.destroyed;

        public static void Step (float deltaTime)
        {
            Time.deltaTime = deltaTime * Time.timeScale;
            List<MonoBehaviour> behaviours = Object.FindObjectsOfType<MonoBehaviour>().ToList();
            // Awake runs on the next step, unlike Unity, which calls it as the component is added,
            // so fields set right after AddComponent are already in place.
            foreach (MonoBehaviour b in behaviours.Where(b => !b.awoken && Live(b))) {
                b.awoken = true;
                b.Send("Awake");
            }
            foreach (MonoBehaviour b in behaviours.Where(b => !b.started && Live(b))) {
                b.started = true;
                b.Send("Start");
            }
            foreach (MonoBehaviour b in behaviours.Where(Live)) b.Send("Update");
            foreach (MonoBehaviour b in behaviours.Where(Live)) b.StepCoroutines();
            LeanTween.Step();
            Triggers();
            Input.down.Clear();
            Input.up.Clear();
        }

        static void Triggers ()
        {
            BoxCollider2D[] boxes = Object.FindObjectsOfType<BoxCollider2D>();
            foreach (BoxCollider2D a in boxes) {
                foreach (BoxCollider2D b in boxes) {
                    if (a == b || !Live(a) || !Live(b)) continue;
                    Vector3 p = a.transform.position, q = b.transform.position;
                    // Any two live boxes that overlap get trigger messages, in both directions,
                    // with no Rigidbody2D or isTrigger needed, unlike Unity.
                    bool overlap = Math.Abs(p.x - q.x) * 2 < a.size.x + b.size.x && Math.Abs(p.y - q.y) * 2 < a.size.y + b.size.y;
                    if (overlap ? !touching.Add((a, b)) : !touching.Remove((a, b))) continue;
                    foreach (MonoBehaviour m in a.gameObject.components.OfType<MonoBehaviour>().ToList())
                        m.Send(overlap ? "OnTriggerEnter2D" : "OnTriggerExit2D", b);
                }
            }
            touching.RemoveWhere(pair => !Live(pair.Item1) || !Live(pair.Item2));
        }

        // Unloads the scene: its objects, tweens, touches, input and the scene loaded. PlayerPrefs stay.
        public static void Clear ()
        {
            objects.Clear();
            touching.Clear();
            LeanTween.Clear();
            Input.Clear();
            SceneManagement.SceneManager.active = default;
        }
    }

    public static class Time
    {
        public static float deltaTime;
        public static float timeScale = 1;
    }

    public enum KeyCode { A, Mouse0 }

    // Set from outside; GetKeyDown and GetKeyUp hold for one step.
    public static class Input
    {
        public static Vector3 mousePosition;
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();

        public static bool GetKey (KeyCode key) => held.Contains(key);
        public static bool GetKeyDown (KeyCode key) => down.Contains(key);
        public static bool GetKeyUp (KeyCode key) => up.Contains(key);

        public static void SetKey (KeyCode key, bool pressed)
        {
            if (pressed ? held.Add(key) : held.Remove(key)) (pressed ? down : up).Add(key);
        }

        internal static void Clear ()
        {
            held.Clear();
            down.Clear();
            up.Clear();
        }
    }

    public static class Screen
    {
        /// <summary>
        /// A fixed size, unlike Unity, which gives the device's screen.
        /// </summary>
        public const int width = 1080, height = 1920;
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray (Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction; }
    }

    public struct RaycastHit
    {
        public Vector3 point;
    }

    // An orthographic camera looking along +z; Camera.main is the first active one.
    public class Camera : Component
    {
        public float orthographicSize = 5;
        public static Camera main => Object.FindObjectOfType<Camera>();
        float UnitsPerPixel => 2 * orthographicSize / Screen.height;

        public Ray ScreenPointToRay (Vector3 p)
        {
            Vector3 c = transform.position;
            return new Ray(new Vector3(c.x + (p.x - Screen.width / 2f) * UnitsPerPixel, c.y + (p.y - Screen.height / 2f) * UnitsPerPixel, c.z), new Vector3(0, 0, 1));
        }

        public Vector3 WorldToScreenPoint (Vector3 p)
        {
            Vector3 c = transform.position;
            return new Vector3((p.x - c.x) / UnitsPerPixel + Screen.width / 2f, (p.y - c.y) / UnitsPerPixel + Screen.height / 2f, p.z - c.z);
        }
    }

    public static class LayerMask
    {
        static readonly List<string> layers = new List<string> { "Default" };

        // A name not yet known is given the next layer.
        public static int NameToLayer (string name)
        {
            // Unlike Unity, which returns -1 for an undefined name.
            if (!layers.Contains(name)) layers.Add(name);
            return layers.IndexOf(name);
        }

        public static int GetMask (params string[] names) => names.Aggregate(0, (mask, name) => mask | 1 << NameToLayer(name));
    }

    // A box centred on its object's position.
    public class BoxCollider : Component
    {
        public Vector3 size = Vector3.one;
    }

    public class Collider2D : Component { }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);
    }

    public static class Physics
    {
        // Hits the front face of a box on a layer of the mask; the ray must not run parallel to it.
        public static bool Raycast (Ray ray, out RaycastHit hit, float maxDistance, int layerMask)
        {
            foreach (BoxCollider box in Object.FindObjectsOfType<BoxCollider>()) {
                if ((layerMask & 1 << box.gameObject.layer) == 0) continue;
                Vector3 c = box.transform.position, o = ray.origin, d = ray.direction;
                float t = (c.z - box.size.z / 2 - o.z) / d.z;
                hit = new RaycastHit { point = new Vector3(o.x + d.x * t, o.y + d.y * t, o.z + d.z * t) };
                if (t >= 0 && t <= maxDistance && Math.Abs(hit.point.x - c.x) <= box.size.x / 2 && Math.Abs(hit.point.y - c.y) <= box.size.y / 2)
                    return true;
            }
            hit = default;
            return false;
        }
    }

    public static class PlayerPrefs
    {
        static readonly Dictionary<string, int> ints = new Dictionary<string, int>();
        public static int GetInt (string key, int defaultValue = 0) => ints.TryGetValue(key, out int value) ? value : defaultValue;
        public static void SetInt (string key, int value) => ints[key] = value;
        /// <summary>
        /// Values live only in memory for the run; nothing is written to disk, unlike Unity.
        /// </summary>
        public static void Save () { }
        public static void DeleteAll () => ints.Clear();
    }

    public static class Debug
    {
        public static void Log (object message) => Console.WriteLine(message);
    }

    public static class Application
    {
        public static void OpenURL (string url) => Console.WriteLine("open " + url);
    }

    public class Sprite : Object { }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
    }

    public enum RenderMode { ScreenSpaceOverlay, WorldSpace }

    public class Canvas : Component
    {
        public RenderMode renderMode;
    }

    public class AudioClip : Object { }

    public class AudioSource : Component
    {
        public AudioClip clip;
        public void Play () => Console.WriteLine("play " + clip.name);
        public void PlayOneShot (AudioClip clip) => Console.WriteLine("play " + clip.name);
    }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text;
    }

    public class Image : Component { }

    public class Slider : Component
    {
        float current;
        public float minValue, maxValue = 1;
        public float value { get => current; set => current = Math.Clamp(value, minValue, maxValue); }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    // Records the scene asked for; there are no scene files to load.
    public static class SceneManager
    {
        internal static Scene active;
        public static Scene GetActiveScene () => active;

        public static void LoadScene (string sceneName)
        {
            // The active scene changes at once, while Unity switches at the next frame.
            active.name = sceneName;
            Console.WriteLine("load scene " + sceneName);
        }
    }
}
