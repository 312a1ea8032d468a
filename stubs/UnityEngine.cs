// Stand-in for the Unity engine: only the members that GhostMod and its host call, each doing the plain work
// its name says. System.Numerics carries the maths; the scene is a list of GameObjects; the renderer prints.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using N = System.Numerics;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => default;
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 up => new Vector3(0, 1, 0);
        public float magnitude => ((N.Vector3)this).Length();
        /// <summary>
        /// System.Numerics gives NaN components for a zero vector here, unlike Unity, which returns
        /// the zero vector.
        /// </summary>
        public Vector3 normalized => N.Vector3.Normalize(this);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static implicit operator N.Vector3(Vector3 v) => new N.Vector3(v.x, v.y, v.z);
        public static implicit operator Vector3(N.Vector3 v) => new Vector3(v.X, v.Y, v.Z);
        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Quaternion
    {
        private N.Quaternion q;
        private Quaternion(N.Quaternion q) { this.q = q; }
        public static Quaternion identity => new Quaternion(N.Quaternion.Identity);

        // Degrees, applied about Z, then X, then Y.
        public static Quaternion Euler(float x, float y, float z) =>
            new Quaternion(N.Quaternion.CreateFromYawPitchRoll(y * Mathf.Deg2Rad, x * Mathf.Deg2Rad, z * Mathf.Deg2Rad));

        public static Quaternion AngleAxis(float angle, Vector3 axis) =>
            new Quaternion(N.Quaternion.CreateFromAxisAngle(axis.normalized, angle * Mathf.Deg2Rad));

        // Turns +Z onto forward, keeping the world's up as near to up as it can.
        public static Quaternion LookRotation(Vector3 forward)
        {
            // A forward parallel to up, or zero, makes the cross product zero and the result NaN
            // here; Unity handles that case and returns a usable rotation.
            N.Vector3 z = forward.normalized, x = N.Vector3.Normalize(N.Vector3.Cross(Vector3.up, z)), y = N.Vector3.Cross(z, x);
            return new Quaternion(N.Quaternion.CreateFromRotationMatrix(
                new N.Matrix4x4(x.X, x.Y, x.Z, 0, y.X, y.Y, y.Z, 0, z.X, z.Y, z.Z, 0, 0, 0, 0, 1)));
        }

        public static Quaternion Inverse(Quaternion rotation) => new Quaternion(N.Quaternion.Inverse(rotation.q));
        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(a.q * b.q);
        public static Vector3 operator *(Quaternion rotation, Vector3 point) => N.Vector3.Transform(point, rotation.q);
    }

    public static class Mathf
    {
        public const float Deg2Rad = (float)(Math.PI / 180);
        public static float Clamp(float value, float min, float max) => Math.Min(Math.Max(value, min), max);
        public static float Abs(float f) => Math.Abs(f);
        public static float Sin(float f) => (float)Math.Sin(f);
        public static float Cos(float f) => (float)Math.Cos(f);
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color operator *(Color c, float f) => new Color(c.r * f, c.g * f, c.b * f, c.a * f);
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public override string ToString() => $"(x:{x:F2}, y:{y:F2}, width:{width:F2}, height:{height:F2})";
    }

    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }
    public enum Space { World, Self }
    public enum TextAnchor { UpperLeft, UpperCenter }
    public enum CursorLockMode { None, Locked }
    public enum AudioReverbPreset { Off, Hallway }

    public class Object
    {
        public string name { get; set; }

        // A destroyed GameObject leaves the scene with its children; a destroyed component leaves its GameObject.
        public static void Destroy(Object obj)
        {
            // Removal is immediate in this stub, so Find stops seeing the object at once; Unity
            // destroys objects at the end of the frame.
            if (obj is GameObject go) GameObject.scene.RemoveAll(o => o.transform.IsChildOf(go.transform));
            else if (obj is Component c) c.gameObject.components.Remove(c);
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        public int layer;

        public GameObject(string name)
        {
            this.name = name;
            AddComponent<Transform>();
            scene.Add(this);
        }

        public Transform transform => (Transform)components[0];

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            Send(component, "Awake");
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        // Runs the named method, public or not, on each MonoBehaviour of the object.
        public void SendMessage(string methodName)
        {
            // A missing method is silently skipped in this stub, unlike Unity, whose default
            // SendMessage logs an error when no component receives it.
            foreach (var component in components.ToArray()) Send(component, methodName);
        }

        private static void Send(Component component, string methodName)
        {
            if (component is MonoBehaviour)
                component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    ?.Invoke(component, null);
        }

        public static GameObject Find(string name) => scene.FirstOrDefault(o => o.name == name);

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            // This stub gives every primitive the same plain Renderer and Collider, with no mesh;
            // Unity adds a mesh filter, a mesh renderer and a collider shaped like the primitive.
            var primitive = new GameObject(type.ToString());
            primitive.AddComponent<Renderer>();
            primitive.AddComponent<Collider>();
            return primitive;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T[] GetComponentsInChildren<T>() =>
            GameObject.scene.Where(o => o.transform.IsChildOf(transform)).SelectMany(o => o.components.OfType<T>()).ToArray();
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour { }
    public class Camera : Behaviour { }
    public class Collider : Component { }

    public class Renderer : Component
    {
        public Material material;
    }

    public class Transform : Component
    {
        public Transform parent { get; private set; }
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Vector3 lossyScale => parent == null ? localScale : (Vector3)N.Vector3.Multiply(parent.lossyScale, localScale);

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + parent.rotation * N.Vector3.Multiply(parent.lossyScale, localPosition);
            set => localPosition = parent == null ? value
                : (Vector3)N.Vector3.Divide(Quaternion.Inverse(parent.rotation) * (value - parent.position), parent.lossyScale);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 forward => rotation * new Vector3(0, 0, 1);
        /// <summary>
        /// Only the parent changes here, so the local values stay and the world pose moves with the
        /// new parent; Unity's SetParent keeps the world position by default.
        /// </summary>
        public void SetParent(Transform parent) => this.parent = parent;
        public bool IsChildOf(Transform ancestor) => this == ancestor || parent != null && parent.IsChildOf(ancestor);
        public Transform Find(string name) => GameObject.scene.FirstOrDefault(o => o.transform.parent == this && o.name == name)?.transform;
        public void LookAt(Vector3 worldPosition) => rotation = Quaternion.LookRotation(worldPosition - position);

        public void Rotate(Vector3 axis, float angle, Space relativeTo) =>
            rotation = relativeTo == Space.World ? Quaternion.AngleAxis(angle, axis) * rotation : rotation * Quaternion.AngleAxis(angle, axis);
    }

    public struct RaycastHit
    {
        public float distance;
    }

    public static class Physics
    {
        // The nearest hit within maxDistance on the colliders in the scene whose object's layer is in the mask,
        // each collider an axis-aligned box of its object's world scale around its world position.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit { distance = float.PositiveInfinity };
            N.Vector3 from = origin, step = direction.normalized;
            foreach (var go in GameObject.scene)
            {
                if (go.GetComponent<Collider>() == null || (layerMask & 1 << go.layer) == 0) continue;
                N.Vector3 center = go.transform.position, half = (N.Vector3)go.transform.lossyScale / 2;
                N.Vector3 t1 = (center - half - from) / step, t2 = (center + half - from) / step;
                N.Vector3 low = N.Vector3.Min(t1, t2), high = N.Vector3.Max(t1, t2);
                float enter = Math.Max(Math.Max(low.X, low.Y), low.Z), exit = Math.Min(Math.Min(high.X, high.Y), high.Z);
                if (enter >= 0 && enter <= exit && enter < hitInfo.distance) hitInfo.distance = enter;
            }
            return hitInfo.distance <= maxDistance;
        }
    }

    public class Shader
    {
        internal string[] properties;

        // Only the built-in Standard shader is known here.
        public static Shader Find(string name) => name != "Standard" ? null
            : new Shader { properties = new[] { "_Color", "_Mode", "_SrcBlend", "_DstBlend", "_ZWrite", "_EmissionColor" } };
    }

    // The stand-in renderer draws nothing, so a material keeps its shader, colour and queue and drops the rest.
    public class Material : Object
    {
        private readonly Shader shader;
        public Color color;
        public int renderQueue;
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; color = source.color; renderQueue = source.renderQueue; }
        public bool HasProperty(string name) => shader.properties.Contains(name);
        public void SetFloat(string name, float value) { }
        public void SetInt(string name, int value) { }
        public void SetColor(string name, Color value) { }
        public void EnableKeyword(string keyword) { }
        public void DisableKeyword(string keyword) { }
    }

    // Devices: each reads what the host set for this frame.
    public static class Input
    {
        public static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out var value) ? value : 0f;
    }

    public static class Cursor { public static CursorLockMode lockState; }
    /// <summary>
    /// A plain settable field in this stub; in Unity it is read-only and set by the engine each
    /// frame.
    /// </summary>
    public static class Time { public static float deltaTime; }
    /// <summary>
    /// Fixed at 1280 in this stub; Unity reports the real screen width.
    /// </summary>
    public static class Screen { public static int width = 1280; }

    public struct GUIStyleState
    {
        public Color textColor;
    }

    public class GUIStyle
    {
        public int fontSize;
        public TextAnchor alignment;
        public GUIStyleState normal;
        public GUIStyle() { }
        public GUIStyle(GUIStyle other) { fontSize = other.fontSize; alignment = other.alignment; normal = other.normal; }
    }

    public class GUISkin
    {
        public GUIStyle label = new GUIStyle();
    }

    public static class GUI
    {
        public static GUISkin skin = new GUISkin();

        // The stand-in renderer prints each label.
        public static void Label(Rect position, string text, GUIStyle style) => Console.WriteLine($"label {position} {text}");
    }

    public class AudioSource : Behaviour
    {
        public float volume = 1f, spatialBlend;
        public bool mute;
    }

    public class AudioReverbFilter : Behaviour
    {
        public AudioReverbPreset reverbPreset;
        public float dryLevel;
    }

    public class AudioHighPassFilter : Behaviour
    {
        public float cutoffFrequency = 5000f;
    }
}

namespace UnityEngine.Rendering
{
    public enum BlendMode { SrcAlpha = 5, OneMinusSrcAlpha = 10 }
}
