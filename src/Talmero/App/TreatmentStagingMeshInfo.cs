/*
 * Holds the meshes of one staging, all keyed by ToothId: upper and lower gingiva, per-tooth
 * meshes, tooth and gingiva boundary vertex arrays, and per-tooth axes. Dispose releases the
 * gingiva meshes and each tooth mesh, then empties the tooth mesh dictionary and both boundary
 * dictionaries.
 */
using System;
using System.Collections.Generic;
using Talmero.Core;
using Talmero.IData;
namespace Talmero.App
{
    [Serializable]
    public class TreatmentStagingMeshInfo : IDisposable
    {
        public IMesh gingivaUpper;
        public IMesh gingivaLower;

        public Dictionary<ToothId, IMesh> teethData = new Dictionary<ToothId, IMesh>();

        public Dictionary<ToothId, VertId[]> toothBoundary = new Dictionary<ToothId, VertId[]>();
        public Dictionary<ToothId, VertId[]> gingivaBoundary = new Dictionary<ToothId, VertId[]>();

        public Dictionary<ToothId, Matrix4x4d> teethAxis = new Dictionary<ToothId, Matrix4x4d>();

        public void Dispose()
        {
            gingivaUpper?.Dispose();
            gingivaUpper = null;
            gingivaLower?.Dispose();
            gingivaLower = null;

            if (teethData != null)
            {
                foreach (var tooth in teethData)
                {
                    // Null entries are allowed and skipped.
                    tooth.Value?.Dispose();
                }

                teethData.Clear();
            }

            toothBoundary?.Clear();
            gingivaBoundary?.Clear();
        }
    }
}
