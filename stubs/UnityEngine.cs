// Stand-in for Unity's engine, which can't be had here: only the members that the game's scripts
// and the host (example/) call. Engine.Run plays the frames as Unity would.
using System.Collections.Generic;
using System.Reflection;

#pragma warning disable 660, 661

namespace UnityEngine.UI
{
}

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        internal virtual bool Gone()
        {
            return destroyed;
        }

        public static void Destroy(Object obj)
        {
            Engine.toDestroy.Add(obj);
        }

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool aGone = (object)a == null || a.Gone();
            bool bGone = (object)b == null || b.Gone();
            if (aGone || bGone)
                return aGone && bGone;
            return (object)a == (object)b;
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }
    }

    public class GameObject : Object
    {
        public Transform transform;
        public bool activeSelf = true;
        private List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.objects.Add(this);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.name = name;
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                Engine.behaviours.Add(behaviour);
                behaviour.Call("Awake");
            }
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            foreach (Component component in components)
            {
                if (component is T found)
                    return found;
            }
            return null;
        }

        public void SetActive(bool value)
        {
            // Only sets the flag, with none of the OnEnable or OnDisable calls that Unity makes.
            activeSelf = value;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;

        public Transform transform { get { return gameObject.transform; } }

        internal override bool Gone()
        {
            return destroyed || gameObject.destroyed;
        }

        public T GetComponent<T>() where T : Component
        {
            return gameObject.GetComponent<T>();
        }

        /// <summary>
        /// Returns a match whether or not the object is active, unlike Unity, whose default search
        /// skips inactive GameObjects.
        /// </summary>
        public T GetComponentInChildren<T>() where T : Component
        {
            T found = GetComponent<T>();
            foreach (GameObject child in Engine.objects)
            {
                if ((object)found == null && (object)child.transform.parent == transform)
                    found = child.transform.GetComponentInChildren<T>();
            }
            return found;
        }
    }

    public class Transform : Component
    {
        /// <summary>
        /// Positions don't follow the parent, unlike Unity, where moving a Transform moves its
        /// children.
        /// </summary>
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public Transform parent;

        public Vector3 forward { get { return rotation * Vector3.forward; } }
        public Vector3 right { get { return rotation * Vector3.right; } }
    }

    public class MonoBehaviour : Component
    {
        internal bool started;

        public void Invoke(string methodName, float time)
        {
            Engine.invokes.Add((this, methodName, Time.time + time));
        }

        public void CancelInvoke(string methodName)
        {
            Engine.invokes.RemoveAll(call => call.behaviour == this && call.method == methodName);
        }

        internal void Call(string method)
        {
            MethodInfo info = GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (info != null)
                info.Invoke(this, null);
        }
    }

    public class Animator : Component
    {
        /// <summary>
        /// Settable here; in Unity layerCount is read-only and comes from the controller.
        /// </summary>
        public int layerCount = 1;
        public List<string> triggers = new List<string>();
        private Dictionary<int, float> layerWeights = new Dictionary<int, float>();
        private Dictionary<string, float> floats = new Dictionary<string, float>();

        public void SetLayerWeight(int layer, float weight)
        {
            layerWeights[layer] = weight;
        }

        public float GetLayerWeight(int layer)
        {
            return layerWeights.GetValueOrDefault(layer);
        }

        public void SetFloat(string name, float value)
        {
            floats[name] = value;
        }

        public float GetFloat(string name)
        {
            return floats.GetValueOrDefault(name);
        }

        /// <summary>
        /// Records each trigger name in order for the host and tests to read, where Unity sets a
        /// parameter that transitions consume.
        /// </summary>
        public void SetTrigger(string name)
        {
            triggers.Add(name);
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool isKinematic;

        public void AddForce(float x, float y, float z, ForceMode mode)
        {
            velocity += new Vector3(x, y, z);
        }
    }

    public class Camera : Component
    {
    }

    public enum ForceMode
    {
        VelocityChange
    }

    public enum KeyCode
    {
        A,
        D,
        LeftShift,
        LeftArrow,
        RightArrow
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 forward { get { return new Vector3(0, 0, 1); } }
        public static Vector3 right { get { return new Vector3(1, 0, 0); } }
        public float magnitude { get { return (float)System.Math.Sqrt(Dot(this, this)); } }

        public static float Dot(Vector3 a, Vector3 b)
        {
            return a.x * b.x + a.y * b.y + a.z * b.z;
        }

        public static Vector3 Cross(Vector3 a, Vector3 b)
        {
            return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static Vector3 operator -(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        }

        public static Vector3 operator *(Vector3 a, float f)
        {
            return new Vector3(a.x * f, a.y * f, a.z * f);
        }

        public static Vector3 operator *(float f, Vector3 a)
        {
            return a * f;
        }

        public static Vector3 operator /(Vector3 a, float f)
        {
            return new Vector3(a.x / f, a.y / f, a.z / f);
        }
    }

    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity { get { return new Quaternion(0, 0, 0, 1); } }

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Vector3 u = new Vector3(q.x, q.y, q.z);
            Vector3 t = 2 * Vector3.Cross(u, v);
            return v + q.w * t + Vector3.Cross(u, t);
        }
    }

    public static class Mathf
    {
        public static float Abs(float f)
        {
            return System.Math.Abs(f);
        }

        public static float Lerp(float a, float b, float t)
        {
            return a + (b - a) * System.Math.Clamp(t, 0f, 1f);
        }
    }

    public static class Random
    {
        private static System.Random random = new System.Random();

        // Both ends can come out, as in Unity.
        public static float Range(float min, float max)
        {
            return min + (max - min) * random.Next((1 << 24) + 1) / (1 << 24);
        }

        public static int Range(int min, int max)
        {
            return random.Next(min, max);
        }
    }

    public static class Time
    {
        /// <summary>
        /// Fixed at 0.02 s per frame here; in Unity deltaTime varies from frame to frame.
        /// </summary>
        public static float deltaTime = 0.02f;
        public static float time;
    }

    public static class Input
    {
        // A phone's tilt, set by the host.
        public static Vector3 acceleration;
        internal static HashSet<KeyCode> down = new HashSet<KeyCode>();
        internal static HashSet<KeyCode> up = new HashSet<KeyCode>();

        public static void Press(KeyCode key)
        {
            down.Add(key);
        }

        public static void Release(KeyCode key)
        {
            up.Add(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return down.Contains(key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return up.Contains(key);
        }
    }

    // The host's side of the engine: the scene's objects and its frame loop.
    public static class Engine
    {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static List<(MonoBehaviour behaviour, string method, float time)> invokes = new List<(MonoBehaviour behaviour, string method, float time)>();
        internal static List<Object> toDestroy = new List<Object>();

        // Drops the scene, as loading a new one does.
        public static void Reset()
        {
            objects.Clear();
            behaviours.Clear();
            invokes.Clear();
            toDestroy.Clear();
            Input.down.Clear();
            Input.up.Clear();
            Input.acceleration = new Vector3();
            Time.time = 0;
        }

        public static void Run(float seconds)
        {
            float end = Time.time + seconds - 0.001f;
            while (Time.time < end)
                Frame();
        }

        static void Frame()
        {
            Time.time += Time.deltaTime;
            foreach (MonoBehaviour behaviour in Live())
            {
                if (!behaviour.started)
                {
                    behaviour.started = true;
                    behaviour.Call("Start");
                }
            }
            foreach (MonoBehaviour behaviour in Live())
                behaviour.Call("FixedUpdate");
            foreach (GameObject obj in objects)
            {
                Rigidbody rb = obj.GetComponent<Rigidbody>();
                // Moves by velocity only, with no gravity or collisions, unlike Unity's physics.
                if (rb != null && !rb.isKinematic && obj.activeSelf)
                    obj.transform.position += rb.velocity * Time.deltaTime;
            }
            foreach (MonoBehaviour behaviour in Live())
                behaviour.Call("Update");
            foreach (var call in invokes.FindAll(call => call.time <= Time.time))
            {
                invokes.Remove(call);
                if (call.behaviour != null)
                    call.behaviour.Call(call.method);
            }
            foreach (Object obj in toDestroy)
                obj.destroyed = true;
            toDestroy.Clear();
            Input.down.Clear();
            Input.up.Clear();
        }

        static List<MonoBehaviour> Live()
        {
            // Only the object's own activeSelf counts, not its parents', unlike Unity, which uses
            // activeInHierarchy and each behaviour's enabled flag.
            return behaviours.FindAll(behaviour => behaviour != null && behaviour.gameObject.activeSelf);
        }
    }
}
