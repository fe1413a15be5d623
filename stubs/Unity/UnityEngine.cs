// Stand-in for the Unity engine: not a rebuild, with no rendering, physics, input devices or asset
// files. It keeps the object tree, sends the messages, runs coroutines, and gives a host a frame
// loop (EngineLoop) to drive.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using DG.Tweening;

namespace UnityEngine
{
    public class Object
    {
        /// <summary>
        /// Copies the original's object tree; serialized fields that point into it point into the copy.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent)
        {
            var map = new Dictionary<object, object>();
            // The copy keeps the original's name and tag unchanged, with no "(Clone)" added to the
            // name as Unity does.
            var copy = Copy(original, map);
            foreach (var (from, to) in map)
            {
                for (var type = from.GetType(); type != typeof(Object); type = type.BaseType)
                {
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (field.IsPublic || field.IsDefined(typeof(SerializeField)) || field.IsDefined(typeof(SerializeReference)))
                        {
                            var value = field.GetValue(from);
                            field.SetValue(to, value != null && map.TryGetValue(value, out var mapped) ? mapped : value);
                        }
                    }
                }
            }
            copy.transform.SetParent(parent);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            foreach (var behaviour in copy.GetComponentsInChildren<MonoBehaviour>())
            {
                behaviour.Activate();
            }
            return copy;
        }

        static GameObject Copy(GameObject original, Dictionary<object, object> map)
        {
            var copy = new GameObject { activeSelf = original.activeSelf };
            map[original] = copy;
            map[original.transform] = copy.transform;
            foreach (var component in original.components.Skip(1))
            {
                map[component] = copy.Add(component.GetType());
            }
            foreach (Transform child in original.transform)
            {
                Copy(child.gameObject, map).transform.SetParent(copy.transform, false);
            }
            return copy;
        }

        /// <summary>
        /// Carried out at the end of the frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            // Takes only a GameObject, where Unity also destroys components; at the end of the
            // frame no OnDisable or OnDestroy is sent, the object is only detached, made inactive
            // and its behaviours dropped.
            EngineLoop.destroyed.Add((GameObject)obj);
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            // Searches behaviours only, unlike Unity, which also finds other types such as
            // components that aren't behaviours.
            return EngineLoop.behaviours.Where(b => b.gameObject.activeInHierarchy).OfType<T>().FirstOrDefault();
        }
    }

    public class GameObject : Object
    {
        public string name;
        public string tag = "Untagged";
        internal readonly List<Component> components = new List<Component>();

        /// <summary>
        /// The default name here is "GameObject"; Unity's is "New Game Object".
        /// </summary>
        public GameObject(string name = "GameObject")
        {
            this.name = name;
            Add(typeof(Transform));
        }

        public bool activeSelf { get; internal set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public Transform transform => (Transform)components[0];

        /// <summary>
        /// Sends OnEnable or OnDisable to the behaviours whose active-in-hierarchy state changes.
        /// </summary>
        public void SetActive(bool value)
        {
            if (value == activeSelf)
            {
                return;
            }
            // Finds behaviours only while this object is still active, that is when turning it off.
            foreach (var behaviour in GetComponentsInChildren<MonoBehaviour>())
            {
                behaviour.Send("OnDisable");
            }
            activeSelf = value;
            if (value)
            {
                foreach (var behaviour in GetComponentsInChildren<MonoBehaviour>())
                {
                    behaviour.Activate();
                }
            }
        }

        public T AddComponent<T>() where T : Component
        {
            var component = (T)Add(typeof(T));
            if (component is MonoBehaviour behaviour && activeInHierarchy)
            {
                behaviour.Activate();
            }
            return component;
        }

        internal Component Add(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                EngineLoop.behaviours.Add(behaviour);
            }
            return component;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentsInChildren<T>().FirstOrDefault();
        }

        /// <summary>
        /// Depth first, in child order; inactive objects are left out unless asked for.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return Tree(includeInactive).SelectMany(g => g.components.OfType<T>()).ToArray();
        }

        IEnumerable<GameObject> Tree(bool includeInactive)
        {
            if (includeInactive || activeInHierarchy)
            {
                yield return this;
                foreach (Transform child in transform)
                {
                    foreach (var g in child.gameObject.Tree(includeInactive))
                    {
                        yield return g;
                    }
                }
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag => gameObject.tag;

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return gameObject.GetComponentsInChildren<T>(includeInactive);
        }
    }

    public class Transform : Component, IEnumerable
    {
        readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;

        public Transform parent { get; private set; }
        public int childCount => children.Count;
        public Vector3 right => rotation * Vector3.right;

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
            set => localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        /// <summary>
        /// Makes this the parent's last child.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            var (oldPosition, oldRotation) = (position, rotation);
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays)
            {
                position = oldPosition;
                rotation = oldRotation;
            }
        }

        public IEnumerator GetEnumerator()
        {
            return children.ToArray().GetEnumerator();
        }
    }

    public class MonoBehaviour : Component
    {
        bool awoken;
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(this, routine);
            if (routine.MoveNext())
            {
                EngineLoop.coroutines.Add(coroutine);
            }
            return coroutine;
        }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            return StartCoroutine((IEnumerator)Method(methodName).Invoke(this, new[] { value }));
        }

        internal void Activate()
        {
            if (!awoken)
            {
                awoken = true;
                Send("Awake");
            }
            Send("OnEnable");
        }

        internal void Send(string message)
        {
            Method(message)?.Invoke(this, null);
        }

        MethodInfo Method(string name)
        {
            return GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        }
    }

    public class YieldInstruction
    {
        internal virtual bool keepWaiting => false;
    }

    /// <summary>
    /// Yielding a Coroutine does not wait for it here, since keepWaiting stays false, unlike Unity,
    /// where the caller resumes only when it ends.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        readonly float end;

        public WaitForSeconds(float seconds)
        {
            end = EngineLoop.time + seconds;
        }

        internal override bool keepWaiting => EngineLoop.time < end;
    }

    public class AsyncOperation : YieldInstruction
    {
        internal System.Threading.Tasks.Task task;
        public bool isDone => task.IsCompleted;
        internal override bool keepWaiting => !isDone;
    }

    /// <summary>
    /// The host's frame loop: each frame advances time by a fixed step and runs Start, Update,
    /// coroutines, tweens and pending destroys.
    /// </summary>
    public static class EngineLoop
    {
        public const float deltaTime = 0.02f;
        public static float time { get; private set; }
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<GameObject> destroyed = new List<GameObject>();

        /// <summary>
        /// True while a coroutine (a web request's among them) or a tween still runs.
        /// </summary>
        public static bool Waiting => coroutines.Count > 0 || Tweener.running.Count > 0;

        public static void RunFrame()
        {
            time += deltaTime;
            var active = behaviours.Where(b => b.gameObject.activeInHierarchy).ToArray();
            foreach (var behaviour in active.Where(b => !b.started))
            {
                behaviour.started = true;
                behaviour.Send("Start");
            }
            foreach (var behaviour in active)
            {
                behaviour.Send("Update");
            }
            if (coroutines.Any(c => c.routine.Current is AsyncOperation operation && !operation.isDone))
            {
                System.Threading.Thread.Sleep(1);
            }
            // A coroutine started in Start or Update that yields null resumes in this same frame,
            // unlike Unity, which resumes it the next frame.
            foreach (var coroutine in coroutines.ToArray())
            {
                var waiting = coroutine.routine.Current is YieldInstruction instruction && instruction.keepWaiting;
                if (!coroutine.owner.gameObject.activeInHierarchy || !waiting && !coroutine.routine.MoveNext())
                {
                    coroutines.Remove(coroutine);
                }
            }
            Tweener.Step(deltaTime);
            foreach (var gameObject in destroyed)
            {
                behaviours.RemoveAll(gameObject.GetComponentsInChildren<MonoBehaviour>(true).Contains);
                gameObject.transform.SetParent(null);
                gameObject.activeSelf = false;
            }
            destroyed.Clear();
        }

        /// <summary>
        /// Forgets every object, coroutine and tween, as when another scene is loaded.
        /// </summary>
        public static void Clear()
        {
            behaviours.Clear();
            coroutines.Clear();
            destroyed.Clear();
            Tweener.running.Clear();
            time = 0;
        }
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

        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 right => new Vector3(1, 0, 0);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * t;
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var axis = new Vector3(q.x, q.y, q.z);
            var t = Vector3.Cross(axis, v) * 2;
            return v + t * q.w + Vector3.Cross(axis, t);
        }

        public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

        /// <summary>
        /// Turns z degrees about the z axis, then x about the x axis, then y about the y axis.
        /// </summary>
        public static Quaternion Euler(float x, float y, float z) => Turn(0, 1, 0, y) * Turn(1, 0, 0, x) * Turn(0, 0, 1, z);
        public static Quaternion Euler(Vector3 euler) => Euler(euler.x, euler.y, euler.z);

        static Quaternion Turn(float x, float y, float z, float degrees)
        {
            var half = degrees * MathF.PI / 360;
            return new Quaternion(x * MathF.Sin(half), y * MathF.Sin(half), z * MathF.Sin(half), MathF.Cos(half));
        }

        /// <summary>
        /// The angles that Euler turns back into this rotation, each from 0 to 360.
        /// </summary>
        public Vector3 eulerAngles => new Vector3(
            Degrees(MathF.Asin(Math.Clamp(2 * (w * x - y * z), -1, 1))),
            Degrees(MathF.Atan2(2 * (x * z + w * y), 1 - 2 * (x * x + y * y))),
            Degrees(MathF.Atan2(2 * (x * y + w * z), 1 - 2 * (x * x + z * z))));

        static float Degrees(float radians) => (radians * 180 / MathF.PI + 360) % 360;

        /// <summary>
        /// Blends along the shorter way round.
        /// </summary>
        public static Quaternion Lerp(Quaternion a, Quaternion b, float t)
        {
            var sign = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w < 0 ? -1 : 1;
            var q = new Quaternion(a.x + (sign * b.x - a.x) * t, a.y + (sign * b.y - a.y) * t, a.z + (sign * b.z - a.z) * t, a.w + (sign * b.w - a.w) * t);
            var length = MathF.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return new Quaternion(q.x / length, q.y / length, q.z / length, q.w / length);
        }
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();

        /// <summary>
        /// The upper bound is left out.
        /// </summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            return random.Next(minInclusive, maxExclusive);
        }
    }

    public static class Mathf
    {
        public static int Abs(int value) => Math.Abs(value);
    }

    public static class Debug
    {
        /// <summary>
        /// Writes to standard error, where Unity writes to its console and log.
        /// </summary>
        public static void Log(object message) => Console.Error.WriteLine(message);
    }

    public static class JsonUtility
    {
        /// <summary>
        /// System.Text.Json also fills public properties and leaves private [SerializeField] fields
        /// unset, unlike Unity's JsonUtility, which fills serialized fields only.
        /// </summary>
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        /// <summary>
        /// Fills public fields by name.
        /// </summary>
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
    }

    public class ScriptableObject : Object { }
    public class Sprite : Object { }
    public class Texture : Object { }

    public class Texture2D : Texture
    {
        /// <summary>
        /// Holds the downloaded bytes undecoded; there is no width, height or pixel data as Unity's
        /// Texture2D has.
        /// </summary>
        public byte[] bytes;
    }

    public class Material
    {
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

        public void SetTexture(string name, Texture value) => textures[name] = value;
        public Texture GetTexture(string name) => textures.GetValueOrDefault(name);
    }

    public class MeshRenderer : Component
    {
        Material own;

        /// <summary>
        /// Each renderer has a material of its own.
        /// </summary>
        public Material material => own ??= new Material();
    }

    /// <summary>
    /// Only alpha; Unity's CanvasGroup also has interactable and blocksRaycasts.
    /// </summary>
    public class CanvasGroup : Component
    {
        public float alpha = 1;
    }

    public class SerializeField : Attribute { }
    public class SerializeReference : Attribute { }
    public class SpaceAttribute : Attribute { }
    public class CreateAssetMenuAttribute : Attribute { }

    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }
}

namespace UnityEngine.UI
{
    /// <summary>
    /// No onClick event, unlike Unity's Button, so a host has to run the click's action itself.
    /// </summary>
    public class Button : Component
    {
        public bool interactable = true;
    }
}

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// No fields, and a parameterless constructor, where Unity's takes an EventSystem.
    /// </summary>
    public class PointerEventData { }

    public interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }
}
