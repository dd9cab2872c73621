/*
 * Declares the native CMesh.dll entry points for dental-model processing, each called with the
 * Cdecl convention. Every method takes a native mesh pointer plus scalars, array wrappers or an
 * option struct, so managed code hands meshes across the boundary as IntPtr handles. Several calls
 * take a ProgressCallback delegate, which the marshaler passes to native code as a function
 * pointer. Results come back as IntPtr values, native arrays of ids or points, or small result
 * structs.
 */
using System;
using System.Runtime.InteropServices;

using Talmero.Core;

namespace Talmero.CMesh
{
    /// <summary>
    /// Internal, so only code in this assembly can reach these raw pointer-based calls; extern
    /// methods do no argument checking on the managed side.
    /// </summary>
    internal static class CMeshAppInterface
    {
        /// <summary>
        /// The two base-finding calls take the same threshold and mode arguments and differ only in
        /// returning face ids or vertex ids.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern TalmeroNativeArray<FaceId> Talmero_FindTeethModelBaseFaces(IntPtr mesh_ptr, double bottomAreaThreshold, int mode);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern TalmeroNativeArray<VertId> Talmero_FindTeethModelBaseVerts(IntPtr mesh_ptr, double bottomAreaThreshold, int mode);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr Talmero_HollowTeethModelBase(IntPtr mesh_ptr, double thickness, ProgressCallback callBack);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr Talmero_AutoWaxUpModel(IntPtr mesh_ptr, double expandShrink, double cellSize, ProgressCallback cb);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern CWaterTightDentalModelResult Talmero_CreateWaterTightDentalModel(IntPtr mesh_ptr, TalmeroNativeArrayWrapper<int> faceFlags, ProgressCallback cb);

        /// <summary>
        /// Both block arrays hold IntPtr elements, so each entry is itself a native pointer that
        /// the caller must obtain before the call.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr Talmero_BlockOutDentalMesh(IntPtr mesh_ptr, TalmeroNativeArrayWrapper<IntPtr> prevBlockArray, TalmeroNativeArrayWrapper<IntPtr> afterBlockArray, double es, double cs, ProgressCallback cb);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr Talmero_GenerateInnerDentalModel(IntPtr mp, double e, double s, double cs, bool rb, ProgressCallback cb);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr Talmero_AutoWaxUpInnerModel(IntPtr mesh_ptr, TalmeroNativeArrayWrapper<VertId> gvs, TalmeroNativeArrayWrapper<VertId> ipvs, double gf, double pf, ProgressCallback cb);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern TalmeroVectorArray<MeshTrianglePoint> Talmero_FindDentalModelCuttingline(IntPtr mesh_ptr, TalmeroNativeArrayWrapper<VertId> teethVerts, double dist);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern TalmeroVectorArray<Vector3d> Talmero_FindDentalModelTrimline(IntPtr mesh_ptr, CFindDentalModelTrimlineOptions option);

        /// <summary>
        /// Takes a point array, eight positional doubles and a direction vector; Cdecl arguments
        /// are matched by position, so this order must match the native signature exactly.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern  IntPtr Talmero_GenerateShellFromDentalModel(IntPtr mesh_ptr, TalmeroNativeArrayWrapper<Vector3d> cp, double t, double g, double c, double bg, double rr, double ic, double oc, Vector3d v, ProgressCallback cb);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern CMeshWithResult Talmero_CreateBasedDentalModel(IntPtr mesh_ptr, TalmeroNativeArrayWrapper<Vector3d> cp1, TalmeroNativeArrayWrapper<Vector3d> cp2, IntPtr studyModel_ptr, Vector3d modelDir, ProgressCallback cb);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr Talmero_MeshCutWithPlane(IntPtr mesh_ptr, Plane3d plane, double minEdgeLength);
    }

    /// <summary>
    /// Passed by value to Talmero_FindDentalModelTrimline; a C# struct uses sequential layout by
    /// default, so reordering, adding or retyping fields shifts the memory the native side reads.
    /// </summary>
    public struct CFindDentalModelTrimlineOptions
    {
        public TalmeroNativeArrayWrapper<int> vertFlags;
        public TalmeroNativeArrayWrapper<int> faceFlags;
        public Double buccalOffset;
        public Double lingualOffset;
        public Double buccalWaveOffset;
        public Double lingualWaveOffset;
        public Double pathWidth;
        public Double lastTeethRatio;
        /// <summary>
        /// smoothIter is the only 32-bit integer among the scalar options; the rest are doubles,
        /// and each type must stay matched to the native struct.
        /// </summary>
        public Int32 smoothIter;
        public Double smoothFactor;
    }
}
