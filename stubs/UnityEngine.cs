// Stand-in for Unity's UnityEngine: a whole engine, not rebuilt here. It holds only the types and
// members that src/ calls, with plain behaviour (Y up, Z forward, Euler angles in degrees applied
// Z then X then Y), and Engine, the host's small runner that the editor and player loop would be.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class SerializeField : Attribute { }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }

    public class CreateAssetMenuAttribute : Attribute
    {
        public string fileName;
        public string menuName;
    }

    public enum KeyCode { None, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Alpha1, Alpha2, Alpha3, Space, LeftShift, LeftControl, Mouse0, Mouse1 }
    public enum ForceMode { Force, Impulse }
    public enum RigidbodyConstraints { None }
    public enum CursorLockMode { None, Locked }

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
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 down => new Vector3(0, -1, 0);
        public static Vector3 right => new Vector3(1, 0, 0);
        public static Vector3 forward => new Vector3(0, 0, 1);

        public float this[int i] => i == 0 ? x : i == 1 ? y : z;
        public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
        public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : new Vector3();

        public void Normalize() => this = normalized;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);

        public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp01(t);
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;

        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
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

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            float half = angle * MathF.PI / 360;
            Vector3 v = axis.normalized * MathF.Sin(half);
            return new Quaternion(v.x, v.y, v.z, MathF.Cos(half));
        }

        public static Quaternion Euler(float x, float y, float z) => AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);

        /// <summary>
        /// Read back from the rotation matrix of Y * X * Z, each angle in [0, 360).
        /// </summary>
        public Vector3 eulerAngles
        {
            get
            {
                float pitch = MathF.Asin(Math.Clamp(2 * (w * x - y * z), -1, 1));
                float yaw = MathF.Atan2(2 * (x * z + w * y), 1 - 2 * (x * x + y * y));
                float roll = MathF.Atan2(2 * (x * y + w * z), 1 - 2 * (x * x + z * z));
                Vector3 degrees = new Vector3(pitch, yaw, roll) * (180 / MathF.PI);
                return new Vector3((degrees.x + 360) % 360, (degrees.y + 360) % 360, (degrees.z + 360) % 360);
            }
        }

        public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

        public static float Angle(Quaternion a, Quaternion b)
        {
            float dot = MathF.Abs(a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w);
            return 2 * MathF.Acos(MathF.Min(dot, 1)) * 180 / MathF.PI;
        }

        public static Quaternion Lerp(Quaternion a, Quaternion b, float t)
        {
            t = Mathf.Clamp01(t);
            float sign = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w < 0 ? -1 : 1;
            Quaternion q = new Quaternion(a.x + (sign * b.x - a.x) * t, a.y + (sign * b.y - a.y) * t, a.z + (sign * b.z - a.z) * t, a.w + (sign * b.w - a.w) * t);
            float length = MathF.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return new Quaternion(q.x / length, q.y / length, q.z / length, q.w / length);
        }

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
            a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Vector3 u = new Vector3(q.x, q.y, q.z);
            Vector3 t = Vector3.Cross(u, v) * 2;
            return v + t * q.w + Vector3.Cross(u, t);
        }
    }

    public static class Mathf
    {
        public static float Clamp01(float t) => Math.Clamp(t, 0, 1);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static float Sin(float f) => MathF.Sin(f);
        public static float Cos(float f) => MathF.Cos(f);
    }

    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public class Object
    {
        public string name { get; set; }
        internal bool destroyed;

        /// <summary>
        /// Scripts test a reference for life, so a destroyed object reads as false.
        /// </summary>
        public static implicit operator bool(Object o) => o != null && !o.destroyed;

        /// <summary>
        /// Destruction happens at once, children and components included, whereas Unity defers it
        /// to the end of the current frame. Later code in the same frame already reads the object
        /// as false here.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject g)
            {
                foreach (Transform child in g.transform.children.ToArray())
                    Destroy(child.gameObject);
                g.transform.parent = null;
                g.components.ForEach(c => c.destroyed = true);
                Engine.objects.Remove(g);
            }
            else if (obj is Component c)
            {
                c.gameObject.components.Remove(c);
            }
            obj.destroyed = true;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public class AudioClip : Object { }

    public class GameObject : Object
    {
        public readonly Transform transform;
        internal readonly List<Component> components = new List<Component>();
        public int layer;
        public string tag = "Untagged";
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            Engine.objects.Add(this);
        }

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) => activeSelf = value;

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>(bool includeInactive = false) where T : Component
        {
            if (!includeInactive && !activeInHierarchy)
                return null;
            return GetComponent<T>() ?? transform.children.Select(c => c.gameObject.GetComponentInChildren<T>(includeInactive)).FirstOrDefault(c => c != null);
        }

        /// <summary>
        /// Awake runs at once on an active object, as it does when a scene or prefab loads.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            // A component added to an inactive object never gets Awake in this stub. Unity would
            // run Awake, then OnEnable, when the object is first activated, and it also calls
            // OnEnable here where this stub does not.
            if (component is MonoBehaviour behaviour && activeInHierarchy)
                Engine.call(behaviour, "Awake");
            return component;
        }

        /// <summary>
        /// A name, or a path of names; a path with a leading / starts at a root object.
        /// </summary>
        public static GameObject Find(string name)
        {
            string[] path = name.TrimStart('/').Split('/');
            return Engine.objects.FirstOrDefault(g => g.activeInHierarchy && g.matches(path, path.Length - 1, name.StartsWith("/")));
        }

        bool matches(string[] path, int index, bool rooted)
        {
            Transform parent = transform.parent;
            if (name != path[index])
                return false;
            if (index == 0)
                return !rooted || parent == null;
            return parent != null && parent.gameObject.matches(path, index - 1, rooted);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) where T : Component => gameObject.GetComponentInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public void Invoke(string methodName, float time) => Engine.invokes.Add((this, methodName, Engine.time + time));
    }

    /// <summary>
    /// Positions and rotations compose through the parents; scale stays local.
    /// </summary>
    public class Transform : Component
    {
        Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        /// <summary>
        /// Keeps the local values, as SetParent(parent, false) does.
        /// </summary>
        public Transform parent
        {
            get => _parent;
            // Assigning Unity's own Transform.parent keeps the world position instead, so the same
            // code places children differently there.
            set
            {
                _parent?.children.Remove(this);
                _parent = value;
                value?.children.Add(this);
            }
        }

        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.position + _parent.rotation * localPosition;
            set => localPosition = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * (value - _parent.position);
        }

        public Quaternion rotation
        {
            get => _parent == null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60;

        public static Camera main => Engine.all<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.tag == "MainCamera");
    }

    /// <summary>
    /// Each fixed step adds gravity and moves the body; a body that falls into the top of a static
    /// box rests on it.
    /// </summary>
    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public float mass = 1;
        public RigidbodyConstraints constraints;

        /// <summary>
        /// The velocity changes at once, whereas Unity stores the force and applies it in the next
        /// physics step. With ForceMode.Force one call equals one fixed step: for example, force
        /// (0, 0, 100) on mass 2 adds 100 / 2 * 0.02 = 1 to z.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            velocity += mode == ForceMode.Impulse ? force / mass : force / mass * Time.deltaTime;
        }

        internal void step()
        {
            // Gravity always applies and there is no drag or friction. Only the top face of a box
            // without a Rigidbody stops a body, so sides and undersides let it pass, unlike
            // Unity's collisions.
            velocity.y -= 9.81f * Time.deltaTime;
            Vector3 from = transform.position;
            Vector3 to = from + velocity * Time.deltaTime;
            foreach (BoxCollider box in Engine.all<BoxCollider>().Where(b => !b.GetComponent<Rigidbody>()))
            {
                Vector3 centre = box.transform.position;
                float top = centre.y + box.size.y / 2;
                if (from.y >= top && to.y < top && Math.Abs(to.x - centre.x) <= box.size.x / 2 && Math.Abs(to.z - centre.z) <= box.size.z / 2)
                {
                    to.y = top;
                    velocity.y = 0;
                }
            }
            transform.position = to;
        }
    }

    /// <summary>
    /// An axis-aligned box around its object's position.
    /// </summary>
    public class BoxCollider : Component
    {
        public Vector3 size = Vector3.one;
    }

    /// <summary>
    /// The joint only holds settings and no force acts. In Unity the joint pulls the body back once
    /// its distance leaves the range from minDistance to maxDistance.
    /// </summary>
    public class SpringJoint : Component
    {
        public bool autoConfigureConnectedAnchor = true;
        public Vector3 connectedAnchor;
        public float maxDistance;
        public float minDistance;
        public float spring;
        public float damper;
        public float massScale = 1;
    }

    public class LineRenderer : Component
    {
        Vector3[] _positions = new Vector3[0];

        public int positionCount
        {
            get => _positions.Length;
            set => Array.Resize(ref _positions, value);
        }

        public void SetPosition(int index, Vector3 position) => _positions[index] = position;
        public Vector3 GetPosition(int index) => _positions[index];
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
    }

    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) => Raycast(origin, direction, out _, maxDistance, layerMask);

        /// <summary>
        /// The nearest box on a layer in the mask; a ray that starts inside a box does not hit it.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit { distance = float.PositiveInfinity };
            Vector3 d = direction.normalized;
            foreach (BoxCollider box in Engine.all<BoxCollider>().Where(b => (layerMask & 1 << b.gameObject.layer) != 0))
            {
                // Boxes are centred on the position and ignore rotation and scale, whereas Unity's
                // BoxCollider turns and scales with its transform. Other collider types are never
                // hit here.
                Vector3 low = box.transform.position - box.size / 2;
                Vector3 high = box.transform.position + box.size / 2;
                float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
                for (int i = 0; i < 3; i++)
                {
                    float a = (low[i] - origin[i]) / d[i], b = (high[i] - origin[i]) / d[i];
                    enter = Math.Max(enter, Math.Min(a, b));
                    exit = Math.Min(exit, Math.Max(a, b));
                }
                if (enter >= 0 && enter <= exit && enter <= maxDistance && enter < hitInfo.distance)
                    hitInfo = new RaycastHit { point = origin + d * enter, distance = enter };
            }
            return hitInfo.distance <= maxDistance;
        }
    }

    /// <summary>
    /// Keys and mouse deltas that the host sets for a frame; "pressed" keys last one frame.
    /// </summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> _held = new HashSet<KeyCode>(), _pressed = new HashSet<KeyCode>();
        static float _mouseX, _mouseY;

        public static bool GetKey(KeyCode key) => _held.Contains(key) || _pressed.Contains(key);
        public static bool GetKeyDown(KeyCode key) => _pressed.Contains(key);
        public static float GetAxisRaw(string axisName) => GetAxis(axisName);

        /// <summary>
        /// Keyboard axes jump straight to -1, 0 or 1 from fixed WASD keys, as GetAxisRaw does.
        /// Unity's GetAxis smooths them over several frames and reads its keys from the input
        /// settings.
        /// </summary>
        public static float GetAxis(string axisName) => axisName switch
        {
            "Horizontal" => (GetKey(KeyCode.D) ? 1 : 0) - (GetKey(KeyCode.A) ? 1 : 0),
            "Vertical" => (GetKey(KeyCode.W) ? 1 : 0) - (GetKey(KeyCode.S) ? 1 : 0),
            "Mouse X" => _mouseX,
            "Mouse Y" => _mouseY,
            _ => 0
        };

        public static void press(KeyCode key) => _pressed.Add(key);

        public static void hold(KeyCode key)
        {
            _held.Add(key);
            _pressed.Add(key);
        }

        public static void release(KeyCode key) => _held.Remove(key);

        public static void moveMouse(float x, float y)
        {
            _mouseX = x;
            _mouseY = y;
        }

        internal static void endFrame()
        {
            _pressed.Clear();
            moveMouse(0, 0);
        }

        internal static void reset()
        {
            _held.Clear();
            endFrame();
        }
    }

    public static class Time
    {
        /// <summary>
        /// Fixed at 0.02, whereas in Unity the value follows each frame's real length and gives the
        /// fixed timestep only inside FixedUpdate.
        /// </summary>
        public static float deltaTime => 0.02f;
    }

    public static class Random
    {
        /// <summary>
        /// Seeded with 0 here, and reset by Engine.reset, so every run draws the same numbers;
        /// Unity seeds its generator randomly at startup.
        /// </summary>
        internal static System.Random generator = new System.Random(0);

        public static int Range(int minInclusive, int maxExclusive) => generator.Next(minInclusive, maxExclusive);
    }

    public static class Cursor
    {
        public static CursorLockMode lockState;
    }

    public static class Application
    {
        /// <summary>
        /// Only sets Engine.quit, which ends step's loop and the host's input loop, whereas Unity's
        /// call closes the player and is ignored in the editor.
        /// </summary>
        public static void Quit() => Engine.quit = true;
    }

    /// <summary>
    /// The host's runner, not Unity API: the scenes and prefabs that the editor's files would
    /// hold, and a frame loop of one fixed step each.
    /// </summary>
    public static class Engine
    {
        public static readonly Dictionary<int, Action> scenes = new Dictionary<int, Action>();
        public static readonly Dictionary<string, Func<GameObject>> prefabs = new Dictionary<string, Func<GameObject>>();
        public static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<(MonoBehaviour behaviour, string method, float time)> invokes = new List<(MonoBehaviour, string, float)>();
        static readonly Queue<Action> _nextFrame = new Queue<Action>();
        public static int buildIndex;
        public static float time;
        public static bool quit;

        public static void loadScene(int index)
        {
            foreach (GameObject g in objects.ToArray())
                Object.Destroy(g);
            buildIndex = index;
            scenes[index]();
        }

        /// <summary>
        /// Components on active objects, taken before any of them runs.
        /// </summary>
        public static T[] all<T>() where T : Component => objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();

        public static void later(Action action) => _nextFrame.Enqueue(action);

        public static void step(int frames)
        {
            for (int i = 0; i < frames && !quit; i++)
            {
                for (int n = _nextFrame.Count; n > 0; n--)
                    _nextFrame.Dequeue()();
                foreach (MonoBehaviour b in all<MonoBehaviour>().Where(b => b.enabled && !b.started))
                {
                    b.started = true;
                    call(b, "Start");
                }
                send("FixedUpdate");
                foreach (Rigidbody body in all<Rigidbody>())
                    body.step();
                send("Update");
                send("LateUpdate");
                time += Time.deltaTime;
                foreach (var due in invokes.Where(v => v.time <= time + 1e-4f).ToArray())
                {
                    invokes.Remove(due);
                    if (due.behaviour)
                        call(due.behaviour, due.method);
                }
                Input.endFrame();
            }
        }

        static void send(string message)
        {
            foreach (MonoBehaviour b in all<MonoBehaviour>())
                if (b && b.enabled && b.started && b.gameObject.activeInHierarchy)
                    call(b, message);
        }

        internal static void call(MonoBehaviour behaviour, string method)
        {
            MethodInfo m = behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            m?.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, null, null);
        }

        public static void reset()
        {
            objects.Clear();
            invokes.Clear();
            _nextFrame.Clear();
            time = 0;
            quit = false;
            Input.reset();
            Random.generator = new System.Random(0);
            Photon.Pun.PhotonNetwork.reset();
        }
    }
}
