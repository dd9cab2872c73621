// Stand-in for the Unity engine (see README.md): cameras (with real projection maths), lights and
// assets (materials, meshes, textures), which hold their values; nothing renders.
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
        /// Width over height of the pixel rect.
        /// </summary>
        private float Aspect
        {
            get
            {
                Rect p = PixelRect;
                return p.height > 0f ? p.width / p.height : 1f;
            }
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
                    m.m00 = 1f / (orthographicSize * Aspect);
                    m.m11 = 1f / orthographicSize;
                    m.m22 = 2f / (near - far);
                    m.m23 = (far + near) / (near - far);
                    m.m33 = 1f;
                }
                else
                {
                    float f = 1f / (float)Math.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);
                    m.m00 = f / Aspect;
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
            var view = new Vector3(ndcX * halfHeight * Aspect, ndcY * halfHeight, -position.z);
            return CameraToWorldMatrix.MultiplyPoint3x4(view);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));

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
    /// A material: its colour properties are held by name.
    /// </summary>
    public class Material : Object
    {
        private readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();

        internal Material() { }

        /// <summary>
        /// True once the property has been set.
        /// </summary>
        public bool HasProperty(string name) => _colors.ContainsKey(name);

        public Color GetColor(string name) => _colors.TryGetValue(name, out var c) ? c : default;
        public void SetColor(string name, Color value) => _colors[name] = value;
    }

    /// <summary>
    /// A mesh. Nothing is drawn, so it holds nothing.
    /// </summary>
    public class Mesh : Object
    {
    }

    public enum TextureFormat
    {
        RGBA32 = 4,
        RGBAFloat = 20,
    }

    public class Texture : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
    }

    /// <summary>
    /// A texture: holds its size, format and the bytes loaded into it.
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
        /// The bytes given to LoadImage (encoded) or LoadRawTextureData (raw pixels).
        /// </summary>
        internal byte[] data { get; set; }

        public void LoadRawTextureData(byte[] data) => this.data = (byte[])data.Clone();

        public void Apply() { }
    }

    public static class ImageConversion
    {
        /// <summary>
        /// Keeps the encoded bytes. The size is read from a PNG header; other images keep the
        /// texture's size.
        /// </summary>
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            if (tex == null || data == null || data.Length == 0) return false;
            tex.data = (byte[])data.Clone();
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
