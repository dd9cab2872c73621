/*
 * Holds plain data containers: CBCT meshes with per-arch registration and transform values, a
 * fixture transform, per-tooth segmentation info with landmarks, and empty disposable
 * placeholders. Of these, only CBCTInfo has a Dispose body with work in it. It releases each mesh
 * it references and nulls those fields, so a second call finds nothing to release. The other
 * Dispose methods are empty, so callers can still treat every container as IDisposable.
 */
using System;
using System.Collections.Generic;
using Talmero.Core;
using Talmero.IData;
using Newtonsoft.Json;

namespace Talmero.App
{
    [Serializable]
    public class CBCTInfo : IDisposable
    {
        [TalmeroIgnore]
        public IMesh upperBone;
        [TalmeroIgnore]
        public IMesh lowerBone;
        [TalmeroIgnore]
        public IMesh upperUneruptedTeeth;
        [TalmeroIgnore]
        public IMesh lowerUneruptedTeeth;
        [TalmeroIgnore]
        public IMesh upperRenderBone;
        [TalmeroIgnore]
        public IMesh lowerRenderBone;

        /// <summary>
        /// Registration matrices start as identity, so an arch that is never registered applies no
        /// transform.
        /// </summary>
        public Matrix4x4d upperRegistration = Matrix4x4d.Identity;
        public Matrix4x4d lowerRegistration = Matrix4x4d.Identity;

        public Vector3d upperPosition;
        public Quaterniond upperRotation;
        public Vector3d upperScale;

        public Vector3d lowerPosition;
        public Quaterniond lowerRotation;
        public Vector3d lowerScale;

        /// <summary>
        /// Not initialized, so it stays null until assigned; Dispose checks for that case.
        /// </summary>
        public Dictionary<ToothId, IMesh> mergedToothMeshes;

        public void Dispose()
        {
            upperBone?.Dispose();
            upperBone = null;

            lowerBone?.Dispose();
            lowerBone = null;

            upperUneruptedTeeth?.Dispose();
            upperUneruptedTeeth = null;

            lowerUneruptedTeeth?.Dispose();
            lowerUneruptedTeeth = null;

            upperRenderBone?.Dispose();
            upperRenderBone = null;

            lowerRenderBone?.Dispose();
            lowerRenderBone = null;

            // Merged tooth meshes are disposed before the dictionary is cleared; the dictionary
            // object itself stays assigned, only emptied.
            if (mergedToothMeshes != null)
            {
                foreach (var mergedTooth in mergedToothMeshes.Values)
                {
                    mergedTooth.Dispose();
                }

                mergedToothMeshes.Clear();
            }
        }
    }

    [Serializable]
    public class FixtureData : IDisposable
    {
        public Matrix4x4d transform = Matrix4x4d.Identity;

        public void Dispose()
        {
        }
    }

    [Serializable]
    public class ToothInfo
    {
        public Matrix4x4d axis;

        /// <summary>
        /// Keyed by landmark type, while each ToothLandmark also carries its own type.
        /// </summary>
        public Dictionary<Landmark, ToothLandmark> landmarks;

        public double facc;

        public double mdLength;
    }

    [Serializable]
    public class ToothLandmark
    {
        public Landmark type;

        public Vector3d position;

        public bool modified;
    }

    [Serializable]
    public class SegmentationData : IDisposable
    {
        /// <summary>
        /// Initialized empty so lookups and adds work without a null check.
        /// </summary>
        public Dictionary<ToothId, ToothInfo> teethInfo = new Dictionary<ToothId, ToothInfo>();

        public void Dispose()
        {
        }
    }

    [Serializable]
    public class GenericData : IDisposable
    {
        public void Dispose()
        {
        }
    }

    [Serializable]
    public class PrepareData : IDisposable
    {
        public void Dispose()
        {
        }
    }
}
