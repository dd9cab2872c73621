// Stand-in for the Unity engine (see README.md): cameras (with real projection maths), lights and
// assets (materials, textures; meshes are in Meshes.cs), which hold their values; nothing renders.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A camera. Its transform places it; it looks along its forward (Z) axis. Screen points are
    /// pixels from the bottom-left of the screen, viewport points fractions of the camera's rect.
    /// </summary>
    public class Camera : Behaviour
    {
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;

        /// <summary>
        /// The vertical field of view, in degrees.
        /// </summary>
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;

        /// <summary>
        /// The part of the screen drawn to, in fractions of the screen.
        /// </summary>
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public int cullingMask { get; set; } = -1;

        /// <summary>
        /// Width over height of the camera's part of the screen (0 when it has no height).
        /// </summary>
        public float aspect => AspectOr(0f);
        public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);

        /// <summary>
        /// The rect in pixels, clipped to the screen.
        /// </summary>
        private Rect PixelRect
        {
            get
            {
                Rect r = rect;
                float xMin = Mathf.Clamp01(r.xMin), xMax = Mathf.Clamp01(r.xMax);
                float yMin = Mathf.Clamp01(r.yMin), yMax = Mathf.Clamp01(r.yMax);
                return new Rect(xMin * Screen.width, yMin * Screen.height, (xMax - xMin) * Screen.width, (yMax - yMin) * Screen.height);
            }
        }

        /// <summary>
        /// Width over height of the pixel rect, or the fallback when it has no height (the public
        /// aspect gives 0, the projection maths use 1).
        /// </summary>
        private float AspectOr(float fallback)
        {
            Rect p = PixelRect;
            return p.height > 0f ? p.width / p.height : fallback;
        }

        /// <summary>
        /// World to camera space; camera space looks down -Z (OpenGL convention), as in the engine.
        /// </summary>
        private Matrix4x4 WorldToCameraMatrix => Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * CameraToWorldUnflipped.inverse;

        private Matrix4x4 CameraToWorldMatrix => CameraToWorldUnflipped * Matrix4x4.Scale(new Vector3(1f, 1f, -1f));

        private Matrix4x4 CameraToWorldUnflipped => Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one);

        private Matrix4x4 ProjectionMatrix
        {
            get
            {
                float near = nearClipPlane, far = farClipPlane;
                var m = new Matrix4x4();
                if (orthographic)
                {
                    m.m00 = 1f / (orthographicSize * AspectOr(1f));
                    m.m11 = 1f / orthographicSize;
                    m.m22 = 2f / (near - far);
                    m.m23 = (far + near) / (near - far);
                    m.m33 = 1f;
                }
                else
                {
                    float f = 1f / (float)Math.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);
                    m.m00 = f / AspectOr(1f);
                    m.m11 = f;
                    m.m22 = (far + near) / (near - far);
                    m.m23 = 2f * far * near / (near - far);
                    m.m32 = -1f;
                }
                return m;
            }
        }

        /// <summary>
        /// x, y in viewport fractions; z is the distance in front of the camera.
        /// </summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 view = WorldToCameraMatrix.MultiplyPoint3x4(position);
            Vector4 clip = ProjectionMatrix * new Vector4(view.x, view.y, view.z, 1f);
            float w = clip.w == 0f ? 1f : clip.w;
            return new Vector3((clip.x / w + 1f) * 0.5f, (clip.y / w + 1f) * 0.5f, -view.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));

        /// <summary>
        /// The point at the viewport position, position.z in front of the camera.
        /// </summary>
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float ndcX = position.x * 2f - 1f, ndcY = position.y * 2f - 1f;
            float halfHeight = orthographic ? orthographicSize : position.z * (float)Math.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);
            var view = new Vector3(ndcX * halfHeight * AspectOr(1f), ndcY * halfHeight, -position.z);
            return CameraToWorldMatrix.MultiplyPoint3x4(view);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect p = PixelRect;
            return new Vector3((position.x - p.x) / p.width, (position.y - p.y) / p.height, position.z);
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect p = PixelRect;
            return new Vector3(p.x + position.x * p.width, p.y + position.y * p.height, position.z);
        }

        /// <summary>
        /// The ray from the near plane through the viewport point: from the camera's position for a
        /// perspective camera, along its forward axis for an orthographic one.
        /// </summary>
        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 origin = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            Vector3 direction = orthographic ? transform.forward : origin - transform.position;
            return new Ray(origin, direction);
        }

        public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));
    }

    public class Light : Behaviour
    {
        public int cullingMask { get; set; } = -1;
    }

    /// <summary>
    /// A material: its properties (colours, floats, ints, vectors, textures) and its enabled
    /// shader keywords are held by name. With no shaders, the properties a material has are the
    /// ones set on it: those of an asset are set on it as its shader would declare them.
    /// </summary>
    public class Material : Object
    {
        private readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();
        private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        private readonly Dictionary<string, int> _ints = new Dictionary<string, int>();
        private readonly Dictionary<string, Vector4> _vectors = new Dictionary<string, Vector4>();
        private readonly Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();
        private readonly Dictionary<string, bool> _keywords = new Dictionary<string, bool>();

        internal Material() { }

        /// <summary>
        /// True once the property has been set.
        /// </summary>
        public bool HasProperty(string name) => _colors.ContainsKey(name) || _floats.ContainsKey(name)
            || _ints.ContainsKey(name) || _vectors.ContainsKey(name) || _textures.ContainsKey(name);

        public Color GetColor(string name) => _colors.TryGetValue(name, out var c) ? c : default;
        public void SetColor(string name, Color value) => _colors[name] = value;

        public float GetFloat(string name) => _floats.TryGetValue(name, out var f) ? f : 0f;
        public void SetFloat(string name, float value) => _floats[name] = value;

        public int GetInt(string name) => _ints.TryGetValue(name, out var i) ? i : 0;
        public void SetInt(string name, int value) => _ints[name] = value;

        public Vector4 GetVector(string name) => _vectors.TryGetValue(name, out var v) ? v : default;
        public void SetVector(string name, Vector4 value) => _vectors[name] = value;

        public Texture GetTexture(string name) => _textures.TryGetValue(name, out var t) ? t : null;
        public void SetTexture(string name, Texture value) => _textures[name] = value;

        public void EnableKeyword(string keyword) => _keywords[keyword] = true;
        public void DisableKeyword(string keyword) => _keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => _keywords.ContainsKey(keyword);
    }

    public enum TextureFormat
    {
        RGBA32 = 4,
        RGBAFloat = 20,
        R8,
        R16,
        RFloat,
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp,
    }

    public class Texture : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
        public TextureWrapMode wrapMode { get; set; }

        /// <summary>
        /// Bytes per texel of a format.
        /// </summary>
        internal static int TexelSize(TextureFormat format) => format switch
        {
            TextureFormat.R8 => 1,
            TextureFormat.R16 => 2,
            TextureFormat.RGBA32 or TextureFormat.RFloat => 4,
            TextureFormat.RGBAFloat => 16,
            _ => throw new ArgumentException($"Unknown texture format {format}.", nameof(format)),
        };
    }

    /// <summary>
    /// A texture: holds its size and format; the bytes loaded into it are not kept, as nothing
    /// draws them.
    /// </summary>
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
            : this(width, height, textureFormat, mipChain, false) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
        }

        public TextureFormat format { get; }

        /// <summary>
        /// The bytes are not kept; a null array throws a NullReferenceException.
        /// </summary>
        public void LoadRawTextureData(byte[] data) => _ = data.Length;

        public void Apply() { }
    }

    /// <summary>
    /// A volume texture: holds its size and format; the texel bytes given to it are checked, not
    /// kept.
    /// </summary>
    public sealed class Texture3D : Texture
    {
        public Texture3D(int width, int height, int depth, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            format = textureFormat;
        }

        public int depth { get; }
        public TextureFormat format { get; }

        /// <summary>
        /// The data must fill the texture exactly, in elements of any type (texels x fastest,
        /// then y, then z).
        /// </summary>
        public void SetPixelData<T>(T[] data, int mipLevel) where T : struct
        {
            if (mipLevel != 0) throw new ArgumentOutOfRangeException(nameof(mipLevel), "The texture has no mipmaps.");
            long length = System.Runtime.InteropServices.MemoryMarshal.AsBytes(data.AsSpan()).Length;
            if (length != (long)width * height * depth * TexelSize(format))
                throw new ArgumentException($"The data holds {length} bytes; a {width}x{height}x{depth} {format} texture needs {(long)width * height * depth * TexelSize(format)}.", nameof(data));
        }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
    }

    public static class ImageConversion
    {
        /// <summary>
        /// The size is read from a PNG header; other images keep the texture's size.
        /// </summary>
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            if (tex == null || data == null || data.Length == 0) return false;
            if (data.Length >= 24 && data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G')
            {
                tex.width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
                tex.height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            }
            return true;
        }
    }
}

namespace UnityEngine.Rendering
{
    /// <summary>
    /// What a render pipeline draws with. Nothing renders in the stand-in.
    /// </summary>
    public struct ScriptableRenderContext
    {
    }

    /// <summary>
    /// The pipeline's camera callbacks. Nothing renders in the stand-in, so they are never raised.
    /// </summary>
    public static class RenderPipelineManager
    {
        public static event Action<ScriptableRenderContext, Camera> beginCameraRendering { add { } remove { } }
        public static event Action<ScriptableRenderContext, Camera> endCameraRendering { add { } remove { } }
    }
}

namespace UnityEngine.Rendering.Universal
{

    /// <summary>
    /// The Universal Render Pipeline's per-camera data: the overlay cameras stacked on it.
    /// </summary>
    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        public List<Camera> cameraStack { get; } = new List<Camera>();
    }

    public static class CameraExtensions
    {
        /// <summary>
        /// The camera's UniversalAdditionalCameraData, added if missing, as in the pipeline.
        /// </summary>
        public static UniversalAdditionalCameraData GetUniversalAdditionalCameraData(this Camera camera)
        {
            var data = camera.GetComponent<UniversalAdditionalCameraData>();
            return data != null ? data : camera.gameObject.AddComponent<UniversalAdditionalCameraData>();
        }
    }
}
