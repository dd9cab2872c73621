using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;
using Quaternion = System.Numerics.Quaternion;

namespace Talmero.App.Render
{
    /// <summary>
    /// Where a ray meets the volume's surface, in world space.
    /// </summary>
    public struct VolumeRaycastHit
    {
        public Vector3 worldPoint;
        public Vector3 worldNormal;
    }

    /// <summary>
    /// Exact picking on the volume of the VolumeRenderItem on this game object. Its collider only
    /// bounds the volume; this marches the ray through the volume's cube (local -0.5..0.5, the
    /// cube the ray-marcher draws on, sampled like the data texture at local + 0.5) and stops at
    /// the first sample inside the visible window. The normal points down the value gradient.
    /// </summary>
    [DisallowMultipleComponent]
    public class VolumeRaycaster : MonoBehaviour
    {
        /// <summary>
        /// The volume's voxels normalised as in its data texture, read once per volume and window
        /// of data values.
        /// </summary>
        private NativeArray<float> _samples;
        private Talmero.IData.IVolume _sampledVolume;
        private double _sampledMin;
        private double _sampledMax;
        /// <summary>
        /// Voxel counts along x, y and z.
        /// </summary>
        private float3 _dim;

        public bool Raycast(Ray ray, out VolumeRaycastHit hit)
        {
            hit = default;
            var component = GetComponent<RenderItemComponent>();
            var item = component != null ? component.Item as VolumeRenderItem : null;
            var volumeObj = item?.RenderObject as VolumeRenderObject;
            // Nothing to hit until the volume has been uploaded.
            if (volumeObj?.Volume == null || item.RenderData == null || item.RenderData.DataTexture == null)
            {
                return false;
            }
            ReadSamples(volumeObj.Volume, item.RenderData);

            // The local ray keeps the world ray's parameter, so t is a world distance.
            Matrix4x4 worldToLocal = transform.worldToLocalMatrix;
            float3 origin = worldToLocal.MultiplyPoint3x4(ray.origin);
            float3 direction = worldToLocal.MultiplyVector(ray.direction);
            if (!EnterCube(origin, direction, out float tEnter, out float tExit))
            {
                return false;
            }

            float visibleMin = (float)volumeObj.VisibleMin;
            float visibleMax = (float)volumeObj.VisibleMax;
            // Half a voxel of the finest axis per step.
            float step = 0.5f / math.cmax(_dim) / math.length(direction);
            float previous = float.NaN;
            float tPrevious = tEnter;
            for (float t = tEnter; t <= tExit + step * 0.5f; t += step)
            {
                float tc = math.min(t, tExit);
                float value = Sample(origin + direction * tc);
                if (value >= visibleMin && value <= visibleMax)
                {
                    // Entering from below the window, the crossing is placed between the samples.
                    if (previous < visibleMin)
                    {
                        tc -= (tc - tPrevious) * (value - visibleMin) / (value - previous);
                    }
                    float3 local = origin + direction * tc;
                    hit.worldPoint = transform.localToWorldMatrix.MultiplyPoint3x4(local);
                    // Normals go to world space by the transpose of the world-to-local matrix.
                    float3 n = -Gradient(local);
                    hit.worldNormal = new Vector3(
                        worldToLocal.m00 * n.x + worldToLocal.m10 * n.y + worldToLocal.m20 * n.z,
                        worldToLocal.m01 * n.x + worldToLocal.m11 * n.y + worldToLocal.m21 * n.z,
                        worldToLocal.m02 * n.x + worldToLocal.m12 * n.y + worldToLocal.m22 * n.z).normalized;
                    return true;
                }
                previous = value;
                tPrevious = tc;
            }
            return false;
        }

        /// <summary>
        /// The span of the ray inside the cube, from where it starts or enters to where it leaves.
        /// </summary>
        private static bool EnterCube(float3 origin, float3 direction, out float tEnter, out float tExit)
        {
            float3 inverse = 1f / direction;
            float3 t0 = (-0.5f - origin) * inverse;
            float3 t1 = (0.5f - origin) * inverse;
            tEnter = math.max(math.cmax(math.min(t0, t1)), 0f);
            tExit = math.cmin(math.max(t0, t1));
            return tEnter <= tExit;
        }

        private void ReadSamples(Talmero.IData.IVolume volume, RenderingVolumeData data)
        {
            if (_samples.IsCreated && _sampledVolume == volume && _sampledMin == data.DataMin && _sampledMax == data.DataMax)
            {
                return;
            }
            ReleaseSamples();

            var dim = volume.Dimension;
            _dim = new float3(dim.x, dim.y, dim.z);
            var voxels = System.Array.CreateInstance(volume.VoxelType switch
            {
                Talmero.IData.VoxelType.UInt8 => typeof(byte),
                Talmero.IData.VoxelType.Int16 => typeof(short),
                Talmero.IData.VoxelType.UInt16 => typeof(ushort),
                _ => typeof(float),
            }, volume.VoxelCount);
            volume.CopyVoxelsTo(voxels);

            // The data texture holds (value - DataMin) / (DataMax - DataMin) of the clamped value.
            double range = System.Math.Max(data.DataMax - data.DataMin, float.Epsilon);
            _samples = new NativeArray<float>(voxels.Length, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
            for (int i = 0; i < voxels.Length; i++)
            {
                double value = System.Convert.ToDouble(voxels.GetValue(i));
                _samples[i] = math.saturate((float)((value - data.DataMin) / range));
            }
            _sampledVolume = volume;
            _sampledMin = data.DataMin;
            _sampledMax = data.DataMax;
        }

        /// <summary>
        /// Trilinear sample at a local position; voxel centres sit at (index + 0.5) / dimension.
        /// </summary>
        private float Sample(float3 local)
        {
            float3 last = _dim - 1f;
            float3 g = math.clamp((local + 0.5f) * _dim - 0.5f, 0f, last);
            float3 i0 = math.floor(g);
            float3 i1 = math.min(i0 + 1f, last);
            float3 f = g - i0;
            float c00 = math.lerp(Voxel(i0.x, i0.y, i0.z), Voxel(i1.x, i0.y, i0.z), f.x);
            float c10 = math.lerp(Voxel(i0.x, i1.y, i0.z), Voxel(i1.x, i1.y, i0.z), f.x);
            float c01 = math.lerp(Voxel(i0.x, i0.y, i1.z), Voxel(i1.x, i0.y, i1.z), f.x);
            float c11 = math.lerp(Voxel(i0.x, i1.y, i1.z), Voxel(i1.x, i1.y, i1.z), f.x);
            return math.lerp(math.lerp(c00, c10, f.y), math.lerp(c01, c11, f.y), f.z);
        }

        private float Voxel(float x, float y, float z) => _samples[(int)x + (int)_dim.x * ((int)y + (int)_dim.y * (int)z)];

        /// <summary>
        /// The value gradient in local units, by central differences one voxel apart.
        /// </summary>
        private float3 Gradient(float3 local)
        {
            float3 h = 1f / _dim;
            return new float3(
                Sample(local + new float3(h.x, 0f, 0f)) - Sample(local - new float3(h.x, 0f, 0f)),
                Sample(local + new float3(0f, h.y, 0f)) - Sample(local - new float3(0f, h.y, 0f)),
                Sample(local + new float3(0f, 0f, h.z)) - Sample(local - new float3(0f, 0f, h.z))) / (2f * h);
        }

        private void ReleaseSamples()
        {
            if (_samples.IsCreated)
            {
                _samples.Dispose();
            }
            _sampledVolume = null;
        }

        private void OnDestroy()
        {
            ReleaseSamples();
        }
    }
}
