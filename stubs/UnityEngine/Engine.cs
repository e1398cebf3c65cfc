// Stand-in for the Unity engine (UnityEngine): objects, components, message methods, coroutines,
// time, keyboard, box colliders and textures. No rendering and no collision physics. Unity is not
// served by any registry here; only the members that src/ and the example call, and Engine, through
// which a host (the example, the tests) lays out a scene and runs its frames.
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>The host's side: a fresh scene, prefabs, and one call a frame.</summary>
    public static class Engine
    {
        class Routine
        {
            public IEnumerator body;
            public object wait;
            public float until;
            public int frame;
        }

        internal static readonly List<GameObject> scene = new List<GameObject>();
        static readonly List<Routine> routines = new List<Routine>();
        static int frame;

        /// <summary>Destroys the scene's objects and resets time, keyboard and coroutines.</summary>
        public static void NewScene()
        {
            foreach (var behaviour in Object.FindObjectsOfType<MonoBehaviour>())
                behaviour.Send("OnDestroy");
            foreach (var gameObject in scene)
                gameObject.inScene = false;
            scene.Clear();
            routines.Clear();
            frame = 0;
            Time.time = 0;
            Time.timeScale = 1f;
            Input.SetHeldKeys();
            Input.EndFrame();
        }

        /// <summary>Takes an object and its children out of the scene as a prefab asset.</summary>
        public static void MakePrefab(GameObject gameObject) => Leave(gameObject);

        /// <summary>
        /// One frame: the fixed step (FixedUpdate, rigidbodies moving by their velocity, then the
        /// WaitForFixedUpdate coroutines), Update, the other coroutines, LateUpdate; then time advances.
        /// </summary>
        public static void Frame()
        {
            Send("FixedUpdate");
            foreach (var body in Object.FindObjectsOfType<Rigidbody>())
                body.transform.position += body.velocity * Time.fixedDeltaTime;
            Resume(r => r.wait is WaitForFixedUpdate);
            Send("Update");
            Resume(r => r.wait == null ? r.frame < frame : r.wait is WaitForSeconds && Time.time >= r.until);
            Send("LateUpdate");
            Time.time += Time.deltaTime;
            frame++;
            Input.EndFrame();
        }

        /// <summary>Starts the behaviours that have not started yet, then sends the message to all.</summary>
        static void Send(string message)
        {
            foreach (var behaviour in Object.FindObjectsOfType<MonoBehaviour>())
                if (!behaviour.started)
                {
                    behaviour.started = true;
                    behaviour.Send("Start");
                }
            foreach (var behaviour in Object.FindObjectsOfType<MonoBehaviour>())
                behaviour.Send(message);
        }

        /// <summary>Runs the coroutine to its next yield and keeps what it waits for.</summary>
        internal static void Run(IEnumerator body)
        {
            if (!body.MoveNext())
                return;
            var routine = new Routine { body = body, wait = body.Current, frame = frame };
            if (routine.wait is WaitForSeconds seconds)
                routine.until = Time.time + seconds.seconds;
            routines.Add(routine);
        }

        static void Resume(System.Predicate<Routine> ready)
        {
            var due = routines.FindAll(ready);
            routines.RemoveAll(ready);
            foreach (var routine in due)
                Run(routine.body);
        }

        internal static void Leave(GameObject gameObject)
        {
            gameObject.inScene = false;
            scene.Remove(gameObject);
            foreach (var child in gameObject.transform.children)
                Leave(child.gameObject);
        }
    }

    public class Object
    {
        public static implicit operator bool(Object o) => o != null;

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var copy = original.Copy(null);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            return copy;
        }

        /// <summary>Takes the object and its children out of the scene.</summary>
        public static void Destroy(GameObject gameObject)
        {
            gameObject.transform.parent?.children.Remove(gameObject.transform);
            Engine.Leave(gameObject);
        }

        /// <summary>Every component of type T on the scene's objects, in the order they were added.</summary>
        public static T[] FindObjectsOfType<T>() where T : Component
        {
            var found = new List<T>();
            foreach (var gameObject in Engine.scene.ToArray())
                foreach (var component in gameObject.components)
                    if (component is T match)
                        found.Add(match);
            return found.ToArray();
        }
    }

    public class GameObject : Object
    {
        public string name;
        public string tag = "Untagged";
        public readonly Transform transform = new Transform();
        internal readonly List<Component> components = new List<Component>();
        internal bool inScene = true;

        public GameObject(string name)
        {
            this.name = name;
            Attach(transform);
            Engine.scene.Add(this);
        }

        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            Engine.scene.FindAll(gameObject => gameObject.tag == tag).ToArray();

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>
        /// As Unity's serializer, fills serialized List fields left null with empty lists; then Awake
        /// and OnEnable.
        /// </summary>
        public Component AddComponent(System.Type type)
        {
            var component = (Component)System.Activator.CreateInstance(type);
            for (var t = type; t != typeof(Component); t = t.BaseType)
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((field.IsPublic || field.IsDefined(typeof(SerializeField))) && field.FieldType.IsGenericType
                        && field.FieldType.GetGenericTypeDefinition() == typeof(List<>) && field.GetValue(component) == null)
                        field.SetValue(component, System.Activator.CreateInstance(field.FieldType));
            return Attach(component);
        }

        public T GetComponent<T>() where T : class
        {
            foreach (var component in components)
                if (component is T match)
                    return match;
            return null;
        }

        Component Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                behaviour.Send("Awake");
                behaviour.Send("OnEnable");
            }
            return component;
        }

        internal GameObject Copy(Transform parent)
        {
            var copy = new GameObject(name) { tag = tag };
            copy.transform.parent = parent;
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localRotation = transform.localRotation;
            foreach (var component in components)
                if (component != transform)
                    copy.Attach(component.Clone());
            foreach (var child in transform.children)
                child.gameObject.Copy(copy.transform);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();

        /// <summary>On this object, else on the nearest parent that has one.</summary>
        public T GetComponentInParent<T>() where T : class
        {
            for (var t = transform; t != null; t = t.parent)
                if (t.gameObject.GetComponent<T>() is T found)
                    return found;
            return null;
        }

        internal Component Clone()
        {
            var clone = (Component)MemberwiseClone();
            if (clone is MonoBehaviour behaviour)
                behaviour.started = false;
            return clone;
        }
    }

    public class Transform : Component
    {
        internal Vector3 localPosition;
        internal Quaternion localRotation = Quaternion.identity;
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;

        /// <summary>Setting it keeps the world position and rotation, as in Unity.</summary>
        public Transform parent
        {
            get => parentTransform;
            set
            {
                Vector3 worldPosition = position;
                Quaternion worldRotation = rotation;
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
                position = worldPosition;
                rotation = worldRotation;
            }
        }

        public Vector3 position
        {
            get => parentTransform == null ? localPosition : parentTransform.position + parentTransform.rotation * localPosition;
            set => localPosition = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * (value - parentTransform.position);
        }

        public Quaternion rotation
        {
            get => parentTransform == null ? localRotation : parentTransform.rotation * localRotation;
            set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        public Vector3 eulerAngles => rotation.eulerAngles;

        /// <summary>Turns angle degrees about axis, in local space.</summary>
        public void Rotate(Vector3 axis, float angle) => localRotation = localRotation * Quaternion.AngleAxis(angle, axis);

        public void LookAt(Transform target) => rotation = Quaternion.LookRotation(target.position - position);
    }

    public class MonoBehaviour : Component
    {
        static readonly Dictionary<(System.Type, string), MethodInfo> messages = new Dictionary<(System.Type, string), MethodInfo>();
        internal bool started;

        /// <summary>Calls the message method of that name, public or not, if the script has one.</summary>
        internal void Send(string message)
        {
            if (!messages.TryGetValue((GetType(), message), out var method))
            {
                for (var t = GetType(); method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, System.Type.EmptyTypes, null);
                messages[(GetType(), message)] = method;
            }
            method?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
        }

        /// <summary>Runs the coroutine at once to its first yield.</summary>
        public void StartCoroutine(IEnumerator routine) => Engine.Run(routine);

        public static void print(object message) => System.Console.WriteLine(message);
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
    }

    /// <summary>A box collider: an axis-aligned box of size around its transform's position.</summary>
    public class Collider : Component
    {
        public Vector3 size;

        public Bounds bounds => new Bounds(transform.position, size);
    }

    public static class Physics
    {
        /// <summary>Every scene collider whose box meets the box of these half extents.</summary>
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents)
        {
            var box = new Bounds(center, halfExtents * 2f);
            return System.Array.FindAll(Object.FindObjectsOfType<Collider>(), collider => collider.bounds.Intersects(box));
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class WaitForFixedUpdate { }

    public static class Time
    {
        internal static float time;
        public static float timeScale = 1f;
        public static float fixedDeltaTime => 0.02f;
        public static float deltaTime => fixedDeltaTime * timeScale;
    }

    public enum KeyCode { A, D, G, H, J, K, M, N, O, P, S, W, Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9 }

    /// <summary>A keyboard whose held keys the host sets before each frame.</summary>
    public static class Input
    {
        static HashSet<KeyCode> held = new HashSet<KeyCode>(), before = new HashSet<KeyCode>();

        public static void SetHeldKeys(params KeyCode[] keys) => held = new HashSet<KeyCode>(keys);

        public static bool GetKey(KeyCode key) => held.Contains(key);

        /// <summary>Held in this frame and not in the frame before.</summary>
        public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !before.Contains(key);

        internal static void EndFrame() => before = held;
    }

    public enum TextureFormat { RGBA32, RGBAHalf }

    /// <summary>Pixels kept as floats, row by row; Apply hands them on to what Blit copies.</summary>
    public class Texture2D
    {
        readonly Color[] pixels;
        internal readonly Color[] applied;

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            pixels = new Color[width * height];
            applied = new Color[width * height];
        }

        public void SetPixels(Color[] colors) => colors.CopyTo(pixels, 0);

        public void Apply() => pixels.CopyTo(applied, 0);
    }

    public class RenderTexture
    {
        internal readonly Color[] pixels;

        public RenderTexture(int width, int height, int depth) { pixels = new Color[width * height]; }

        /// <summary>The host's read-back of the pixels, row by row.</summary>
        public Color[] GetPixels() => (Color[])pixels.Clone();
    }

    public static class Graphics
    {
        public static void Blit(Texture2D source, RenderTexture dest) => source.applied.CopyTo(dest.pixels, 0);
    }

    [System.AttributeUsage(System.AttributeTargets.Field)]
    public class HideInInspector : System.Attribute { }

    [System.AttributeUsage(System.AttributeTargets.Field)]
    public class SerializeField : System.Attribute { }
}
