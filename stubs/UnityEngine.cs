// Stand-in for the Unity engine (UnityEngine), which can't be had here: the members that the game's
// scripts and the host example call, doing their work in plain C#. Not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
#pragma warning disable CS0660, CS0661 // == compares as Unity does; Equals stays reference equality
    public class Object
    {
        static int lastId;
        int id = ++lastId;
        float destroyAt = float.PositiveInfinity;

        public string name { get; set; } = "";
        public int GetInstanceID() => id;

        /// <summary>Destroyed now, or once t seconds of Time.time have passed.</summary>
        internal virtual bool destroyed => destroyAt <= Time.time;

        // As in Unity, a destroyed object equals null.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>An active copy of the object, each component copied and bound to the copy.</summary>
        public static GameObject Instantiate(GameObject original)
        {
            // Unlike Unity, the copy is always active, even from an inactive original, and each
            // component is a shallow copy, so lists, arrays and other reference fields are shared
            // with the original instead of copied as Unity does.
            var copy = new GameObject(original.name + "(Clone)") { layer = original.layer };
            copy.transform.position = original.transform.position;
            copy.transform.rotation = original.transform.rotation;
            copy.transform.localScale = original.transform.localScale;
            foreach (var component in original.components.Where(c => !(c is Transform)))
            {
                var clone = (Component)component.MemberwiseClone();
                clone.id = ++lastId;
                copy.Attach(clone);
            }
            return copy;
        }

        /// <summary>
        /// With no delay the object counts as destroyed at once, so == null holds straight away;
        /// Unity destroys it only after the current Update loop.
        /// </summary>
        public static void Destroy(Object obj, float t = 0) => obj.destroyAt = t > 0 ? Time.time + t : float.NegativeInfinity;

        public static T[] FindObjectsOfType<T>() => GameObject.Live().SelectMany(g => g.components.OfType<T>()).ToArray();
    }
#pragma warning restore CS0660, CS0661

    public sealed class GameObject : Object
    {
        static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            all.Add(this);
            transform = Attach(components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            foreach (var type in components.Where(t => t != typeof(RectTransform)))
            {
                Attach((Component)Activator.CreateInstance(type));
            }
        }

        public Transform transform { get; }
        public int layer { get; set; }
        public bool activeSelf { get; private set; } = true;
        /// <summary>
        /// Only sets the flag: unlike Unity, no OnEnable or OnDisable is called.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new() => Attach(new T());
        /// <summary>As in Unity, asking a destroyed object for a component throws.</summary>
        public T GetComponent<T>() => destroyed
            ? throw new MissingReferenceException($"{name} is destroyed: its components can't be had.")
            : components.OfType<T>().FirstOrDefault();

        /// <summary>The first live active object of that name.</summary>
        public static GameObject Find(string name) => all.FirstOrDefault(g => g.name == name && !g.destroyed && g.activeSelf);

        internal static IEnumerable<GameObject> Live()
        {
            all.RemoveAll(g => g.destroyed);
            return all.Where(g => g.activeSelf).ToArray();
        }

        internal static void DestroyAll() => all.ForEach(g => Destroy(g));

        internal T Attach<T>(T component) where T : Component
        {
            // Awake is called below even on an inactive object, where Unity waits until the object
            // is first active; OnEnable is never called.
            component.gameObject = this;
            components.Add(component);
            if (component is Collider2D collider) Collider2D.all.Add(collider);
            // Unity calls Awake as the component is added.
            component.GetType().GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
            return component;
        }
    }

    public class MissingReferenceException : Exception
    {
        public MissingReferenceException(string message) : base(message) { }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        internal override bool destroyed => base.destroyed || gameObject.destroyed;
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>Runs the routine to its end at once: loading here is synchronous.</summary>
        public void StartCoroutine(IEnumerator routine)
        {
            // Unlike Unity, which resumes the routine frame by frame or after each yielded wait,
            // every step runs now and what it yields is ignored.
            while (routine.MoveNext()) { }
        }
    }

    public class Transform : Component
    {
        public Vector3 position { get; set; }
        public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);
        public Quaternion rotation { get; set; }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value.x, value.y, value.z); }
        public Vector3 localEulerAngles { get => eulerAngles; set => eulerAngles = value; }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition { get; set; }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public float magnitude => (float)Math.Sqrt(x * x + y * y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);

        /// <summary>The unsigned angle between the two, in degrees.</summary>
        public static float Angle(Vector2 from, Vector2 to)
        {
            double lengths = from.magnitude * to.magnitude;
            if (lengths < 1e-15) return 0;
            return (float)(Math.Acos(Math.Clamp((from.x * to.x + from.y * to.y) / lengths, -1, 1)) * 180 / Math.PI);
        }

        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z = 0) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static bool operator ==(Vector3 a, Vector3 b)
        {
            var d = a - b;
            return d.x * d.x + d.y * d.y + d.z * d.z < 1e-10f;
        }
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public override bool Equals(object other) => other is Vector3 v && this == v;
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    /// <summary>Only rotations about z occur, so the angle about z is all it keeps.</summary>
    public struct Quaternion
    {
        float angle;
        /// <summary>
        /// x and y are dropped, unlike Unity's Euler.
        /// </summary>
        public static Quaternion Euler(float x, float y, float z) => new Quaternion { angle = z };
        public Vector3 eulerAngles => new Vector3(0, 0, (angle % 360 + 360) % 360);
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public struct Bounds
    {
        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
        public Vector3 center { get; }
        public Vector3 size { get; }
        public Vector3 max => center + size * 0.5f;
    }

    public class Camera : Behaviour
    {
        const float screenWidth = 1920, screenHeight = 1080;
        /// <summary>
        /// The first camera found, tagged or not; Unity's main needs the MainCamera tag.
        /// </summary>
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault();
        public float orthographicSize { get; set; } = 5;
        public float aspect => screenWidth / screenHeight;

        public Vector3 ViewportToWorldPoint(Vector3 position) => transform.position + new Vector3(
            (position.x - 0.5f) * 2 * orthographicSize * aspect, (position.y - 0.5f) * 2 * orthographicSize, position.z);

        public Vector3 ScreenToWorldPoint(Vector3 position) =>
            ViewportToWorldPoint(new Vector3(position.x / screenWidth, position.y / screenHeight, position.z));
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = new Color(1, 1, 1, 1);

        /// <summary>The sprite's bounds scaled, turned and placed by the transform.</summary>
        public Bounds bounds
        {
            get
            {
                Bounds b = sprite.bounds;
                Vector3 scale = transform.localScale;
                double angle = transform.eulerAngles.z * Math.PI / 180, cos = Math.Cos(angle), sin = Math.Sin(angle);
                double cx = b.center.x * scale.x, cy = b.center.y * scale.y, w = b.size.x * scale.x, h = b.size.y * scale.y;
                var center = transform.position + new Vector3((float)(cx * cos - cy * sin), (float)(cx * sin + cy * cos));
                return new Bounds(center, new Vector3((float)(Math.Abs(w * cos) + Math.Abs(h * sin)), (float)(Math.Abs(w * sin) + Math.Abs(h * cos))));
            }
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Bounds bounds { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            var size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit);
            var center = new Vector3((0.5f - pivot.x) * size.x, (0.5f - pivot.y) * size.y);
            return new Sprite { texture = texture, bounds = new Bounds(center, size) };
        }
    }

    public enum TextureFormat { RGBA32 }
    public enum RenderTextureFormat { ARGB32 }
    public enum RenderTextureReadWrite { Linear }

    /// <summary>RGBA pixels, four bytes each, row after row.</summary>
    public class Texture : Object
    {
        /// <summary>
        /// Row 0 is the image's top row, as stb decodes it; Unity's textures start from the bottom
        /// row, which matters for ReadPixels coordinates.
        /// </summary>
        internal byte[] pixels;
        public int width { get; private set; }
        public int height { get; private set; }

        internal void Resize(int width, int height, byte[] data = null)
        {
            this.width = width;
            this.height = height;
            pixels = data ?? new byte[width * height * 4];
        }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) => Resize(width, height);
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) : this(width, height) { }

        /// <summary>Decodes a PNG or JPEG and takes its size; false on bad data.</summary>
        public bool LoadImage(byte[] data)
        {
            try
            {
                var image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
                Resize(image.Width, image.Height, image.Data);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public byte[] EncodeToPNG()
        {
            var stream = new MemoryStream();
            new ImageWriter().WritePng(pixels, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
            return stream.ToArray();
        }

        /// <summary>Copies the source rectangle of RenderTexture.active to (destX, destY).</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            Texture from = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
            {
                Array.Copy(from.pixels, (((int)source.y + y) * from.width + (int)source.x) * 4,
                    pixels, ((destY + y) * width + destX) * 4, (int)source.width * 4);
            }
        }

        /// <summary>
        /// Empty: Unity's Apply uploads changed pixels to the GPU, while here the pixel array is
        /// read directly.
        /// </summary>
        public void Apply() { }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            var texture = new RenderTexture();
            texture.Resize(width, height);
            return texture;
        }

        public static void ReleaseTemporary(RenderTexture temp) { }
    }

    public static class Graphics
    {
        /// <summary>Copies the pixels, scaled to the destination's size.</summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
            for (int y = 0; y < dest.height; y++)
                for (int x = 0; x < dest.width; x++)
                    Array.Copy(source.pixels, (y * source.height / dest.height * source.width + x * source.width / dest.width) * 4,
                        dest.pixels, (y * dest.width + x) * 4, 4);
        }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; }
        public Vector2[] uv { get; set; }
        public int[] triangles { get; set; }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
    }

    public class Collider2D : Behaviour
    {
        internal static readonly List<Collider2D> all = new List<Collider2D>();
        public virtual bool OverlapPoint(Vector2 point) => false;
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = new Vector2(1, 1);
        public Vector2 offset { get; set; }

        /// <summary>Takes the point into the object's frame and tests it against the box.</summary>
        public override bool OverlapPoint(Vector2 point)
        {
            double angle = -transform.eulerAngles.z * Math.PI / 180;
            double dx = point.x - transform.position.x, dy = point.y - transform.position.y;
            double x = (dx * Math.Cos(angle) - dy * Math.Sin(angle)) / transform.localScale.x - offset.x;
            double y = (dx * Math.Sin(angle) + dy * Math.Cos(angle)) / transform.localScale.y - offset.y;
            return Math.Abs(x) <= size.x / 2 && Math.Abs(y) <= size.y / 2;
        }
    }

    public static class Physics2D
    {
        /// <summary>Colliders of live active objects holding the point, in creation order.</summary>
        public static Collider2D[] OverlapPointAll(Vector2 point)
        {
            Collider2D.all.RemoveAll(c => c.destroyed);
            return Collider2D.all.Where(c => c.gameObject.activeSelf && c.OverlapPoint(point)).ToArray();
        }
    }

    public class Rigidbody2D : Component
    {
        public Vector2 position { get; set; }
        public Vector2 velocity { get; set; }
    }

    public class ParticleSystem : Component
    {
        /// <summary>
        /// Fixed here: 20 particles a second, each lasting 10 seconds and born with zero velocity,
        /// where Unity takes these from the system's modules; nothing moves unless SetParticles
        /// gives velocities, and only the host's Step advances it.
        /// </summary>
        const float rate = 20, lifetime = 10;
        List<Particle> particles = new List<Particle>();
        bool playing = true;
        float toEmit;

        public struct Particle
        {
            public Vector3 position;
            public Vector3 velocity;
            internal float age;
        }

        public int particleCount => particles.Count;
        public bool enableEmission { get; set; } = true;
        public int GetParticles(Particle[] array)
        {
            int count = Math.Min(array.Length, particles.Count);
            particles.CopyTo(0, array, 0, count);
            return count;
        }
        public void SetParticles(Particle[] array) => particles = array.ToList();
        public void Clear() => particles.Clear();
        public void Play() => playing = true;

        /// <summary>Called by the host each frame: emits at the object's position at a steady rate,
        /// moves each particle by its velocity and drops those past their lifetime.</summary>
        public void Step(float deltaTime)
        {
            for (toEmit += playing && enableEmission ? rate * deltaTime : 0; toEmit >= 1; toEmit--)
            {
                particles.Add(new Particle { position = transform.position });
            }
            particles = particles.Select(p => new Particle { position = p.position + p.velocity * deltaTime, velocity = p.velocity, age = p.age + deltaTime })
                .Where(p => p.age < lifetime).ToList();
        }
    }

    public static class Input
    {
        public static Vector3 mousePosition { get; set; }
        /// <summary>Set by the host for the frame in which the left button went down, or up.</summary>
        public static bool wentDown, wentUp;
        public static bool GetButtonDown(string buttonName) => buttonName == "Fire1" && wentDown;
        public static bool GetButtonUp(string buttonName) => buttonName == "Fire1" && wentUp;
        public static bool GetMouseButtonDown(int button) => button == 0 && wentDown;
    }

    public static class Time
    {
        public static float time { get; set; }
        public static float deltaTime { get; set; }
    }

    public static class Application
    {
        public static int targetFrameRate { get; set; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine(message);
    }

    public static class Mathf
    {
        public static int Clamp(int value, int min, int max) => Math.Clamp(value, min, max);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
        public static int CeilToInt(float f) => (int)Math.Ceiling(f);
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)random.NextDouble() * (maxInclusive - minInclusive);
    }

    /// <summary>Writes and reads public fields only, as Unity does.</summary>
    public static class JsonUtility
    {
        /// <summary>
        /// System.Text.Json with IncludeFields writes only public fields, so unlike Unity private
        /// [SerializeField] fields are left out.
        /// </summary>
        static JsonSerializerOptions Options(bool prettyPrint) => new JsonSerializerOptions
        {
            IncludeFields = true,
            WriteIndented = prettyPrint,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver
            {
                Modifiers = { info => { foreach (var p in info.Properties.Where(p => !(p.AttributeProvider is FieldInfo)).ToList()) info.Properties.Remove(p); } }
            }
        };

        public static string ToJson(object obj, bool prettyPrint) => JsonSerializer.Serialize(obj, obj.GetType(), Options(prettyPrint));
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, Options(false));
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public class RequireComponent : Attribute
    {
        /// <summary>
        /// The type is ignored: Unity would add the required component, this stub adds nothing.
        /// </summary>
        public RequireComponent(Type requiredComponent) { }
    }

    /// <summary>Reads a file:// URL.</summary>
    public class WWW : IDisposable
    {
        readonly byte[] bytes;
        /// <summary>
        /// Reads the whole file at construction; Unity's WWW loads asynchronously and also takes
        /// http URLs.
        /// </summary>
        public WWW(string url) => bytes = File.ReadAllBytes(new Uri(url).LocalPath);

        // The bytes are managed, so there is nothing to release.
        public void Dispose() { }

        public Texture2D texture
        {
            get
            {
                var texture = new Texture2D(2, 2);
                texture.LoadImage(bytes);
                return texture;
            }
        }
    }
}
