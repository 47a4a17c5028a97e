// Stand-in for the Unity engine (UnityEngine, .UI, .Events, .Rendering, .InputSystem, TMPro): only the
// members the plug-in, the Expanded stand-in and the start call. Nothing is drawn or heard; objects,
// hierarchy, maths, materials and UI state are kept for real, and PlayerLoop.Frame runs one frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        public virtual string name { get; set; } = "";
        // Unity's null rules: a destroyed object equals null and is false.
        public static bool operator ==(Object a, Object b) { bool x = a is null || a.destroyed, y = b is null || b.destroyed; return x || y ? x && y : ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
        public override bool Equals(object o) => o is Object u ? this == u : o is null && !this;
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        public override string ToString() => name;
        // Destruction waits for the end of the frame, as in Unity.
        public static void Destroy(Object o) { if (o) PlayerLoop.doomed.Add(o); }
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
        public static Object[] FindObjectsOfType(Type type) => GameObject.all.ToArray().Where(g => g.activeInHierarchy).SelectMany(g => g.components.ToArray()).Where(c => type.IsInstanceOfType(c) && c).ToArray();
    }

    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        bool active = true;
        public Transform transform { get; }
        public GameObject(string name = "New Game Object", params Type[] types)
        {
            this.name = name; all.Add(this);
            transform = (Transform)AddComponent(types.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform));
            foreach (var t in types) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (!transform.parent || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Only the flag changes: no OnEnable or OnDisable is called, which Unity does when a
        /// GameObject's active state changes.
        /// </summary>
        public void SetActive(bool value) => active = value;
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true); c.gameObject = this; components.Add(c);
            // Awake runs at once even when the GameObject is inactive, and OnEnable is never
            // called; Unity holds Awake back until the object is first active.
            PlayerLoop.Call(c, "Awake"); return c;
        }
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { var list = new List<T>(); Collect(list, includeInactive); return list.ToArray(); }
        void Collect<T>(List<T> list, bool inactive)
        {
            if (!inactive && !activeInHierarchy) return;
            list.AddRange(components.OfType<T>());
            foreach (var child in transform.children.ToArray()) child.gameObject.Collect(list, inactive);
        }
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            bool tall = type == PrimitiveType.Cylinder || type == PrimitiveType.Capsule;
            var mesh = new Mesh { name = type.ToString() }; var e = tall ? new Vector3(.5f, 1, .5f) : Vector3.one * .5f;
            // Only two opposite corners are stored, enough for the bounds; Unity's primitives
            // carry full meshes with triangles.
            mesh.vertices = new[] { -e, e };
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { name = "Default-Material" };
            // Shapes other than a cube get a plain Collider; Unity gives them a SphereCollider,
            // CapsuleCollider or MeshCollider.
            if (type == PrimitiveType.Cube) go.AddComponent<BoxCollider>(); else go.AddComponent<Collider>();
            return go;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    /// <summary>
    /// enabled is a plain field, so changing it calls no OnEnable or OnDisable, as Unity's property
    /// does.
    /// </summary>
    public class Behaviour : Component { public bool enabled = true; }
    public class MonoBehaviour : Behaviour { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DefaultExecutionOrder : Attribute { public readonly int order; public DefaultExecutionOrder(int order) { this.order = order; } }

    public class Transform : Component, IEnumerable
    {
        Transform up_;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition, localScale = Vector3.one;
        public Quaternion localRotation = Quaternion.identity;
        public Transform parent { get => up_; set => SetParent(value); }
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            Vector3 pos = worldPositionStays ? position : default, scale = worldPositionStays ? lossyScale : default; Quaternion rot = worldPositionStays ? rotation : default;
            up_?.children.Remove(this); up_ = p; p?.children.Add(this);
            if (worldPositionStays) { position = pos; rotation = rot; localScale = Divide(scale, p ? p.lossyScale : Vector3.one); }
        }
        public Vector3 position { get => up_ ? up_.TransformPoint(localPosition) : localPosition; set => localPosition = up_ ? up_.InverseTransformPoint(value) : value; }
        public Quaternion rotation { get => up_ ? up_.rotation * localRotation : localRotation; set => localRotation = up_ ? Quaternion.Inverse(up_.rotation) * value : value; }
        public Vector3 lossyScale => up_ ? Vector3.Scale(up_.lossyScale, localScale) : localScale;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 TransformPoint(Vector3 p) { var q = localPosition + localRotation * Vector3.Scale(localScale, p); return up_ ? up_.TransformPoint(q) : q; }
        public Vector3 InverseTransformPoint(Vector3 p) => Divide(Quaternion.Inverse(localRotation) * ((up_ ? up_.InverseTransformPoint(p) : p) - localPosition), localScale);
        public Vector3 InverseTransformVector(Vector3 v) => Divide(Quaternion.Inverse(localRotation) * (up_ ? up_.InverseTransformVector(v) : v), localScale);
        public bool IsChildOf(Transform p) { for (var t = this; t; t = t.up_) if (t == p) return true; return false; }
        static Vector3 Divide(Vector3 a, Vector3 b) => new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(.5f, .5f), anchorMax = new Vector2(.5f, .5f), pivot = new Vector2(.5f, .5f), anchoredPosition, sizeDelta;
    }

    /// <summary>Stand-in only: the engine's frame, and a reset so the tests start from an empty scene.</summary>
    public static class PlayerLoop
    {
        internal static readonly List<Object> doomed = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        internal static void Call(object target, string name)
        {
            var type = target.GetType();
            if (!methods.TryGetValue((type, name), out var method))
                for (var t = type; t != null && method == null; t = t.BaseType) methods[(type, name)] = method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            // Unity logs a script's exception and goes on with the next one.
            try { method?.Invoke(target, null); } catch (TargetInvocationException e) { Debug.LogError(name + " of " + type.Name + ": " + e.InnerException); }
        }

        static int Order(Type t) => t.GetCustomAttribute<DefaultExecutionOrder>()?.order ?? 0;

        public static void Frame(float deltaTime)
        {
            Time.deltaTime = Time.unscaledDeltaTime = deltaTime; Time.timeAsDouble += deltaTime;
            Time.time = Time.unscaledTime = (float)Time.timeAsDouble;
            if (Unity.Netcode.NetworkManager.Singleton) Unity.Netcode.NetworkManager.Singleton.Deliver();
            var behaviours = Object.FindObjectsOfType<MonoBehaviour>().OrderBy(b => Order(b.GetType())).ToArray();
            // Start is never called here, and neither is FixedUpdate; Unity calls Start once
            // before a script's first Update.
            foreach (var b in behaviours) if (b && b.enabled && b.gameObject.activeInHierarchy) Call(b, "Update");
            foreach (var b in behaviours) if (b && b.enabled && b.gameObject.activeInHierarchy) Call(b, "LateUpdate");
            // Bodies only move by their velocity, with no gravity or collisions, both of which
            // Unity's physics applies.
            foreach (var body in Object.FindObjectsOfType<Rigidbody>()) body.transform.position += body.velocity * deltaTime;
            DestroyPending();
            if (InputSystem.Keyboard.current != null) InputSystem.Keyboard.current.f8Key.wasPressedThisFrame = false;
        }

        static void DestroyPending() { while (doomed.Count > 0) { var o = doomed[0]; doomed.RemoveAt(0); Kill(o); } }

        /// <summary>
        /// No OnDisable is called before OnDestroy, which Unity does for enabled behaviours on
        /// active objects.
        /// </summary>
        static void Kill(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject g)
            {
                foreach (var c in g.components.ToArray()) if (!(c is Transform)) Kill(c);
                foreach (var child in g.transform.children.ToArray()) Kill(child.gameObject);
                g.transform.SetParent(null, false); g.transform.destroyed = true; GameObject.all.Remove(g);
            }
            else if (o is Component c) { if (c is MonoBehaviour) Call(c, "OnDestroy"); c.gameObject.components.Remove(c); }
            o.destroyed = true;
        }

        public static void Reset()
        {
            foreach (var g in GameObject.all.Where(g => !g.transform.parent).ToArray()) Kill(g);
            DestroyPending();
            Time.timeAsDouble = Time.time = Time.unscaledTime = 0;
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static double timeAsDouble { get; internal set; }
    }

    public static class Screen
    {
        // Stand-in: the start sets the size.
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();
        public static int Range(int min, int max) => random.Next(min, max);
    }

    public static class JsonUtility
    {
        static readonly System.Text.Json.JsonSerializerOptions options = new System.Text.Json.JsonSerializerOptions { IncludeFields = true };
        /// <summary>
        /// Public properties are serialized as well, where Unity's JsonUtility writes only
        /// serializable fields; top-level arrays, which Unity's JsonUtility does not handle, also
        /// work here.
        /// </summary>
        public static string ToJson(object o) => System.Text.Json.JsonSerializer.Serialize(o, o.GetType(), options);
        public static T FromJson<T>(string json) => System.Text.Json.JsonSerializer.Deserialize<T>(json, options);
    }

    public static class Mathf
    {
        public const float PI = MathF.PI, Rad2Deg = 180 / MathF.PI, Deg2Rad = MathF.PI / 180;
        public static float Sin(float f) => MathF.Sin(f);
        public static float Cos(float f) => MathF.Cos(f);
        public static float Abs(float f) => MathF.Abs(f);
        public static float Max(float a, float b) => MathF.Max(a, b);
        public static float Min(float a, float b) => MathF.Min(a, b);
        public static float Pow(float f, float p) => MathF.Pow(f, p);
        public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
        // As in Unity, the sign of 0 is 1.
        public static float Sign(float f) => f >= 0 ? 1 : -1;
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0, 0);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:0.0}, {1:0.0})", x, y);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 right => new Vector3(1, 0, 0);
        public static Vector3 forward => new Vector3(0, 0, 1);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float f) => new Vector3(a.x * f, a.y * f, a.z * f);
        public static Vector3 operator *(float f, Vector3 a) => a * f;
        public static Vector3 operator /(Vector3 a, float f) => new Vector3(a.x / f, a.y / f, a.z / f);
        public float sqrMagnitude => x * x + y * y + z * z;
        public float magnitude => MathF.Sqrt(sqrMagnitude);
        public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;
        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static Vector3 Min(Vector3 a, Vector3 b) => new Vector3(MathF.Min(a.x, b.x), MathF.Min(a.y, b.y), MathF.Min(a.z, b.z));
        public static Vector3 Max(Vector3 a, Vector3 b) => new Vector3(MathF.Max(a.x, b.x), MathF.Max(a.y, b.y), MathF.Max(a.z, b.z));
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:0.00}, {1:0.00}, {2:0.00})", x, y, z);
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity => new Quaternion(0, 0, 0, 1);
        static Quaternion Axis(Vector3 a, float degrees) { float h = degrees * Mathf.Deg2Rad / 2, s = MathF.Sin(h); return new Quaternion(a.x * s, a.y * s, a.z * s, MathF.Cos(h)); }
        // Unity's order: z first, then x, then y.
        public static Quaternion Euler(float x, float y, float z) => Axis(Vector3.up, y) * Axis(Vector3.right, x) * Axis(Vector3.forward, z);
        public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);
        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y, a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w, a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        public static Vector3 operator *(Quaternion q, Vector3 v) { var u = new Vector3(q.x, q.y, q.z); var t = 2 * Vector3.Cross(u, v); return v + q.w * t + Vector3.Cross(u, t); }
        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            Vector3 f = forward.normalized, r = Vector3.Cross(upwards, f).normalized, u = Vector3.Cross(f, r);
            if (f.sqrMagnitude == 0 || r.sqrMagnitude == 0) return identity;
            float trace = r.x + u.y + f.z, s;
            if (trace > 0) { s = MathF.Sqrt(trace + 1) * 2; return new Quaternion((u.z - f.y) / s, (f.x - r.z) / s, (r.y - u.x) / s, s / 4); }
            if (r.x > u.y && r.x > f.z) { s = MathF.Sqrt(1 + r.x - u.y - f.z) * 2; return new Quaternion(s / 4, (u.x + r.y) / s, (f.x + r.z) / s, (u.z - f.y) / s); }
            if (u.y > f.z) { s = MathF.Sqrt(1 + u.y - r.x - f.z) * 2; return new Quaternion((u.x + r.y) / s, s / 4, (f.y + u.z) / s, (f.x - r.z) / s); }
            s = MathF.Sqrt(1 + f.z - r.x - u.y) * 2; return new Quaternion((f.x + r.z) / s, (f.y + u.z) / s, s / 4, (r.y - u.x) / s);
        }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color clear => new Color(0, 0, 0, 0);
        public static Color white => new Color(1, 1, 1);
        public static Color black => new Color(0, 0, 0);
        public static Color gray => new Color(.5f, .5f, .5f);
        public static Color operator *(Color c, float f) => new Color(c.r * f, c.g * f, c.b * f, c.a * f);
        static int Byte(float f) => (int)MathF.Round(Mathf.Clamp(f, 0, 1) * 255);
        /// <summary>
        /// Unity's Color.ToString gives RGBA with decimal channels; this stub prints a hex string,
        /// so logged colours read differently.
        /// </summary>
        public override string ToString() => $"#{Byte(r):X2}{Byte(g):X2}{Byte(b):X2}{Byte(a):X2}";
    }

    public struct Bounds
    {
        public Vector3 center, extents;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size / 2; }
        public Vector3 size => extents * 2;
        public Vector3 min => center - extents;
        public Vector3 max => center + extents;
        public void Encapsulate(Vector3 p) { Vector3 low = Vector3.Min(min, p), high = Vector3.Max(max, p); center = (low + high) / 2; extents = (high - low) / 2; }
    }

    public sealed class Shader : Object
    {
        // The shaders a URP game build has, with the properties the plug-in asks about.
        static readonly Dictionary<string, Shader> known = new[]
        {
            new Shader("Universal Render Pipeline/Lit", "_BaseColor", "_EmissionColor", "_Surface", "_SrcBlend", "_DstBlend", "_ZWrite"),
            new Shader("Universal Render Pipeline/Unlit", "_BaseColor", "_Surface", "_SrcBlend", "_DstBlend", "_ZWrite"),
            new Shader("Unlit/Color", "_Color"),
            new Shader("Standard", "_Color", "_EmissionColor", "_Mode", "_SrcBlend", "_DstBlend", "_ZWrite"),
        }.ToDictionary(s => s.name);
        internal readonly string[] properties;
        Shader(string name, params string[] properties) { this.name = name; this.properties = properties; }
        public static Shader Find(string name) => known.TryGetValue(name, out var s) ? s : null;
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        readonly HashSet<string> keywords = new HashSet<string>();
        public Shader shader { get; }
        public int renderQueue = 2000;
        public Material(Shader shader)
        {
            this.shader = shader ?? throw new ArgumentNullException(nameof(shader)); name = shader.name;
            foreach (var p in shader.properties) values[p] = p == "_EmissionColor" ? Color.black : p.EndsWith("Color") ? Color.white : 0f;
        }
        public bool HasProperty(string p) => shader.properties.Contains(p);
        public void SetColor(string p, Color c) => values[p] = c;
        public Color GetColor(string p) => values.TryGetValue(p, out var v) && v is Color c ? c : default;
        public void SetFloat(string p, float f) => values[p] = f;
        public void SetInt(string p, int i) => values[p] = (float)i;
        public void EnableKeyword(string k) => keywords.Add(k);
        public Color color { get => GetColor(HasProperty("_BaseColor") ? "_BaseColor" : "_Color"); set => SetColor(HasProperty("_BaseColor") ? "_BaseColor" : "_Color", value); }
    }

    public sealed class MaterialPropertyBlock
    {
        internal Dictionary<string, Color> colors = new Dictionary<string, Color>();
        public bool isEmpty => colors.Count == 0;
        public void Clear() => colors.Clear();
    }

    public class Renderer : Component
    {
        Material[] materials = new Material[0];
        readonly Dictionary<int, MaterialPropertyBlock> blocks = new Dictionary<int, MaterialPropertyBlock>();
        public bool enabled = true, forceRenderingOff;
        public Material sharedMaterial { get => materials.FirstOrDefault(); set => materials = new[] { value }; }
        public Material[] sharedMaterials { get => (Material[])materials.Clone(); set => materials = (Material[])value.Clone(); }
        // Slot -1 is the renderer-wide block.
        public void GetPropertyBlock(MaterialPropertyBlock block, int slot = -1) => block.colors = blocks.TryGetValue(slot, out var b) ? new Dictionary<string, Color>(b.colors) : new Dictionary<string, Color>();
        public void SetPropertyBlock(MaterialPropertyBlock block, int slot = -1) => blocks[slot] = new MaterialPropertyBlock { colors = new Dictionary<string, Color>(block.colors) };
        public Bounds bounds
        {
            get
            {
                var mesh = GetComponent<MeshFilter>()?.sharedMesh; if (!mesh) return new Bounds(transform.position, Vector3.zero);
                Bounds local = mesh.bounds, world = new Bounds(transform.TransformPoint(local.min), Vector3.zero);
                for (int i = 1; i < 8; i++) world.Encapsulate(transform.TransformPoint(local.center + Vector3.Scale(local.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
                return world;
            }
        }
    }
    public sealed class MeshRenderer : Renderer { }
    public sealed class SkinnedMeshRenderer : Renderer { }
    public sealed class MeshFilter : Component { public Mesh sharedMesh; }

    public sealed class Mesh : Object
    {
        Vector3[] points = new Vector3[0];
        public Vector3[] vertices { get => (Vector3[])points.Clone(); set { points = (Vector3[])value.Clone(); RecalculateBounds(); } }
        public int[] triangles { get; set; } = new int[0];
        public Bounds bounds { get; set; }
        public void RecalculateBounds() { var b = new Bounds(points.FirstOrDefault(), Vector3.zero); foreach (var p in points) b.Encapsulate(p); bounds = b; }
        // Nothing is lit here, so normals are never read.
        public void RecalculateNormals() { }
    }

    public class Collider : Component { public bool enabled = true; }
    public sealed class BoxCollider : Collider { public Vector3 center, size = Vector3.one; }
    public sealed class Rigidbody : Component { public Vector3 velocity; }

    /// <summary>
    /// Unity's Camera.main returns an enabled camera tagged MainCamera; this stub checks neither
    /// the tag nor enabled.
    /// </summary>
    public sealed class Camera : Behaviour
    {
        // Stand-in: the first camera in the scene is the main one.
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault();
    }

    public enum TextureFormat { RGBA32 = 4 }
    public class Texture : Object { public int width { get; protected set; } public int height { get; protected set; } }
    public sealed class Texture2D : Texture
    {
        Color[] pixels;
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) { this.width = width; this.height = height; pixels = new Color[width * height]; }
        /// <summary>
        /// Any array length is taken; Unity throws when the array is shorter than width times
        /// height.
        /// </summary>
        public void SetPixels(Color[] colors) => pixels = (Color[])colors.Clone();
        // Unity uploads the pixels to the GPU here; there is no GPU.
        public void Apply() { }
    }

    public sealed class AudioClip : Object
    {
        float[] data = new float[0];
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public int samples => channels == 0 ? 0 : data.Length / channels;
        public float length => frequency == 0 ? 0 : (float)samples / frequency;
        // The internal members that MenuFlair reaches by reflection.
        static AudioClip Construct_Internal() => new AudioClip();
        void CreateUserSound(string name, int lengthSamples, int channels, int frequency, bool stream) { this.name = name; this.channels = channels; this.frequency = frequency; data = new float[lengthSamples * channels]; }
        static bool SetData(AudioClip clip, float[] samples, int count, int offset)
        {
            if (offset < 0 || count > samples.Length || offset + count > clip.data.Length) return false;
            Array.Copy(samples, 0, clip.data, offset, count); return true;
        }
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip; public bool loop; public float volume = 1, spatialBlend;
        bool playing;
        /// <summary>
        /// isPlaying stays true until Stop, since no sound plays out; in Unity it turns false when
        /// a non-looping clip ends.
        /// </summary>
        public bool isPlaying => playing && clip;
        public void Play() => playing = true;
        public void Stop() => playing = false;
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public sealed class Canvas : Behaviour { public RenderMode renderMode; public int sortingOrder; }
}

namespace UnityEngine.Rendering
{
    public enum BlendMode { SrcAlpha = 5, OneMinusSrcAlpha = 10 }
    public enum RenderQueue { Transparent = 3000 }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public class UnityEvent
    {
        readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => calls.Add(call);
        public void Invoke() { foreach (var call in calls.ToArray()) call(); }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour { public Color color = Color.white; public RectTransform rectTransform => transform as RectTransform; }
    public sealed class Image : Graphic { }
    public sealed class RawImage : Graphic { public Texture texture; }
    public sealed class GraphicRaycaster : MonoBehaviour { }
    public sealed class Button : MonoBehaviour
    {
        public class ButtonClickedEvent : Events.UnityEvent { }
        public bool interactable = true;
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }
}

namespace TMPro
{
    public enum TextAlignmentOptions { Center = 514 }
    public abstract class TMP_Text : UnityEngine.UI.Graphic { public string text = ""; public float fontSize = 36; public TextAlignmentOptions alignment; }
    public sealed class TextMeshProUGUI : TMP_Text { }
    public sealed class TextMeshPro : TMP_Text { }
}

namespace UnityEngine.InputSystem
{
    public sealed class Keyboard
    {
        // Stand-in: the start sets the keyboard; null means none is plugged in.
        public static Keyboard current { get; set; }
        public readonly Controls.KeyControl f8Key = new Controls.KeyControl();
    }
}

namespace UnityEngine.InputSystem.Controls
{
    // Stand-in: a press counts for the next frame only.
    public sealed class KeyControl { public bool wasPressedThisFrame { get; internal set; } public void Press() => wasPressedThisFrame = true; }
}
