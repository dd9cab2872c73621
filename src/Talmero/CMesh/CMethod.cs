/*
 * Declares the managed entry points into the native CMesh.dll library, every one using the Cdecl
 * calling convention. Meshes, and the helper objects for geodesic paths, deformation, text
 * engraving and brushing, live on the native side and are passed around as opaque nint handles. A
 * handle comes from a create, read, copy or operation call and must later go to its matching
 * destroy function. Long-running operations take a ProgressCallback delegate, which the marshaler
 * turns into a native function pointer for the call. Results come back as structs returned by
 * value, as native arrays, or as bools marked MarshalAs I1 so they read as a single byte.
 */
using Talmero.Core;
using System;
using System.Runtime.InteropServices;

namespace Talmero.CMesh
{
    /// <summary>
    /// Holds only extern declarations and no managed state, so handle validity and thread safety
    /// rest on callers and on the native library. Because it is internal, it is reachable only from
    /// within this assembly.
    /// </summary>
    internal static class CMethod
    {
        /// <summary>
        /// The setting struct goes by ref, so the native side receives a pointer to the caller's
        /// CShellSetting and any field it writes is visible after return. The outcome arrives in a
        /// CMeshWithResult struct rather than a bare handle.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern CMeshWithResult Talmero_GenerateShell(nint mesh_ptr, ref CShellSetting option, ProgressCallback callBack);

        /// <summary>
        /// Unlike the shell and base generators, this returns a bare nint and takes its options as
        /// separate scalars instead of a setting struct. thickness and cellSize are
        /// single-precision floats.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern nint Talmero_GenerateThick(nint mesh_ptr, float thickness, float cellSize, bool decimate, ProgressCallback callBack);

        /// <summary>
        /// Same shape as Talmero_GenerateShell, with a CBaseSetting passed by reference.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern CMeshWithResult Talmero_GenerateBase(nint mesh_ptr, ref CBaseSetting option, ProgressCallback callBack);

        /// <summary>
        /// Works on the mesh behind mesh_ptr and reports through an int whose values are defined
        /// natively.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int Talmero_MeshClean(nint mesh_ptr, ProgressCallback callBack);

        /// <summary>
        /// Takes a second mesh handle for the blockout plus a CUnionBlockoutSetting by reference,
        /// and returns a CMeshWithResult like the generators above.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern CMeshWithResult Talmero_MeshUnionWithBlockout(nint mesh_ptr, nint blockout_ptr, ref CUnionBlockoutSetting option, ProgressCallback callBack);

        /// <summary>
        /// Settings go by ref as with the generators, but the result is a plain int rather than a
        /// CMeshWithResult.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int Talmero_MeshRemesh(nint mesh_ptr, ref CRemeshSetting option, ProgressCallback callBack);

        /// <summary>
        /// iter crosses as a 32-bit int and factor as a 64-bit double. The void return means any
        /// effect is visible only in the mesh behind mesh_ptr.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Talmero_MeshRelax(nint mesh_ptr, int iter, double factor, ProgressCallback callBack);

        /// <summary>
        /// The fixedVerts wrapper is a struct passed by value, not a managed array, so the memory
        /// it describes must stay valid until the call returns.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Talmero_MeshRelaxWithFixed(nint mesh_ptr, int iter, double factor, TalmeroNativeArrayWrapper<VertId> fixedVerts, ProgressCallback callBack);

        /// <summary>
        /// Same signature as Talmero_MeshRelaxWithFixed; only the native function chosen decides
        /// how the VertId list is used.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Talmero_MeshRelaxWithTarget(nint mesh_ptr, int iter, double factor, TalmeroNativeArrayWrapper<VertId> targetVerts, ProgressCallback callBack);

        /// <summary>
        /// he is a half-edge index passed as a plain int rather than a typed id, so the signature
        /// cannot tell it apart from an edge index. Talmero_HoleFillWithEdge below is the
        /// edge-indexed counterpart.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int Talmero_HoleFillWithHEdge(nint mesh_ptr, int he, int fillMode, int fillMetric, ProgressCallback callBack);

        /// <summary>
        /// Edge-indexed counterpart of Talmero_HoleFillWithHEdge. fillMode and fillMetric are ints
        /// whose meanings are defined natively.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int Talmero_HoleFillWithEdge(nint mesh_ptr, int eid, int fillMode, int fillMetric, ProgressCallback callBack);
        /// <summary>
        /// This attribute binds to the Talmero_StitchHoleFillWithEdge declaration below. C#
        /// attributes skip blank lines, so the gap does not detach it.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]

        internal static extern int Talmero_StitchHoleFillWithEdge(nint mesh_ptr, int e1, int e2, int fillMode, int fillMetric, ProgressCallback callBack);

        /// <summary>
        /// Half-edge form of the stitch call declared just above. It takes two half-edge indices,
        /// where that call takes two edge indices.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int Talmero_StitchHoleFillWithHEdge(nint mesh_ptr, int he1, int he2, int fillMode, int fillMetric, ProgressCallback callBack);

        /// <summary>
        /// mode and count are plain ints interpreted natively. The two integers of the returned
        /// Vector2i come back in a struct passed by value.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Vector2i Talmero_MeshDecimation(nint mesh_ptr, int mode, int count, bool bdTouch, bool bdNearyByTouch, ProgressCallback callback);


        /// <summary>
        /// booleanMode selects the operation as an int. Both inputs are mesh handles, and the
        /// output is packed into a CMeshWithResult.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern CMeshWithResult Talmero_MeshBoolean(nint meshA_ptr, nint meshB_ptr, int booleanMode, ProgressCallback callback);

        /// <summary>
        /// Returns nothing, so the offset is applied to the mesh behind mesh_ptr itself.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Talmero_MeshSimpleOffset(nint mesh_ptr, float offsetDist, ProgressCallback callback);

        /// <summary>
        /// Takes no progress callback. dstMesh_ptr comes first and srcMesh_ptr second, so swapping
        /// them appends in the opposite direction. merge is passed through to the native side.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern CMeshAppendResult Talmero_MeshAppend(nint dstMesh_ptr, nint srcMesh_ptr, bool merge);

        /// <summary>
        /// The returned TalmeroNativeArray points to memory allocated on the native side, which the
        /// caller must release through this library.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern TalmeroNativeArray<Vector3d> Talmero_MeshFindGeodesicShooting(nint mesh_ptr, int faceId, Vector3d startPos, Vector3d dir, double length);

        /// <summary>
        /// Returns a two-dimensional TalmeroVectorArray2D of Vector3d by value and takes no
        /// progress callback.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern TalmeroVectorArray2D<Vector3d> Talmero_MeshIntersectionLoops(nint meshA_ptr, nint meshB_ptr);

        /// <summary>
        /// Matches Talmero_MeshIntersectionLoops plus a Matrix4x4d passed by value, so the
        /// marshaler copies the whole matrix into the call.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern TalmeroVectorArray2D<Vector3d> Talmero_MeshIntersectionLoopsWithTrs(nint meshA_ptr, nint meshB_ptr, Matrix4x4d b2aMatrix);

        /// <summary>
        /// Returns a new handle that owns its own copy, so it needs its own Talmero_MeshDestroy
        /// call, separate from the source mesh.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern nint Talmero_MeshDeepCopy(nint mesh_ptr);

        /// <summary>
        /// After this returns, the handle must not be used again. Path, deformation, engraving and
        /// brushing handles have their own destroy calls and are not released through this one.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal static extern bool Talmero_MeshDestroy(nint mesh_ptr);

        /// <summary>
        /// Takes no input and returns a mesh handle that later calls such as Talmero_MeshAppend can
        /// take as their destination.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern nint Talmero_CreateEmptyMesh();

        /// <summary>
        /// The eight Talmero_CreateMesh variants differ only in the CMeshGenerationDataType struct
        /// they take by value. The caller picks the one whose struct matches the data at hand, and
        /// each returns a mesh handle.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern nint Talmero_CreateMesh1(CMeshGenerationDataType1 data);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern nint Talmero_CreateMesh2(CMeshGenerationDataType2 data);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern nint Talmero_CreateMesh3(CMeshGenerationDataType3 data);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern nint Talmero_CreateMesh4(CMeshGenerationDataType4 data);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern nint Talmero_CreateMesh5(CMeshGenerationDataType5 data);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern nint Talmero_CreateMesh6(CMeshGenerationDataType6 data);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern nint Talmero_CreateMesh7(CMeshGenerationDataType7 data);

        /// <summary>
        /// Last of the numbered creation variants. Like the others, its whole data struct is copied
        /// into the call.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern nint Talmero_CreateMesh8(CMeshGenerationDataType8 data);

        /// <summary>
        /// Takes a source mesh handle and a FaceId wrapper passed by value, and returns an nint
        /// mesh handle.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern nint Talmero_CreateMeshWithFaces(nint mesh_ptr, TalmeroNativeArrayWrapper<FaceId> faces);

        /// <summary>
        /// Returns a CMeshExtractionDataType struct by value, the outbound counterpart to the
        /// CreateMesh structs that carry data in.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern CMeshExtractionDataType Talmero_ExtractMeshData(nint mesh_ptr);

        /// <summary>
        /// Element count and element size are passed separately, so the byte total is computed on
        /// the native side. Memory from here must go back through Talmero_ArrayDestroy, not
        /// Marshal.FreeHGlobal.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern nint Talmero_ArrayAllocate(int size, int typeSize);

        /// <summary>
        /// Argument order is source first, then destination, the reverse of C memcpy. It takes the
        /// same count and element-size pair as Talmero_ArrayAllocate, so copying 10 four-byte ints
        /// means size 10 and typeSize 4, which is 40 bytes.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Talmero_MemCpy(nint src, nint dst, int size, int typeSize);

        /// <summary>
        /// Accepts only the raw pointer, so neither that pointer nor any wrapper built on it may be
        /// used afterwards.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Talmero_ArrayDestroy(nint ptr);

        /// <summary>
        /// The struct handed over is a by-value copy, so it must describe the same buffer that a
        /// native call returned.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Talmero_ReleaseVectorArrayOutput(TalmeroVectorArray<byte> array);

        /// <summary>
        /// The path crosses as a byte array, which the marshaler pins and passes as a pointer to
        /// its first element. The caller must produce whatever encoding and terminator the native
        /// reader expects.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern nint Talmero_ReadMesh(byte[] path);

        /// <summary>
        /// Format-specific reader using the same byte-array path convention as Talmero_ReadMesh.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern nint Talmero_ReadSTL(byte[] path);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern nint Talmero_ReadVTM(byte[] path);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern nint Talmero_ReadPLY(byte[] path);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern nint Talmero_ReadOBJ(byte[] path);

        /// <summary>
        /// overwrite is forwarded to the native writer, and the one-byte return reports whether
        /// writing succeeded.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal static extern bool Talmero_WriteMesh(nint mesh_ptr, byte[] path, bool overwrite);

        /// <summary>
        /// Same path and overwrite convention as Talmero_WriteMesh, for STL output.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal static extern bool Talmero_WriteSTL(nint mesh_ptr, byte[] path, bool overwrite);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal static extern bool Talmero_WriteVTM(nint mesh_ptr, byte[] path, bool overwrite);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal static extern bool Talmero_WritePLY(nint mesh_ptr, byte[] path, bool overwrite);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal static extern bool Talmero_WriteOBJ(nint mesh_ptr, byte[] path, bool overwrite);

        /// <summary>
        /// The delegate becomes a native function pointer. If the native side keeps it after this
        /// call returns, the managed delegate must stay referenced for as long as logging can fire,
        /// or the garbage collector may reclaim it.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Talmero_SetInterceptLogCallback(LogCallback callback);

        /// <summary>
        /// The same delegate-lifetime rule applies here as for Talmero_SetInterceptLogCallback.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Talmero_SetSecondOutputLogCallback(LogCallback callback);

        /// <summary>
        /// A single switch with no handle, so it applies library-wide rather than to one mesh.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Talmero_SetLogging(bool enable);




        /// <summary>
        /// Creates a stateful path object tied to mesh_ptr. Set the start and end or the points,
        /// then ComputePath, then GetPathPoints. Free it with Talmero_DestroyCMeshGeodesicPath.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern nint Talmero_CreateCMeshGeodesicPath(nint mesh_ptr);

        /// <summary>
        /// Releases only the path object, not the mesh it was created from.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Talmero_DestroyCMeshGeodesicPath(nint handle);

        /// <summary>
        /// Both MeshFacePoint structs go by value, and the one-byte result reports whether the
        /// native side accepted them.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal static extern bool Talmero_CMeshGeodesicPath_SetStartEnd(nint handle, MeshFacePoint start, MeshFacePoint end);

        /// <summary>
        /// Alternative to SetStartEnd that takes a whole sequence of MeshFacePoint through a
        /// wrapper passed by value.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal static extern bool Talmero_CMeshGeodesicPath_SetPoints(nint handle, TalmeroNativeArrayWrapper<MeshFacePoint> paths);

        /// <summary>
        /// These flag setters return nothing, so an unsupported value gives no signal here.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Talmero_CMeshGeodesicPath_SetExcludeStart(nint handle, bool set);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Talmero_CMeshGeodesicPath_SetExcludeEnd(nint handle, bool set);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Talmero_CMeshGeodesicPath_SetLoop(nint handle, bool set);

        /// <summary>
        /// iter is a plain int count passed straight through.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Talmero_CMeshGeodesicPath_SetReduceIter(nint handle, int iter);

        /// <summary>
        /// method selects a path-finding strategy by int, with values defined natively.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Talmero_CMeshGeodesicPath_SetPathFindMethod(nint handle, int method);

        /// <summary>
        /// Meant to be read after Talmero_CMeshGeodesicPath_ComputePath has returned true. The
        /// points come back in a TalmeroNativeArray struct returned by value.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern TalmeroNativeArray<Vector3d> Talmero_CMeshGeodesicPath_GetPathPoints(nint handle);

        /// <summary>
        /// The one-byte result tells whether the path could be computed from the points set
        /// earlier.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal static extern bool Talmero_CMeshGeodesicPath_ComputePath(nint handle);

        /// <summary>
        /// closeHole is forwarded natively. The result is an nint mesh handle, distinct from the
        /// path handle.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern nint Talmero_CMeshGeodesicPath_GetInsideCuttingMesh(nint handle, bool closeHole);

        /// <summary>
        /// Mirror of the inside variant, taking the same closeHole flag.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern nint Talmero_CMeshGeodesicPath_GetOutsideCuttingMesh(nint handle, bool closeHole);





        /// <summary>
        /// Deformation handle. Destroy it with Talmero_DestroyCMeshDeformation, not
        /// Talmero_MeshDestroy.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern nint Talmero_CreateCMeshDeformation(nint mesh_handle);

        /// <summary>
        /// Releases only the deformation object; the mesh handle passed at creation is not freed
        /// here.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Talmero_DestroyCMeshDeformation(nint handle);

        /// <summary>
        /// Precompute, PrepareMesh and UpdateMesh each report success as a one-byte bool, so a
        /// false from any of them can be checked before the next step.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal static extern bool Talmero_CMeshDeformation_Precompute(nint handle);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal static extern bool Talmero_CMeshDeformation_PrepareMesh(nint handle);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal static extern bool Talmero_CMeshDeformation_UpdateMesh(nint handle);

        /// <summary>
        /// Float variant; Talmero_CMeshDeformation_UpdateVerticesD below takes the same data as
        /// doubles.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal static extern bool Talmero_CMeshDeformation_UpdateVerticesF(nint handle, TalmeroNativeArrayWrapper<Vector3f> vertices);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal static extern bool Talmero_CMeshDeformation_UpdateVerticesD(nint handle, TalmeroNativeArrayWrapper<Vector3d> vertices);

        /// <summary>
        /// Returns nothing, so there is no success flag to check.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Talmero_CMeshDeformation_ResetPosition(nint handle);

        /// <summary>
        /// Sets which vertices act as controls, by VertId, through a wrapper passed by value.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal static extern bool Talmero_CMeshDeformation_SetControlVertexIndex(nint handle, TalmeroNativeArrayWrapper<VertId> vertexIndices);

        /// <summary>
        /// The Move and Position setters take the same Vector3d wrapper type; which meaning applies
        /// is decided by the function called, not by the data.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal static extern bool Talmero_CMeshDeformation_SetControlVertexMove(nint handle, TalmeroNativeArrayWrapper<Vector3d> vertexPositions);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal static extern bool Talmero_CMeshDeformation_SetControlVertexPosition(nint handle, TalmeroNativeArrayWrapper<Vector3d> vertexPositions);


        /// <summary>
        /// Query only; Talmero_CMeshDeformation_SetIgnoreDegenerateFaces below changes how such
        /// faces are treated.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal static extern bool Talmero_CMeshDeformation_HasDegenerateFaces(nint handle);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Talmero_CMeshDeformation_SetIgnoreDegenerateFaces(nint handle, bool ignore);



        /// <summary>
        /// Engraving handle, released with Talmero_DestroyCMeshEngraveText.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern nint Talmero_CreateCMeshEngraveText(nint mesh_handle);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Talmero_DestroyCMeshEngraveText(nint handle);

        /// <summary>
        /// Rebinds an existing engraving handle to another mesh handle and reports success as a
        /// bool.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal static extern bool Talmero_CMeshEngraveText_SetMesh(nint handle, nint mesh_handle);

        /// <summary>
        /// Takes a Ray3d and a separate right-axis Vector3d, both by value.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Talmero_CMeshEngraveText_SetRay(nint handle, Ray3d ray, Vector3d rightAxis);

        /// <summary>
        /// Text crosses as a byte array, following the same convention as file paths.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Talmero_CMeshEngraveText_SetText(nint handle, byte[] text);

        /// <summary>
        /// Size, thickness, depth and penetration are doubles, and placement mode is an int; none
        /// of these setters return a status.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Talmero_CMeshEngraveText_SetSize(nint handle, double size);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Talmero_CMeshEngraveText_SetThickness(nint handle, double thick);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Talmero_CMeshEngraveText_SetDepth(nint handle, double depth);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Talmero_CMeshEngraveText_SetPlacementMode(nint handle, int mode);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Talmero_CMeshEngraveText_SetMaxPenetration(nint handle, double penetration);

        /// <summary>
        /// The font path is a byte array, like other paths. The void return gives no load result.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Talmero_CMeshEngraveText_LoadFont(nint handle, byte[] fontPath);

        /// <summary>
        /// Takes a ProgressCallback like the long mesh operations and reports success as a one-byte
        /// bool.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal static extern bool Talmero_CMeshEngraveText_UpdateMesh(nint handle, ProgressCallback cb);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Talmero_CMeshEngraveText_ClearPoints(nint handle);

        /// <summary>
        /// Uses MLMeshFacePoint, a different type from the MeshFacePoint the geodesic path takes,
        /// so values from one cannot be passed to the other without conversion.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Talmero_CMeshEngraveText_SetStartEndPoints(nint handle, MLMeshFacePoint start, MLMeshFacePoint end);



        /// <summary>
        /// Returns the start point as an MLMeshFacePoint struct by value.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern MLMeshFacePoint Talmero_CMeshEngraveText_GetStartPoint(nint handle);
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern MLMeshFacePoint Talmero_CMeshEngraveText_GetEndPoint(nint handle);
        /// <summary>
        /// Each mesh getter here returns an nint handle.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern nint Talmero_CMeshEngraveText_GetEngravedMesh(nint handle);
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern nint Talmero_CMeshEngraveText_GetTextMesh(nint handle);

        /// <summary>
        /// index is a plain int chosen by the caller.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern nint Talmero_CMeshEngraveText_GetTextMeshByIndex(nint handle, int index);

        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern nint Talmero_CMeshEngraveText_GetHitTextMesh(nint handle);





        /// <summary>
        /// Brushing handle. Free it with Talmero_DestroyCMeshBrushing.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern nint Talmero_CreateCMeshBrushing(nint mesh_handle);
        /// <summary>
        /// Releases only the brushing object.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Talmero_DestroyCMeshBrushing(nint handle);
        /// <summary>
        /// The ray is passed by value on each call.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Talmero_CMeshBrushing_SetRay(nint handle, Ray3d ray);
        /// <summary>
        /// Radius, power and mode setters pair with the getters below, which read the same values
        /// back.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Talmero_CMeshBrushing_SetBrushRadius(nint handle, double radius);
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Talmero_CMeshBrushing_SetBrushPower(nint handle, double power);
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Talmero_CMeshBrushing_SetBrushMode(nint handle, CBrushMode mode);

        /// <summary>
        /// Returns the current radius as a double.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern double Talmero_CMeshBrushing_GetBrushRadius(nint handle);
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern double Talmero_CMeshBrushing_GetBrushPower(nint handle);
        /// <summary>
        /// CBrushMode crosses as its underlying integer value.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern CBrushMode Talmero_CMeshBrushing_GetBrushMode(nint handle);

        /// <summary>
        /// The only brushing call reporting a result, as a one-byte bool.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal static extern bool Talmero_CMeshBrushing_RunBrush(nint handle);
        /// <summary>
        /// Start and stop return nothing, so neither reports failure.
        /// </summary>
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Talmero_CMeshBrushing_StartBrush(nint handle);
        [DllImport("CMesh.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void Talmero_CMeshBrushing_StopBrush(nint handle);




    }
}
