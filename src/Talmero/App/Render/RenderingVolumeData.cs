/*
 * Turns an IVolume's voxels into a single-channel Unity 3D texture and keeps the value range that
 * the texture's 0..1 samples stand for. Build picks a path by voxel type: it copies the voxels
 * into a managed array, clamps Int16 and Float32 values, scans for the min and max, and rescales
 * to the format's full range before CreateTexture uploads the array. DataMin and DataMax then
 * allow a sample n to be mapped back as DataMin + n * (DataMax - DataMin). Build calls Release
 * first, so each call replaces the previous texture, and Dispose also delegates to Release.
 */
using System;
using Talmero.Core;
using Talmero.IData;
using UnityEngine;

namespace Talmero.App.Render
{
    /// <summary>
    /// IVolume 데이터를 GPU 3D 텍스처로 변환하여 보관합니다.
    /// short/ushort는 실제 최소/최대값으로 정규화 후 R16 포맷으로 저장합니다.
    /// byte는 R8 포맷, float는 RFloat 포맷 사용.
    /// </summary>
    public class RenderingVolumeData : IDisposable
    {
        /// <summary>
        /// Null until Build succeeds, and again after Release or after Build throws on an
        /// unsupported type.
        /// </summary>
        private Texture3D _dataTexture;
        /// <summary>
        /// For Int16 and Float32 this is the clamped minimum, not the raw one; UInt16 keeps its raw
        /// minimum and UInt8 uses a fixed 0.
        /// </summary>
        private double _dataMin;
        private double _dataMax;
        /// <summary>
        /// Release does not reset this, so it keeps the last built dimensions.
        /// </summary>
        private Vector3 _textureSize;

        // HU(Hounsfield Unit) 표준 정규화 범위. 공기(-1000)~뼈(~3000)을 포함하고 이상치를 잘라냄.
        private const float HuClampMin = -1024.0f;
        private const float HuClampMax = 3071.0f;

        public Texture3D DataTexture
        {
            get { return _dataTexture; }
        }

        public double DataMin
        {
            get { return _dataMin; }
        }

        public double DataMax
        {
            get { return _dataMax; }
        }

        public Vector3 TextureSize
        {
            get { return _textureSize; }
        }

        public void Build(IVolume volume)
        {
            // If the switch below throws, the old texture is already gone and DataTexture stays
            // null.
            Release();

            Vector3i dim = volume.Dimension;
            long voxelCount = volume.VoxelCount;
            _textureSize = new Vector3(dim.x, dim.y, dim.z);

            switch (volume.VoxelType)
            {
                case VoxelType.Int16:
                {
                    short[] raw = new short[voxelCount];
                    volume.CopyVoxelsTo(raw);

                    // Start values are the opposite extremes, so the first voxel replaces both.
                    short rawMin = short.MaxValue;
                    short rawMax = short.MinValue;
                    // HU-Clamping 및 Min/Max 스캔 동시 수행
                    for (long i = 0; i < voxelCount; i++)
                    {
                        short val = raw[i];
                        // The float bounds are compared after widening and cast back to short,
                        // which is exact because both are whole numbers.
                        if (val < HuClampMin) val = (short)HuClampMin;
                        else if (val > HuClampMax) val = (short)HuClampMax;
                        raw[i] = val;

                        if (val < rawMin) rawMin = val;
                        if (val > rawMax) rawMax = val;
                    }

                    _dataMin = rawMin;
                    _dataMax = rawMax;

                    // 0~65535 범위로 확장하여 ushort로 정규화
                    float range = Mathf.Max(1, rawMax - rawMin);
                    ushort[] normalized = new ushort[voxelCount];
                    for (long i = 0; i < voxelCount; i++)
                    {
                        // The difference is an int, and dividing by the float range makes the
                        // result a float. For example, with min -1024 and max 3071 the range is
                        // 4095, so a voxel of 0 gives 1024 / 4095 * 65535 ≈ 16387.75, and the cast
                        // truncates this to 16387. A volume with only one value has range 1 and
                        // maps every voxel to 0.
                        normalized[i] = (ushort)((raw[i] - rawMin) / range * 65535f);
                    }

                    // RHalf 대신 R16(RFloat 대체) 사용 - UNorm 16비트로 정밀도 확보
                    _dataTexture = CreateTexture(dim.x, dim.y, dim.z,
                        TextureFormat.R16, normalized);
                    break;
                }

                case VoxelType.UInt16:
                {
                    ushort[] raw = new ushort[voxelCount];
                    volume.CopyVoxelsTo(raw);

                    // 실제 데이터 min/max 계산
                    ushort rawMin = ushort.MaxValue;
                    ushort rawMax = ushort.MinValue;
                    // Unlike the signed path, no clamping is applied here, so the full stored
                    // range is kept.
                    for (long i = 0; i < voxelCount; i++)
                    {
                        if (raw[i] < rawMin) rawMin = raw[i];
                        if (raw[i] > rawMax) rawMax = raw[i];
                    }

                    _dataMin = rawMin;
                    _dataMax = rawMax;

                    float range = Mathf.Max(1, rawMax - rawMin);
                    ushort[] normalized = new ushort[voxelCount];
                    for (long i = 0; i < voxelCount; i++)
                    {
                        normalized[i] = (ushort)((raw[i] - rawMin) / range * 65535f);
                    }

                    _dataTexture = CreateTexture(dim.x, dim.y, dim.z,
                        TextureFormat.R16, normalized);
                    break;
                }

                case VoxelType.UInt8:
                {
                    byte[] raw = new byte[voxelCount];
                    volume.CopyVoxelsTo(raw);

                    // R8 samples are already raw / 255, so the fixed 0..255 range maps them back
                    // without rescaling.
                    _dataMin = 0;
                    _dataMax = 255;

                    // byte는 정규화 없이 바로 R8로 생성
                    _dataTexture = CreateTexture(dim.x, dim.y, dim.z,
                        TextureFormat.R8, raw);
                    break;
                }

                case VoxelType.Float32:
                {
                    float[] raw = new float[voxelCount];
                    volume.CopyVoxelsTo(raw);

                    // float.MinValue is the most negative float, so any clamped value beats it.
                    float rawMin = float.MaxValue;
                    float rawMax = float.MinValue;
                    // HU-Clamping 및 Min/Max 스캔 동시 수행
                    for (long i = 0; i < voxelCount; i++)
                    {
                        float val = Mathf.Clamp(raw[i], HuClampMin, HuClampMax);
                        raw[i] = val;

                        if (val < rawMin) rawMin = val;
                        if (val > rawMax) rawMax = val;
                    }

                    _dataMin = rawMin;
                    _dataMax = rawMax;

                    // For a volume with one value, every voxel becomes 0 / epsilon = 0 instead of
                    // a division by zero.
                    float range = Mathf.Max(float.Epsilon, rawMax - rawMin);
                    float[] normalized = new float[voxelCount];
                    for (long i = 0; i < voxelCount; i++)
                    {
                        normalized[i] = (raw[i] - rawMin) / range;
                    }

                    // Exact Reconstruction: RHalf(15비트 정밀도+스팟노이즈 유발) 대신 RFloat(32비트) 사용
                    _dataTexture = CreateTexture(dim.x, dim.y, dim.z,
                        TextureFormat.RFloat, normalized);
                    break;
                }

                default:
                    // Unsupported types reach here after Release, so the previous texture and
                    // range are already cleared.
                    throw new NotSupportedException(
                        $"지원하지 않는 VoxelType입니다: {volume.VoxelType}");
            }
        }

        /// <summary>
        /// Each element of the array is treated as one texel, so its type must match the format's
        /// texel size: ushort for R16, byte for R8 and float for RFloat.
        /// </summary>
        private static Texture3D CreateTexture<T>(
            int w, int h, int d,
            TextureFormat format,
            T[] pixels) where T : struct
        {
            var tex = new Texture3D(w, h, d, format, false);
            // Clamp stops samples at the volume's faces from wrapping around to the opposite side.
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.SetPixelData(pixels, 0);
            // mipmap 갱신 없이 CPU 배열 해제 (updateMipmaps: false, makeNoLongerReadable: true)
            tex.Apply(false, true);
            // The texture is no longer readable, so later CPU reads of its pixels are not
            // possible.
            return tex;
        }

        /// <summary>
        /// GPU 텍스처 리소스를 해제합니다.
        /// </summary>
        public void Release()
        {
            if (_dataTexture != null)
            {
                // Unity's Destroy is deferred to the end of the frame, but the field is cleared at
                // once.
                UnityEngine.Object.Destroy(_dataTexture);
                _dataTexture = null;
            }
            _dataMin = 0;
            _dataMax = 0;
        }

        public void Dispose()
        {
            Release();
        }
    }
}
