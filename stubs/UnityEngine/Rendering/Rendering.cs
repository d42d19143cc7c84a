// Stand-in for UnityEngine (rendering modules): renderers, materials, textures, sprites, trails, particles, lights, cameras; plain state.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Rendering types here only keep state for code to read back: nothing is drawn, and shaders,
    /// sprites, gradients and textures keep less than in Unity.
    /// </summary>
    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();

        public static int PropertyToID(string name)
        {
            lock (ids) { if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1; return id; }
        }

        /// <summary>
        /// Any name gives a shader here, made on first request and reused after; Unity returns null
        /// for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name)
        {
            lock (found) { if (!found.TryGetValue(name, out var s)) found[name] = s = new Shader { name = name }; return s; }
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> values;

        /// <summary>
        /// The shader argument is not kept here, unlike Unity, and there is no shader property to
        /// read it back.
        /// </summary>
        public Material(Shader shader) { values = new Dictionary<string, object>(); }
        public Material(Material source) { name = source.name; values = new Dictionary<string, object>(source.values); }

        T Get<T>(string name) => values.TryGetValue(name, out var v) && v is T t ? t : default;
        public void SetFloat(string name, float value) => values[name] = value;
        public float GetFloat(string name) => Get<float>(name);
        public void SetVector(string name, Vector4 value) => values[name] = value;
        public Vector4 GetVector(string name) => Get<Vector4>(name);
        public void SetTexture(string name, Texture value) => values[name] = value;
        public Texture GetTexture(string name) => Get<Texture>(name);
    }

    public class MaterialPropertyBlock
    {
        internal readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out float v) ? v : 0f;
    }

    public class Renderer : Component
    {
        Material shared;
        [NonSerialized] bool ownsMaterial;
        [NonSerialized] Dictionary<string, float> block;

        public Material sharedMaterial { get => shared; set { shared = value; ownsMaterial = false; } }

        // As in Unity, the first read of material gives this renderer its own copy of the shared one.
        public Material material
        {
            get
            {
                if (!ownsMaterial && shared != null)
                {
                    shared = new Material(shared) { name = shared.name + " (Instance)" };
                    ownsMaterial = true;
                }
                return shared;
            }
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            properties.floats.Clear();
            if (block != null) foreach (var kv in block) properties.floats[kv.Key] = kv.Value;
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties) => block = new Dictionary<string, float>(properties.floats);
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Vector2 size;
        public bool flipX;
    }

    public enum LineAlignment { TransformZ }

    public class TrailRenderer : Renderer
    {
        public bool emitting = true;
        public float time = 5f;
        public float widthMultiplier = 1f;
        public float minVertexDistance = 0.1f;
        public Gradient colorGradient;
        public LineAlignment alignment;

        // No trail points are simulated here, so there is nothing to drop.
        public void Clear() { }
    }

    // Trails are not drawn here and nothing reads a gradient back, so its keys are not kept.
    [Serializable]
    public class Gradient
    {
        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) { }
    }

    public struct GradientColorKey
    {
        /// <summary>
        /// The colour and time are dropped here; Unity's key keeps them in its color and time
        /// fields.
        /// </summary>
        public GradientColorKey(Color col, float time) { }
    }

    public struct GradientAlphaKey
    {
        public GradientAlphaKey(float alpha, float time) { }
    }

    public enum TextureFormat { RGBA32 = 4 }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        protected Texture() { }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }

        // Pixels are not drawn here: the data is only checked for size, as Unity does, and there is nothing to upload.
        public void LoadRawTextureData(byte[] data)
        {
            if (data == null || data.Length < width * height * 4)
                throw new ArgumentException("LoadRawTextureData: not enough data provided (will result in overread).");
        }

        public void Apply() { }
    }

    public class Sprite : Object
    {
        Sprite() { }
        /// <summary>
        /// The texture, rect and pivot are not kept here, so the sprite has nothing to read back,
        /// unlike Unity.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite();
    }

    public class ParticleSystem : Component
    {
        [NonSerialized] bool playing;
        public bool isPlaying => playing;
        public void Play() => playing = true;
        public void Stop() => playing = false;
    }

    public class Light : Behaviour
    {
        public float intensity = 1f;
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float aspect = 16f / 9f;

        public static Camera main
        {
            get
            {
                foreach (var c in FindObjectsByType<Camera>(FindObjectsSortMode.None))
                    if (c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        // Perspective projection from this camera's position, rotation, vertical fieldOfView and aspect;
        // z is the distance in front of the camera.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 p = transform.InverseTransformDirection(position - transform.position);
            float h = MathF.Tan(fieldOfView * MathF.PI / 360f);
            return new Vector3(0.5f + 0.5f * p.x / (p.z * h * aspect), 0.5f + 0.5f * p.y / (p.z * h), p.z);
        }
    }

    public class ShaderVariantCollection : Object
    {
        public bool isWarmedUp { get; private set; }
        public void WarmUp() => isWarmedUp = true;
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
    }
}
