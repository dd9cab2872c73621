using System;
using System.Runtime.InteropServices;

using Talmero.Core;

namespace Talmero.CMesh
{
    /// <summary>
    /// Progress from the native engine, 0..1. May be null where a native call takes it.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ProgressCallback(float value);

    /// <summary>
    /// A log line from the native engine.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void LogCallback(int level, CString str);

    /// <summary>
    /// A native string: pointer, byte length, and encoding (0 default, 1 UTF-8).
    /// </summary>
    public struct CString
    {
        public IntPtr str;
        public int length;
        public int encoding;
    }

    /// <summary>
    /// Native mirror of SplitEdgeInfo, with the leading one-byte success flag of its siblings.
    /// </summary>
    public struct CSplitEdgeInfo
    {
        [MarshalAs(UnmanagedType.I1)]
        public bool success;
        public FaceId oldT1, oldT2, newT1, newT2;
        public EdgeId eas, ebs, ecs, eds;
        public VertId newV;
    }

    /// <summary>
    /// Native mirror of ShellOption: flags and the mode as ints.
    /// </summary>
    public struct CShellSetting
    {
        public float innerGap;
        public float thickness;
        public float innerCellSize;
        public float outerCellSize;
        public int cellSizeAuto;
        public int smoothCount;
        public float smoothRate;
        public float chamferSize;
        public int shellMode;
    }

    /// <summary>
    /// Native mirror of UnionBlockoutOption.
    /// </summary>
    public struct CUnionBlockoutSetting
    {
        public Vector3d searchDir;
        public int smoothIteration;
        public double smoothFactor;
        public int smoothExpandRing;
        public int maxRetry;
        public double retryOffset;
    }

    /// <summary>
    /// Settings of the native remesh, which no caller reaches (MeshAPI.MeshRemesh refuses every
    /// mesh), so it carries no fields.
    /// </summary>
    public struct CRemeshSetting
    {
    }

    /// <summary>
    /// The watertight model and the flags of its faces after division.
    /// </summary>
    public struct CWaterTightDentalModelResult
    {
        public IntPtr resultMesh;
        public TalmeroNativeArray<int> dividedFaceFlags;
    }

    /// <summary>
    /// A native raycast hit. hitBackFace is 1 when the back of the face was hit.
    /// </summary>
    public struct CRaycastHit
    {
        public double hitDistance;
        public Vector3d hitPoint;
        public int hitFaceIndex;
        public Vector3d hitBarycentric;
        public Vector3d hitNormal;
        public int hitBackFace;
    }
}
