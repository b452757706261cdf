// A stand-in for Unity's UnityEngine: only the members the mod and the other stand-ins call, with their plainest
// real behaviour. Objects stay in one list until destroyed (Resources.FindObjectsOfTypeAll reads it), compare
// equal to null once destroyed and convert to bool as Unity's do; Object.Instantiate copies what Unity would
// serialise (public fields and [SerializeField] ones), pointing references inside the copied hierarchy at the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using BigGustave;

#pragma warning disable CS0660, CS0661 // == compares as Unity's does; Equals stays by reference

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    public class Object
    {
        internal static readonly List<Object> Live = new();
        private static readonly Dictionary<(Type, string), MethodInfo> Messages = new();

        [SerializeField] private string _name = "";
        private bool _destroyed;

        public Object() => Live.Add(this);

        public string name
        {
            get => this is Component component ? component.gameObject.name : _name;
            set { if (this is Component component) component.gameObject.name = value; else _name = value; }
        }

        public static implicit operator bool(Object obj) => obj is { _destroyed: false };

        public static bool operator ==(Object a, Object b) => !a || !b ? !a && !b : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>
        /// This destroys at once; Unity's Destroy waits until the end of the current frame, so the
        /// object still tests true until then.
        /// </summary>
        public static void Destroy(Object obj) => DestroyImmediate(obj);

        public static void DestroyImmediate(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject gameObject)
            {
                foreach (Transform child in gameObject.transform) DestroyImmediate(child.gameObject);
                foreach (var component in gameObject.Components.ToList())
                {
                    // Only OnDestroy is sent here; Unity first sends OnDisable to enabled
                    // behaviours in active objects.
                    if (component is MonoBehaviour) Send(component, "OnDestroy");
                    component.Forget();
                }
                gameObject.transform.SetParent(null, false);
            }
            obj.Forget();
        }

        private void Forget()
        {
            _destroyed = true;
            Live.Remove(this);
        }

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var copies = new Dictionary<Object, Object>();
            // A component is copied on its own here, with no game object; Unity copies the
            // component's whole game object and returns the copy's component.
            if (original is not GameObject source)
            {
                var asset = (T)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, asset, copies);
                asset.name = original.name + "(Clone)";
                return asset;
            }
            // The copy's behaviours get no Awake here; Unity runs Awake on an active clone's
            // behaviours as it makes them.
            var root = Shell(source, copies);
            foreach (var pair in copies) CopyFields(pair.Key, pair.Value, copies);
            root.name = source.name + "(Clone)";
            root.transform.SetParent(parent, false);
            return (T)(Object)root;
        }

        // The copy's objects and components, empty, each mapped from its original.
        private static GameObject Shell(GameObject source, Dictionary<Object, Object> copies)
        {
            var copy = new GameObject(source.name);
            copy.SetActive(source.activeSelf);
            copies[source] = copy;
            copies[source.transform] = copy.transform;
            foreach (var component in source.Components.Where(c => c is not Transform))
                copies[component] = copy.Add(component.GetType());
            foreach (Transform child in source.transform)
                Shell(child.gameObject, copies).transform.SetParent(copy.transform, false);
            return copy;
        }

        private static void CopyFields(object source, object target, Dictionary<Object, Object> copies)
        {
            for (var type = source.GetType(); type != null; type = type.BaseType)
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((field.IsPublic || field.IsDefined(typeof(SerializeField))) && !field.IsNotSerialized
                        && TryCopy(field.GetValue(source), field.FieldType, copies, out var value))
                        field.SetValue(target, value);
        }

        private static bool TryCopy(object value, Type type, Dictionary<Object, Object> copies, out object copy)
        {
            copy = value;
            switch (value)
            {
                case null: return true;
                case Object obj:
                    if (copies.TryGetValue(obj, out var mapped)) copy = mapped;
                    return true;
                case string: return true;
                case Array array:
                    var elements = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++)
                        if (TryCopy(array.GetValue(i), elements.GetType().GetElementType(), copies, out var element))
                            elements.SetValue(element, i);
                    copy = elements;
                    return true;
                case IList list when type.IsGenericType:
                    var items = (IList)Activator.CreateInstance(list.GetType());
                    foreach (var item in list)
                        items.Add(TryCopy(item, type.GetGenericArguments()[0], copies, out var each) ? each : null);
                    copy = items;
                    return true;
            }
            if (type.IsValueType) return true;
            if (!value.GetType().IsSerializable) return false;
            copy = Activator.CreateInstance(value.GetType(), true);
            CopyFields(value, copy, copies);
            return true;
        }

        // Calls a message method such as Awake, Update or OnDestroy on a behaviour that has it.
        internal static void Send(Component component, string message)
        {
            var key = (component.GetType(), message);
            if (!Messages.TryGetValue(key, out var method))
            {
                for (var type = component.GetType(); method == null && type != null; type = type.BaseType)
                    method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                Messages[key] = method;
            }
            method?.Invoke(component, null);
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new();
        private bool _active = true;

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            transform = (Transform)Add(typeof(Transform));
        }

        public Transform transform { get; }
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Only the flag changes: no Awake, OnEnable or OnDisable is sent, so a behaviour added
        /// while its object is inactive is never woken here, unlike in Unity.
        /// </summary>
        public void SetActive(bool value) => _active = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = Add(type);
            // Only Awake is sent here; Unity also sends OnEnable and, later, Start.
            if (component is MonoBehaviour && activeInHierarchy) Send(component, "Awake");
            return component;
        }

        internal Component Add(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            Components.Add(component);
            return component;
        }

        public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        private void Collect<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            found.AddRange(Components.OfType<T>());
            foreach (Transform child in transform) child.gameObject.Collect(found, includeInactive);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Transform : Component, IEnumerable
    {
        private readonly List<Transform> _children = new();

        public Transform parent { get; private set; }
        [field: SerializeField] public Quaternion localRotation { get; set; } = Quaternion.identity;
        [field: SerializeField] public Vector3 localScale { get; set; } = Vector3.one;

        /// <summary>
        /// worldPositionStays is ignored, and local rotation and scale are kept as they are; Unity,
        /// given true, changes them to keep the world pose.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            parent?._children.Remove(this);
            parent = newParent;
            parent?._children.Add(this);
        }

        public Transform Find(string childName) => _children.FirstOrDefault(child => child.name == childName);

        // A copy, so children can be moved or destroyed while they are walked.
        public IEnumerator GetEnumerator() => _children.ToList().GetEnumerator();
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Switching this sends no OnEnable or OnDisable here, unlike Unity.
        /// </summary>
        [field: SerializeField] public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour { }

    public class Renderer : Component
    {
        [field: SerializeField] public bool enabled { get; set; } = true;
        [field: SerializeField] public Material sharedMaterial { get; set; }
        // No camera here: drawn means switched on and in an active object.
        public bool isVisible => enabled && gameObject.activeInHierarchy;
    }

    public class SkinnedMeshRenderer : Renderer
    {
        [field: SerializeField] public Mesh sharedMesh { get; set; }
        [field: SerializeField] public Bounds localBounds { get; set; }
        [field: SerializeField] public Transform[] bones { get; set; } = new Transform[0];
    }

    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component
    {
        [field: SerializeField] public Mesh sharedMesh { get; set; }
    }

    public sealed class Mesh : Object
    {
        [SerializeField] private Vector3[] _vertices = new Vector3[0];
        [SerializeField] private Vector3[] _normals = new Vector3[0];
        [SerializeField] private Vector2[] _uv = new Vector2[0];
        [SerializeField] private BoneWeight[] _boneWeights = new BoneWeight[0];
        [SerializeField] private int[] _triangles = new int[0];
        [SerializeField] private Matrix4x4[] _bindposes = new Matrix4x4[0];

        // Every array property hands out and takes a copy, as Unity's do.
        public Vector3[] vertices { get => (Vector3[])_vertices.Clone(); set => _vertices = (Vector3[])value.Clone(); }
        public Vector3[] normals { get => (Vector3[])_normals.Clone(); set => _normals = (Vector3[])value.Clone(); }
        public Vector2[] uv { get => (Vector2[])_uv.Clone(); set => _uv = (Vector2[])value.Clone(); }
        public BoneWeight[] boneWeights { get => (BoneWeight[])_boneWeights.Clone(); set => _boneWeights = (BoneWeight[])value.Clone(); }
        /// <summary>
        /// Unity recalculates the bounds when triangles are assigned; here the bounds change only
        /// in RecalculateBounds.
        /// </summary>
        public int[] triangles { get => (int[])_triangles.Clone(); set => _triangles = (int[])value.Clone(); }
        public Matrix4x4[] bindposes { get => (Matrix4x4[])_bindposes.Clone(); set => _bindposes = (Matrix4x4[])value.Clone(); }
        public int vertexCount => _vertices.Length;
        [field: SerializeField] public bool isReadable { get; internal set; } = true;
        [field: SerializeField] public Bounds bounds { get; private set; }

        public void SetVertices(List<Vector3> values) => _vertices = values.ToArray();
        public void SetNormals(List<Vector3> values) => _normals = values.ToArray();
        /// <summary>
        /// The channel is ignored, so every call writes the one uv array; Unity keeps a set per
        /// channel.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> values) => _uv = values.ToArray();
        /// <summary>
        /// The submesh is ignored and the bounds are not recalculated; Unity keeps triangles per
        /// submesh and recalculates the bounds by default.
        /// </summary>
        public void SetTriangles(List<int> values, int submesh) => _triangles = values.ToArray();

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0) { bounds = default; return; }
            var min = _vertices.Aggregate((a, b) => new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z)));
            var max = _vertices.Aggregate((a, b) => new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z)));
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }
    }

    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> Ids = new();
        private readonly HashSet<int> _properties;
        internal readonly string[] PropertyNames;

        // Not Unity's: the world makes its shaders with the properties they have.
        public Shader(string shaderName, params string[] properties)
        {
            name = shaderName;
            PropertyNames = properties;
            _properties = new HashSet<int>(properties.Select(PropertyToID));
        }

        public static int PropertyToID(string property)
        {
            if (!Ids.TryGetValue(property, out var id)) Ids[property] = id = Ids.Count + 1;
            return id;
        }

        internal bool Has(int id) => _properties.Contains(id);
    }

    public class Material : Object
    {
        private readonly Dictionary<int, Texture> _textures = new();
        private readonly Dictionary<int, Color> _colors = new();

        public Material(Shader shader) => this.shader = shader;

        public Material(Material source) : this(source.shader)
        {
            name = source.name;
            foreach (var pair in source._textures) _textures[pair.Key] = pair.Value;
            foreach (var pair in source._colors) _colors[pair.Key] = pair.Value;
        }

        public Shader shader { get; }
        public bool HasProperty(string property) => HasProperty(Shader.PropertyToID(property));
        public bool HasProperty(int id) => shader.Has(id);
        public void SetTexture(string property, Texture texture) => SetTexture(Shader.PropertyToID(property), texture);
        public void SetTexture(int id, Texture texture) => _textures[id] = texture;
        public Texture GetTexture(string property) => GetTexture(Shader.PropertyToID(property));
        public Texture GetTexture(int id) => _textures.TryGetValue(id, out var texture) ? texture : null;
        public void SetColor(string property, Color color) => SetColor(Shader.PropertyToID(property), color);
        public void SetColor(int id, Color color) => _colors[id] = color;
        public Color GetColor(string property) => _colors.TryGetValue(Shader.PropertyToID(property), out var color) ? color : default;
        /// <summary>
        /// This gives every property the shader was made with, colours too; Unity gives only its
        /// texture properties.
        /// </summary>
        public string[] GetTexturePropertyNames() => shader.PropertyNames;
    }

    public abstract class Texture : Object
    {
        public abstract int width { get; }
        public abstract int height { get; }
    }

    public sealed class Texture2D : Texture
    {
        [SerializeField] private int _width, _height;
        [SerializeField] private Color[] _pixels;

        private Texture2D() { }
        public Texture2D(int width, int height) => Reinitialize(width, height);

        public override int width => _width;
        public override int height => _height;
        /// <summary>
        /// isReadable is never checked: GetPixels works on any texture here, while Unity throws for
        /// a texture that is not readable.
        /// </summary>
        [field: SerializeField] public bool isReadable { get; internal set; } = true;

        // Rows run from the bottom of the image up, as in Unity.
        public Color[] GetPixels() => (Color[])_pixels.Clone();
        public void SetPixels(Color[] colors) => _pixels = (Color[])colors.Clone();
        /// <summary>
        /// This does nothing, since the pixels are already stored; Unity uploads them to the GPU.
        /// </summary>
        public void Apply() { }

        internal void Reinitialize(int width, int height)
        {
            _width = width;
            _height = height;
            _pixels = new Color[width * height];
        }
    }

    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D texture, byte[] data)
        {
            Png png;
            // Only PNG data loads here; Unity also reads JPG.
            try { png = Png.Open(data); }
            catch (Exception) { return false; }
            texture.Reinitialize(png.Width, png.Height);
            var pixels = new Color[png.Width * png.Height];
            for (int y = 0; y < png.Height; y++)
            for (int x = 0; x < png.Width; x++)
            {
                var pixel = png.GetPixel(x, png.Height - 1 - y);
                pixels[y * png.Width + x] = new Color(pixel.R / 255f, pixel.G / 255f, pixel.B / 255f, pixel.A / 255f);
            }
            texture.SetPixels(pixels);
            return true;
        }

        public static byte[] EncodeToPNG(this Texture2D texture)
        {
            var png = PngBuilder.Create(texture.width, texture.height, true);
            var pixels = texture.GetPixels();
            for (int y = 0; y < texture.height; y++)
            for (int x = 0; x < texture.width; x++)
            {
                var c = pixels[y * texture.width + x];
                png.SetPixel(new Pixel(Byte(c.r), Byte(c.g), Byte(c.b), Byte(c.a), false), x, texture.height - 1 - y);
            }
            return png.Save();
        }

        private static byte Byte(float value) => (byte)Math.Round(Mathf.Clamp01(value) * 255f);
    }

    public sealed class Sprite : Object
    {
        private Sprite() { }
        public Texture2D texture { get; private set; }
        /// <summary>
        /// Rect and pivot are ignored here; Unity keeps them, and its sprite covers only that rect.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new() { texture = texture };
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new(1f, 1f, 1f);
        public static Color operator *(Color c, float f) => new(c.r * f, c.g * f, c.b * f, c.a * f);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 Lerp(Vector2 a, Vector2 b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t);
        }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new(0f, 0f, 0f);
        public static Vector3 one => new(1f, 1f, 1f);
        public float sqrMagnitude => x * x + y * y + z * z;
        public float magnitude => (float)Math.Sqrt(sqrMagnitude);
        public Vector3 normalized => magnitude > 1e-5f ? this * (1f / magnitude) : zero;
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 v, float f) => new(v.x * f, v.y * f, v.z * f);
        public static Vector3 Scale(Vector3 a, Vector3 b) => new(a.x * b.x, a.y * b.y, a.z * b.z);
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp01(t);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity => new(0f, 0f, 0f, 1f);

        // Degrees, turned about z, then x, then y, as Unity's Euler turns.
        public static Quaternion Euler(float x, float y, float z) => About(0f, 1f, 0f, y) * About(1f, 0f, 0f, x) * About(0f, 0f, 1f, z);

        private static Quaternion About(float ax, float ay, float az, float degrees)
        {
            float half = degrees * (float)Math.PI / 360f, s = (float)Math.Sin(half);
            return new Quaternion(ax * s, ay * s, az * s, (float)Math.Cos(half));
        }

        public static Quaternion Inverse(Quaternion q) => new(-q.x, -q.y, -q.z, q.w);

        public static Quaternion operator *(Quaternion a, Quaternion b) => new(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var turned = q * new Quaternion(v.x, v.y, v.z, 0f) * Inverse(q);
            return new Vector3(turned.x, turned.y, turned.z);
        }
    }

    public struct Matrix4x4
    {
        public float m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33;
        public static Matrix4x4 identity => new() { m00 = 1f, m11 = 1f, m22 = 1f, m33 = 1f };
    }

    public struct BoneWeight
    {
        public int boneIndex0 { get; set; }
        public float weight0 { get; set; }
    }

    public struct Bounds
    {
        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
        public Vector3 center { get; }
        public Vector3 size { get; }
    }

    public static class Mathf
    {
        public static float Max(float a, float b) => Math.Max(a, b);
        public static float Abs(float f) => Math.Abs(f);
        public static float Clamp01(float f) => f < 0f ? 0f : f > 1f ? 1f : f;
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static float InverseLerp(float a, float b, float value) => a != b ? Clamp01((value - a) / (b - a)) : 0f;
    }

    public static class Time
    {
        // Advanced by the game's frames (GameWorld.Wait).
        public static float unscaledTime { get; internal set; }
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Live.OfType<T>().ToArray();
    }
}
