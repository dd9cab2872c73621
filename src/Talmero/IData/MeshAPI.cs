/*
 * Static entry points that route mesh operations on the IMesh abstraction to the CMesh native
 * layer. Most operations first test the concrete type of the incoming mesh. A DMeshData, or any
 * type other than CMeshData, raises NotSupportedException. A CMeshData is unwrapped, usually
 * through its Mesh property, and handed to CMeshFunctions, CMeshGeneration or CMeshEdit.
 * Operations that build a new native mesh wrap it in a fresh CMeshData, and a null native result
 * becomes a null return. Initialize with the default MeshType sets up native array functions
 * through NativeArrayHelper, and the log methods pass the log switch and callbacks on to
 * Interface.
 */
using Talmero.Core;
using Talmero.CMesh;
using System;
using System.Collections.Generic;

namespace Talmero.IData
{
    public static class MeshAPI
    {
        /// <summary>
        /// Only MeshType.CMesh, the default, triggers setup. Any other value returns without doing
        /// anything and without raising an error.
        /// </summary>
        public static void Initialize(MeshType meshType = MeshType.CMesh)
        {
            if(meshType == MeshType.CMesh)
            {
                InitializeCMesh();
            }
        }

        /// <summary>
        /// Forwards the flag unchanged to Interface. No logging state is kept in this class.
        /// </summary>
        public static void SetNativeLogEnable(bool enable)
        {
            Interface.SetNativeLogEnable(enable);
        }

        /// <summary>
        /// Passes the callback straight to Interface.InterceptLogCallback, with no null check or
        /// wrapping here.
        /// </summary>
        public static void InterceptEngineCallback(TalmeroLogCallback callback)
        {
            Interface.InterceptLogCallback(callback);
        }

        /// <summary>
        /// Passes the callback straight to Interface.RegisterLogCallback, with no null check or
        /// wrapping here.
        /// </summary>
        public static void RegisterEngineCallback(TalmeroLogCallback callback)
        {
            Interface.RegisterLogCallback(callback);
        }

        /// <summary>
        /// Reached only through Initialize with MeshType.CMesh. Its single step is
        /// NativeArrayHelper.SetNativeFunction.
        /// </summary>
        private static void InitializeCMesh()
        {
            NativeArrayHelper.SetNativeFunction();
        }


        public static void MeshRemesh(IMesh mesh, RemeshOption option, IProgress<float> progress = null)
        {
            if (mesh as DMeshData != null)
            {
                throw new System.NotSupportedException("Mesh type not supported");
            }
            else
            {
                throw new System.NotSupportedException("Mesh type not supported");

            }
        }

        /// <summary>
        /// DMeshData is tested first and rejected, then CMeshData is tested. Anything else falls to
        /// the last branch, and so does null, because both as casts give null. A null mesh
        /// therefore raises NotSupportedException, not ArgumentNullException, and the same holds
        /// for the other methods here that use this pattern.
        /// </summary>
        public static void CleanMesh(IMesh mesh, CleanMeshOption option, IProgress<float> progress = null)
        {
            if (mesh as DMeshData != null)
            {
                throw new System.NotSupportedException("Mesh type not supported");
            }
            else if(mesh as CMeshData != null)
            {
                var cmesh = mesh as CMeshData;
                // The CMeshData wrapper itself is handed to MeshClean, not its Mesh property;
                // progress is forwarded as given.
                CMeshFunctions.MeshClean(cmesh, progress);
            }
            else
            {
                throw new System.NotSupportedException("Mesh type not supported");

            }
        }

        /// <summary>
        /// 模型孔洞修复接口
        /// </summary>
        public static bool FillHole(IMesh mesh, HEdgeId he, FillHoleMode mode, FillHoleMetric metric, IProgress<float> progress = null)
        {
            // mode and metric cross to the native call as their integer enum values, and the
            // native bool result is returned unchanged. This half-edge overload passes the
            // CMeshData wrapper itself, while the EdgeId overload below passes its Mesh.
            if (mesh as DMeshData != null)
            {
                throw new System.NotSupportedException("Mesh type not supported");
            }
            else if (mesh as CMeshData != null)
            {
                return CMeshFunctions.FillHole((mesh as CMeshData), he, (int)mode, (int)metric, progress);
            }
            else
            {
                throw new System.NotSupportedException("Mesh type not supported");

            }
        }

        /// <summary>
        /// Same dispatch as the half-edge overload, but the start is identified by an EdgeId and
        /// the unwrapped native Mesh is passed.
        /// </summary>
        public static bool FillHole(IMesh mesh, EdgeId eid, FillHoleMode mode, FillHoleMetric metric, IProgress<float> progress = null)
        {
            if (mesh as DMeshData != null)
            {
                throw new System.NotSupportedException("Mesh type not supported");
            }
            else if(mesh as CMeshData != null)
            {
                return CMeshFunctions.FillHole((mesh as CMeshData).Mesh, eid, (int)mode, (int)metric, progress);
            }
            else
            {
                throw new System.NotSupportedException("Mesh type not supported");

            }
        }

        /// <summary>
        /// Forwards both half-edges, with mode and metric cast to int as in FillHole, to
        /// CMeshFunctions.StitchTwoHole, and returns its bool result unchanged.
        /// </summary>
        public static bool StitchTwoHole(IMesh mesh, HEdgeId he1, HEdgeId he2, FillHoleMode mode, FillHoleMetric metric, IProgress<float> progress = null)
        {
            if (mesh as DMeshData != null)
            {
                throw new System.NotSupportedException("Mesh type not supported");
            }
            else if (mesh as CMeshData != null)
            {
                return CMeshFunctions.StitchTwoHole((mesh as CMeshData).Mesh, he1, he2, (int)mode, (int)metric, progress);
            }
            else
            {
                throw new System.NotSupportedException("Mesh type not supported");

            }
        }

        /// <summary>
        /// EdgeId counterpart of the overload above, with the same type checks, casts and return
        /// value.
        /// </summary>
        public static bool StitchTwoHole(IMesh mesh, EdgeId eid1, EdgeId eid2, FillHoleMode mode, FillHoleMetric metric, IProgress<float> progress = null)
        {
            if (mesh as DMeshData != null)
            {
                throw new System.NotSupportedException("Mesh type not supported");
            }
            else if (mesh as CMeshData != null)
            {
                return CMeshFunctions.StitchTwoHole((mesh as CMeshData).Mesh, eid1, eid2, (int)mode, (int)metric, progress);
            }
            else
            {
                throw new System.NotSupportedException("Mesh type not supported");

            }
        }


        /// <summary>
        /// Builds a new mesh rather than returning the input: the native result is optionally
        /// compacted and then wrapped in a fresh CMeshData.
        /// </summary>
        public static IMesh GenerateShell(IMesh mesh, ShellOption option, IProgress<float> progress = null)
        {
            if (mesh as DMeshData != null)
            {
                throw new System.NotSupportedException("Mesh type not supported");
            }
            else if (mesh as CMeshData != null)
            {
                var cmesh = (mesh as CMeshData).Mesh;
                // Copies ShellOption into the native setting. cellSizeAuto becomes 1 or 0,
                // smoothFactor feeds smoothRate, and shellMode crosses as its integer value. For
                // example, cellSizeAuto true and a shellMode whose value is 2 give cellSizeAuto =
                // 1 and shellMode = 2; the remaining fields copy across unchanged.
                var cshellSetting = new CShellSetting()
                {
                    innerGap = option.innerGap,
                    thickness = option.thickness,
                    innerCellSize = option.innerCellSize,
                    outerCellSize = option.outerCellSize,
                    cellSizeAuto = option.cellSizeAuto ? 1 : 0,
                    smoothCount = option.smoothCount,
                    smoothRate = option.smoothFactor,
                    chamferSize = option.chamferSize,
                    shellMode = (int)option.shellMode,
                };
                var b = CMeshFunctions.GenerateShell(cmesh, cshellSetting, progress);
                // A null native result returns null at once, skipping both compaction and
                // wrapping.
                if (b == null)
                {
                    return null;
                }
                // With pack set, the new native mesh is compacted before it is wrapped, so the
                // caller receives it already compacted.
                if (option.pack)
                {
                    CMeshEdit.Compact(b);
                }
                return new CMeshData(b);
            }
            else
            {
                throw new System.NotSupportedException("Mesh type not supported");

            }
        }

        /// <summary>
        /// Unlike GenerateShell, there is no option mapping and no compaction step. thickness,
        /// cellSize, decimate and progress pass straight to CMeshFunctions.GenerateThick, and a
        /// non-null result is wrapped as a new CMeshData.
        /// </summary>
        public static IMesh GenerateThick(IMesh mesh, float thickness, float cellSize, bool decimate, IProgress<float> progress = null)
        {
            if (mesh as DMeshData != null)
            {
                throw new System.NotSupportedException("Mesh type not supported");
            }
            else if(mesh as CMeshData != null)
            {
                var cmesh = (mesh as CMeshData).Mesh;
                var newMesh = CMeshFunctions.GenerateThick(cmesh, thickness, cellSize, decimate, progress);
                if (newMesh == null)
                {
                    return null;
                }
                return new CMeshData(newMesh);

            }
            else
            {
                throw new System.NotSupportedException("Mesh type not supported");

            }
        }

        /// <summary>
        /// Checks run in a fixed order: null, then mismatched types, then non-CMesh. For example, a
        /// CMesh paired with a mesh of another type raises ArgumentException, not
        /// NotSupportedException. Only two CMesh meshes reach the native Boolean, with booleanType
        /// cast to int.
        /// </summary>
        public static IMesh BooleanOperation(IMesh mesh1, IMesh mesh2, BooleanMode booleanType, IProgress<float> progress = null)
        {

            // check null and type
            if (mesh1 == null || mesh2 == null)
            {
                throw new ArgumentNullException("Mesh cannot be null");
            }
            if (mesh1.MeshType != mesh2.MeshType)
            {
                throw new ArgumentException("Meshes must be of the same type for Boolean Operation.");
            }
            if (mesh1.MeshType != MeshType.CMesh || mesh2.MeshType != MeshType.CMesh)
            {
                throw new NotSupportedException("Only CMesh type is supported for Boolean Operation.");
            }

            // Acceptance is decided by the MeshType property checks above, not by these casts.
            var cmesh1 = (mesh1 as CMeshData).Mesh;
            var cmesh2 = (mesh2 as CMeshData).Mesh;
            var result = CMeshFunctions.Boolean(cmesh1, cmesh2, (int)booleanType, progress);
            // A null native result is returned as null rather than wrapped.
            if (result == null)
            {
                return null;
            }
            return new CMeshData(result);
        }

        /// <summary>
        /// Rejects null with ArgumentNullException and non-CMesh meshes by their MeshType property.
        /// The offset then runs on the native mesh with null passed for progress, so there is no
        /// progress reporting.
        /// </summary>
        public static void SimpleOffset(IMesh mesh, float offset)
        {
            if (mesh == null)
            {
                throw new ArgumentNullException(nameof(mesh), "Mesh cannot be null.");
            }
            if (mesh.MeshType != MeshType.CMesh)
            {
                throw new NotSupportedException("Only CMesh type is supported for Simple Offset.");
            }
            var cmesh = (mesh as CMeshData).Mesh;
            CMeshFunctions.SimpleOffset(cmesh, offset, null);
        }


        /// <summary>
        /// mode crosses as int, while count, touchBd and touchBdBearby pass unchanged. The returned
        /// Vector2i comes straight from CMeshFunctions.Decimation.
        /// </summary>
        public static Vector2i DecimationMesh(IMesh mesh, DecimationMode mode, int count, bool touchBd, bool touchBdBearby, IProgress<float> progress = null)
        {
            if (mesh as DMeshData != null)
            {
                throw new System.NotSupportedException("Mesh type not supported");
            }
            else if(mesh as CMeshData != null)
            {
                var cmesh = (mesh as CMeshData).Mesh;
                return CMeshFunctions.Decimation(cmesh, (int)mode, count, touchBd, touchBdBearby, progress);
            }
            else
            {
                throw new System.NotSupportedException("Mesh type not supported");

            }
        }

        /// <summary>
        /// Smooths with no fixed vertices, passing iter and factor through. The two overloads below
        /// add a set of fixed vertices, given as an array or as a list.
        /// </summary>
        public static void SmoothMesh(IMesh mesh, int iter, double factor)
        {
            if (mesh as DMeshData != null)
            {
                throw new System.NotSupportedException("Mesh type not supported");
            }
            else if(mesh as CMeshData != null)
            {
                var cmesh = (mesh as CMeshData).Mesh;
                CMeshFunctions.SmoothMesh(cmesh, iter, factor);
            }
            else
            {
                throw new System.NotSupportedException("Mesh type not supported");

            }
        }

        /// <summary>
        /// fixedVerts is forwarded unchanged to the native smoother together with iter and factor.
        /// </summary>
        public static void SmoothMesh(IMesh mesh, int iter, double factor, VertId[] fixedVerts)
        {
            if (mesh as DMeshData != null)
            {
                throw new System.NotSupportedException("Mesh type not supported");
            }
            else if(mesh as CMeshData != null)
            {
                var cmesh = (mesh as CMeshData).Mesh;
                CMeshFunctions.SmoothMesh(cmesh, iter, factor, fixedVerts);
            }
            else
            {
                throw new System.NotSupportedException("Mesh type not supported");

            }
        }

        /// <summary>
        /// List form of the fixed-vertex overload, with the same dispatch.
        /// </summary>
        public static void SmoothMesh(IMesh mesh, int iter, double factor,List<VertId> fixedVerts)
        {
            if (mesh as DMeshData != null)
            {
                throw new System.NotSupportedException("Mesh type not supported");
            }
            else if(mesh as CMeshData != null)
            {
                var cmesh = (mesh as CMeshData).Mesh;
                CMeshFunctions.SmoothMesh(cmesh, iter, factor, fixedVerts);
            }
            else
            {
                throw new System.NotSupportedException("Mesh type not supported");

            }
        }

        /// <summary>
        /// 给定空间一点和方向，求解在mesh上面的gedoseic path, 需要是cmesh
        /// </summary>
        public static Vector3d[] FindGeodesicShootingPath(IMesh mesh, Vector3d pos, Vector3d dir, double length)
        {
            // The starting point is found by projecting pos onto the mesh with a MeshProjection.
            // The shot then starts from the hit face id and hit position, while dir and length
            // pass through unchanged. So pos itself need not lie on the surface.
            if (mesh as DMeshData != null)
            {
                throw new System.NotSupportedException("Mesh type not supported");
            }
            else if (mesh as CMeshData != null)
            {
                var cmesh = (mesh as CMeshData).Mesh;
                // The projection is built from the IMesh afresh on every call, and nothing is
                // cached between calls.
                var projection = new MeshProjection(mesh);
                var hit = projection.ProjectToTriangle(pos);
                return CMeshFunctions.MeshGeodesicShootingPath(cmesh, hit.id, hit.position, dir, length);
            }
            else
            {
                throw new System.NotSupportedException("Mesh type not supported");
            }
        }

        /// <summary>
        /// 从一个三角形面片和局部坐标出发，寻找一个geodosic path
        /// </summary>
        public static Vector3d[] FindGeodesicShootingPath(IMesh mesh, FaceId fid, Vector3d pos, Vector3d dir, double length)
        {
            // Skips projection: fid and pos are used directly as the start, so pos is taken as
            // already lying on face fid.
            if (mesh as DMeshData != null)
            {
                throw new System.NotSupportedException("Mesh type not supported");
            }
            else if(mesh as CMeshData != null)
            {
                var cmesh = (mesh as CMeshData).Mesh;
                return CMeshFunctions.MeshGeodesicShootingPath(cmesh, fid, pos, dir, length);
            }
            else
            {
                throw new System.NotSupportedException("Mesh type not supported");
            }
        }

        /// <summary>
        /// A null input raises NullReferenceException explicitly. A non-CMeshData input gives a
        /// null Mesh through ?. and is then rejected with NotSupportedException. mat is passed
        /// unchanged to MeshIntersectionContours.
        /// </summary>
        public static List<Vector3d[]> FindIntersectionContours(IMesh mesh1, IMesh mesh2, Matrix4x4d mat)
        {
            if (mesh1 == null || mesh2 == null)
            {
                throw new System.NullReferenceException("Mesh cannot be null");
            }
            var cmesh1 = (mesh1 as CMeshData)?.Mesh;
            var cmesh2 = (mesh2 as CMeshData)?.Mesh;  
            if (cmesh1 == null || cmesh2 == null)
            {
                throw new System.NotSupportedException("Only CMesh type is supported for Intersection Contours.");
            }
            return CMeshFunctions.MeshIntersectionContours(cmesh1, cmesh2, mat);

        }

        /// <summary>
        /// Same null and type checks as the overload above, but calls the native contour search
        /// without a matrix.
        /// </summary>
        public static List<Vector3d[]> FindIntersectionContours(IMesh mesh1, IMesh mesh2)
        {
            if (mesh1 == null || mesh2 == null)
            {
                throw new System.NullReferenceException("Mesh cannot be null");
            }
            var cmesh1 = (mesh1 as CMeshData)?.Mesh;
            var cmesh2 = (mesh2 as CMeshData)?.Mesh;
            if (cmesh1 == null || cmesh2 == null)
            {
                throw new System.NotSupportedException("Only CMesh type is supported for Intersection Contours.");
            }
            return CMeshFunctions.MeshIntersectionContours(cmesh1, cmesh2);
        }


        /// <summary>
        /// Uses the same null and type checks as the contour methods. minEdgeLength passes through
        /// unchanged, a non-null native result is wrapped as a new CMeshData, and null becomes a
        /// null return.
        /// </summary>
        public static IMesh MeshPlaneCut(IMesh mesh, Plane3d plane, double minEdgeLength)
        {
            if (mesh == null)
            {
                throw new System.NullReferenceException("Mesh cannot be null");
            }
            var cmesh = (mesh as CMeshData)?.Mesh;
            if (cmesh == null)
            {
                throw new System.NotSupportedException("Only CMesh type is supported for Plane Cut.");
            }
            var newCmesh = CMeshFunctions.MeshPlaneCut(cmesh, plane, minEdgeLength);
            if(newCmesh != null)
            {
                return new CMeshData(newCmesh);
            }
            return null;
        }

        /// <summary>
        /// Only MeshType.CMesh is accepted. A null from CMeshGeneration.Create becomes a null
        /// return instead of an exception.
        /// </summary>
        public static IMesh CreateEmptyMesh(MeshType type = MeshType.CMesh)
        {
            if(type != MeshType.CMesh)
            {
                throw new System.NotSupportedException("Only CMesh type is supported for mesh creation.");
            }

            var newMesh = CMeshGeneration.Create();
            if(newMesh != null)
            {
                return new CMeshData(newMesh);
            }
            return null;
        }

        /// <summary>
        /// The CreateMesh overloads differ only in input layout. Vertices come as Vector3d,
        /// Vector3f, List&lt;Vector3d&gt;, or flat double or float arrays, and faces as Vector3i or
        /// flat int. Each overload checks the type, forwards to the matching CMeshGeneration.Create
        /// and wraps a non-null result.
        /// </summary>
        public static IMesh CreateMesh(Vector3d[] vertices, Vector3i[] faces, MeshType mType = MeshType.CMesh)
        {
            if (mType != MeshType.CMesh)
            {
                throw new System.NotSupportedException("Only CMesh type is supported for mesh creation.");
            }
            var newMesh = CMeshGeneration.Create(vertices, faces);
            if (newMesh != null)
            {
                return new CMeshData(newMesh);
            }
            return null;
        }

        /// <summary>
        /// Vector3d vertices with faces as a flat int array.
        /// </summary>
        public static IMesh CreateMesh(Vector3d[] vertices, int[] faces, MeshType mType = MeshType.CMesh)
        {
            if (mType != MeshType.CMesh)
            {
                throw new System.NotSupportedException("Only CMesh type is supported for mesh creation.");
            }
            var newMesh = CMeshGeneration.Create(vertices, faces);
            if (newMesh != null)
            {
                return new CMeshData(newMesh);
            }
            return null;
        }

        /// <summary>
        /// List inputs, forwarded as lists to CMeshGeneration.Create.
        /// </summary>
        public static IMesh CreateMesh(List<Vector3d> vertices, List<int> faces, MeshType mType = MeshType.CMesh)
        {
            if (mType != MeshType.CMesh)
            {
                throw new System.NotSupportedException("Only CMesh type is supported for mesh creation.");
            }
            var newMesh = CMeshGeneration.Create(vertices, faces);
            if (newMesh != null)
            {
                return new CMeshData(newMesh);
            }
            return null;
        }

        /// <summary>
        /// Single-precision vertices with Vector3i faces.
        /// </summary>
        public static IMesh CreateMesh(Vector3f[] vertices, Vector3i[] faces, MeshType mType = MeshType.CMesh)
        {
            if (mType != MeshType.CMesh)
            {
                throw new System.NotSupportedException("Only CMesh type is supported for mesh creation.");
            }
            var newMesh = CMeshGeneration.Create(vertices, faces);
            if (newMesh != null)
            {
                return new CMeshData(newMesh);
            }
            return null;
        }

        public static IMesh CreateMesh(Vector3f[] vertices, int[] faces, MeshType mType = MeshType.CMesh)
        {
            if (mType != MeshType.CMesh)
            {
                throw new System.NotSupportedException("Only CMesh type is supported for mesh creation.");
            }
            var newMesh = CMeshGeneration.Create(vertices, faces);
            if (newMesh != null)
            {
                return new CMeshData(newMesh);
            }
            return null;
        }

        /// <summary>
        /// Vertices as a flat double array with Vector3i faces.
        /// </summary>
        public static IMesh CreateMesh(double[] vertices, Vector3i[] faces, MeshType mType = MeshType.CMesh)
        {
            if (mType != MeshType.CMesh)
            {
                throw new System.NotSupportedException("Only CMesh type is supported for mesh creation.");
            }
            var newMesh = CMeshGeneration.Create(vertices, faces);
            if (newMesh != null)
            {
                return new CMeshData(newMesh);
            }
            return null;
        }

        public static IMesh CreateMesh(double[] vertices, int[] faces, MeshType mType = MeshType.CMesh)
        {
            if (mType != MeshType.CMesh)
            {
                throw new System.NotSupportedException("Only CMesh type is supported for mesh creation.");
            }
            var newMesh = CMeshGeneration.Create(vertices, faces);
            if (newMesh != null)
            {
                return new CMeshData(newMesh);
            }
            return null;
        }


        /// <summary>
        /// Vertices as a flat float array with Vector3i faces.
        /// </summary>
        public static IMesh CreateMesh(float[] vertices, Vector3i[] faces, MeshType mType = MeshType.CMesh)
        {
            if (mType != MeshType.CMesh)
            {
                throw new System.NotSupportedException("Only CMesh type is supported for mesh creation.");
            }
            var newMesh = CMeshGeneration.Create(vertices, faces);
            if (newMesh != null)
            {
                return new CMeshData(newMesh);
            }
            return null;
        }

        public static IMesh CreateMesh(float[] vertices, int[] faces, MeshType mType = MeshType.CMesh)
        {
            if (mType != MeshType.CMesh)
            {
                throw new System.NotSupportedException("Only CMesh type is supported for mesh creation.");
            }
            var newMesh = CMeshGeneration.Create(vertices, faces);
            if (newMesh != null)
            {
                return new CMeshData(newMesh);
            }
            return null;
        }

        /// <summary>
        /// A disposed mesh is refused like a null one, with ArgumentNullException naming mesh,
        /// before any type check. The listed faces go with the native mesh to CreateMeshFromFaces,
        /// and a non-null result is wrapped as a new CMeshData.
        /// </summary>
        public static IMesh CreateMeshWtihFaces(IMesh mesh, FaceId[] faces)
        {
            if (mesh == null || mesh.Disposed == true)
            {
                throw new System.ArgumentNullException("mesh");
            }
            if (mesh as DMeshData != null)
            {
                throw new System.NotSupportedException("Mesh type not supported");
            }
            else if(mesh is CMeshData)
            {
                var cmesh = (mesh as CMeshData).Mesh;
                var newMesh = CMeshGeneration.CreateMeshFromFaces(cmesh, faces);
                if (newMesh != null)
                {
                    return new CMeshData(newMesh);
                }
                return null;
            }
            else
            {
                throw new System.NotSupportedException("Mesh type not supported");
            }
        }

        public static void ExtractMeshData(IMesh mesh, out Vector3d[] vertices, out Vector3i[] faces)
        {
            // Outputs are set to null first. Because out parameters refer to the caller's
            // variables, those variables hold null if a type check then throws.
            vertices = null;
            faces = null;
            // The four ExtractMeshData overloads use ExtractionMeshData1 to 4, chosen by the
            // requested layout of vertices and faces.
            if (mesh as DMeshData != null)
            {
                throw new System.NotSupportedException("Mesh type not supported");
            }
            else if(mesh is CMeshData)
            {
                var cmesh = (mesh as CMeshData).Mesh;
                (vertices, faces) = CMeshGeneration.ExtractionMeshData1(cmesh);
            }
            else
            {
                throw new System.NotSupportedException("Mesh type not supported");
            }
        }

        /// <summary>
        /// Vector3d vertices with faces as a flat int array, through ExtractionMeshData2.
        /// </summary>
        public static void ExtractMeshData(IMesh mesh, out Vector3d[] vertices, out int[] faces)
        {
            vertices = null;
            faces = null;
            if (mesh as DMeshData != null)
            {
                throw new System.NotSupportedException("Mesh type not supported");
            }
            else if(mesh is CMeshData)
            {
                var cmesh = (mesh as CMeshData).Mesh;
                (vertices, faces) = CMeshGeneration.ExtractionMeshData2(cmesh);
            }
            else
            {
                throw new System.NotSupportedException("Mesh type not supported");
            }
        }

        /// <summary>
        /// Vertices as a flat double array with Vector3i faces, through ExtractionMeshData3.
        /// </summary>
        public static void ExtractMeshData(IMesh mesh, out double[] vertices, out Vector3i[] faces)
        {
            vertices = null;
            faces = null;
            if (mesh as DMeshData != null)
            {
                throw new System.NotSupportedException("Mesh type not supported");
            }
            else if(mesh as CMeshData != null)
            {
                var cmesh = (mesh as CMeshData).Mesh;
                (vertices, faces) = CMeshGeneration.ExtractionMeshData3(cmesh);
            }
            else
            {
                throw new System.NotSupportedException("Mesh type not supported");
            }
        }   
        
        /// <summary>
        /// Flat double vertices with flat int faces, through ExtractionMeshData4.
        /// </summary>
        public static void ExtractMeshData(IMesh mesh, out double[] vertices, out int[] faces)
        {
            vertices = null;
            faces = null;
            if (mesh as DMeshData != null)
            {
                throw new System.NotSupportedException("Mesh type not supported");
            }
            else if(mesh as CMeshData != null)
            {
                var cmesh = (mesh as CMeshData).Mesh;
                (vertices, faces) = CMeshGeneration.ExtractionMeshData4(cmesh);
            }
            else
            {
                throw new System.NotSupportedException("Mesh type not supported");
            }
        }

        
    }
}
