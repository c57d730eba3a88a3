// Stand-in for the Unity engine (UnityEngine), which is not on these machines: not Unity itself, only
// the members that this project's scripts and example/ call. Game objects hang in a transform tree
// that carries positions only (no rotation or scale maths), and Player is the small player loop that
// a host steps in place of the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        /// <summary>Copies the whole hierarchy with its components, named "name(Clone)", at position.</summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var copy = original.Copy();
            copy.name += "(Clone)";
            copy.transform.position = position;
            return copy;
        }

        /// <summary>Takes effect at the end of the frame, or t seconds later. Only a game object holds anything to release.</summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            Player.destroys.Add((obj, Player.time + t));
        }

        public static void DestroyImmediate(GameObject obj)
        {
            obj.Remove();
        }

        // No scene is ever unloaded here.
        public static void DontDestroyOnLoad(GameObject obj)
        {
        }
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        internal readonly List<Component> components = new List<Component>();
        internal bool destroyed;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Player.objects.Add(this);
        }

        public Transform transform { get; }
        public GameObject gameObject => this;
        public bool activeSelf { get; private set; } = true;
        internal bool activeInHierarchy => !destroyed && activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component, new() => Attach(new T());

        T Attach<T>(T component) where T : Component
        {
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                Player.waking.Add(behaviour);
            }
            return component;
        }

        internal GameObject Copy()
        {
            var copy = new GameObject(name) { tag = tag, activeSelf = activeSelf };
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localScale = transform.localScale;
            copy.transform.localEulerAngles = transform.localEulerAngles;
            foreach (var component in components.Where(c => !(c is Transform)))
            {
                copy.Attach(component.Clone());
            }
            foreach (var child in transform.children)
            {
                var childCopy = child.gameObject.Copy().transform;
                childCopy.parent = copy.transform;
                childCopy.localPosition = child.localPosition;
            }
            return copy;
        }

        /// <summary>Destroys this object and its children now: they leave their parents and get OnDestroy.</summary>
        internal void Remove()
        {
            if (destroyed)
            {
                return;
            }
            destroyed = true;
            transform.parent = null;
            foreach (var child in transform.children.ToList())
            {
                child.gameObject.Remove();
            }
            foreach (var behaviour in components.OfType<MonoBehaviour>())
            {
                Player.Call(behaviour, "OnDestroy");
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();

        internal Component Clone() => (Component)MemberwiseClone();
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 localPosition;
        Transform parentTransform;
        public Vector3 localScale = Vector3.one;
        public Vector3 localEulerAngles;

        /// <summary>A new parent keeps the world position.</summary>
        public Transform parent
        {
            get => parentTransform;
            set
            {
                var world = position;
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
                position = world;
            }
        }

        public Vector3 position
        {
            get => parentTransform == null ? localPosition : parentTransform.position + localPosition;
            set => localPosition = parentTransform == null ? value : value - parentTransform.position;
        }

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public Transform Find(string childName) => children.Find(c => c.name == childName);
    }

    public class MonoBehaviour : Component
    {
        public void StartCoroutine(IEnumerator routine)
        {
            Player.Resume(this, routine);
        }
    }

    /// <summary>
    /// The engine's side that a host drives: each step of simulated time calls Awake on every new
    /// behaviour, then Start, then Update on the active ones (found by name, as Unity finds them),
    /// resumes coroutines, ends tweens and carries out Destroy.
    /// </summary>
    public static class Player
    {
        public static float time;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> waking = new List<MonoBehaviour>();
        internal static readonly List<MonoBehaviour> live = new List<MonoBehaviour>();
        internal static readonly List<(MonoBehaviour owner, IEnumerator routine, float at)> routines = new List<(MonoBehaviour, IEnumerator, float)>();
        internal static readonly List<DG.Tweening.Tween> tweens = new List<DG.Tweening.Tween>();
        internal static readonly List<(Object obj, float at)> destroys = new List<(Object, float)>();

        /// <summary>Something waits to run: an Awake, a coroutine, a tween or a Destroy.</summary>
        public static bool Busy => waking.Count + routines.Count + tweens.Count + destroys.Count > 0;

        /// <summary>Empties the world before a new scene is built.</summary>
        public static void Clear()
        {
            time = 0f;
            objects.Clear();
            waking.Clear();
            live.Clear();
            routines.Clear();
            tweens.Clear();
            destroys.Clear();
        }

        public static void Step(float seconds = 0.02f)
        {
            time += seconds;
            var woken = waking.ToList();
            waking.Clear();
            woken.ForEach(b => Call(b, "Awake"));
            woken.RemoveAll(b => b.gameObject.destroyed);
            woken.ForEach(b => Call(b, "Start"));
            live.AddRange(woken);
            foreach (var behaviour in live.ToList().Where(b => b.gameObject.activeInHierarchy))
            {
                Call(behaviour, "Update");
            }
            foreach (var r in routines.Where(r => r.at <= time).ToList())
            {
                routines.Remove(r);
                Resume(r.owner, r.routine);
            }
            foreach (var tween in tweens.Where(t => t.end <= time).ToList())
            {
                tweens.Remove(tween);
                tween.Finish();
            }
            foreach (var d in destroys.Where(d => d.at <= time).ToList())
            {
                destroys.Remove(d);
                (d.obj as GameObject)?.Remove();
            }
        }

        /// <summary>Holds the mouse button down at a world point for one frame.</summary>
        public static void Tap(Vector3 point)
        {
            Input.mousePosition = point;
            Input.down = true;
            try
            {
                Step();
            }
            finally
            {
                Input.down = false;
            }
        }

        /// <summary>Steps until nothing waits to run, or until the seconds are up.</summary>
        public static void Run(float seconds = 10f)
        {
            var end = time + seconds;
            do
            {
                Step();
            } while (Busy && time < end);
        }

        internal static void Resume(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.destroyed && routine.MoveNext())
            {
                routines.Add((owner, routine, time + ((routine.Current as WaitForSeconds)?.seconds ?? 0f)));
            }
        }

        internal static void Call(MonoBehaviour behaviour, string method)
        {
            try
            {
                behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(behaviour, null);
            }
            catch (TargetInvocationException e)
            {
                // As in Unity, a script's exception is logged and the frame goes on.
                Debug.Log(e.InnerException);
            }
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public static class Input
    {
        internal static bool down;
        public static Vector3 mousePosition { get; internal set; }

        public static bool GetMouseButtonDown(int button) => down && button == 0;
    }

    public class Camera
    {
        public static Camera main { get; } = new Camera();

        // The screen is the world here: a host taps at world points.
        public Vector3 ScreenToWorldPoint(Vector3 position) => position;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Transform transform => collider?.transform;
    }

    public static class Physics2D
    {
        /// <summary>Only the zero direction that the scripts use: the first active collider whose box holds the point.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) => new RaycastHit2D
        {
            collider = Player.objects.Where(o => o.activeInHierarchy).Select(o => o.GetComponent<Collider2D>())
                .FirstOrDefault(c => c != null
                    && Math.Abs(origin.x - c.transform.position.x) <= c.size.x / 2
                    && Math.Abs(origin.y - c.transform.position.y) <= c.size.y / 2)
        };
    }

    public class Collider2D : Component
    {
        public bool isTrigger;
        // The box around the position that a tap hits, set by the host.
        public Vector2 size = new Vector2(1, 1);
    }

    public class PolygonCollider2D : Collider2D
    {
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new Vector2(0, 0);

        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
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

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 forward => new Vector3(0, 0, 1);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float f) => new Vector3(a.x * f, a.y * f, a.z * f);

        public override string ToString() => $"({x}, {y}, {z})";
    }

    public struct Quaternion
    {
        public static Quaternion identity => default;
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1, 1, 1, 1);
        public static Color yellow => new Color(1, 1, 0, 1);
    }

    public static class Mathf
    {
        public static int RoundToInt(float f) => (int)Math.Round(f);
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();

        /// <summary>From min up to, not including, max.</summary>
        public static int Range(int min, int max) => random.Next(min, max);
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    public class Sprite : Object
    {
    }

    public class Texture : Object
    {
    }

    public class AudioClip : Object
    {
    }

    public class Shader : Object
    {
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Texture mainTexture;

        public Material(Shader shader)
        {
            name = shader.name;
        }
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
        public Material material;
        public Color color = Color.white;
    }

    public class TextMesh : Component
    {
        public string text;
        public Color color = Color.white;
    }

    // No renderer here: an effect only has its material, and playing it draws nothing.
    public class ParticleSystem : Component
    {
        public void Play()
        {
        }
    }

    public class ParticleSystemRenderer : Component
    {
        public Material material;
    }

    /// <summary>A speaker: each clip played is a line on standard output.</summary>
    public class AudioSource : Component
    {
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            Console.WriteLine($"sound {clip.name} at {volumeScale}");
        }
    }
}
