using System;
using System.Collections.Generic;
using static Talmero.CMesh.CMethod;
using static Talmero.CMesh.CMeshQueryMethod;
using Talmero.Core;

namespace Talmero.CMesh
{
    /// <summary>
    /// Static helpers over the native mesh functions; most of them edit the given mesh in place and
    /// return 0-based native status as a bool or null.
    /// </summary>
    public class CMeshFunctions
    {
        /// <summary>
        /// Fill a hole in the mesh surface.
        /// </summary>
        /// <param name="mesh">The mesh.</param>
        /// <param name="he">The start half edge of the hole.</param>
        /// <param name="holeMode">Hole fill mode. 0: balanced. 1: minimal area. 2: minimal length. 3: tangent balance.</param>
        /// <param name="holeMetric">Hole fill metric. 0: edge based. 1: both face and edge.</param>
        /// <param name="progress">The progress to show.</param>
        /// <returns>True if hole filled successfully.</returns>
        public static bool FillHole(CMesh mesh, HEdgeId he, int holeMode, int holeMetric, IProgress<float>? progress = null)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh), "The mesh cannot be null or disposed.");

            // The callback is always created here, even when progress is null, so native code
            // always gets a non-null delegate and reports are simply dropped.
            ProgressCallback cb = new ProgressCallback((value) =>
            {
                progress?.Report(value);
            });
            var result = Talmero_HoleFillWithHEdge(mesh.Handle, he, holeMode, holeMetric, cb);
            GC.KeepAlive(cb);
            // The native call returns zero on success; any other code maps to false.
            return result == 0;
        }

        /// <summary>
        /// Fill a hole in the mesh surface.
        /// </summary>
        /// <param name="mesh">The mesh.</param>
        /// <param name="eid">The edge id of the hole border.</param>
        /// <param name="holeMode">Hole fill mode. 0: balanced. 1: minimal area. 2: minimal length. 3: tangent balance.</param>
        /// <param name="holeMetric">Hole fill metric. 0: edge based. 1: both face and edge.</param>
        /// <param name="progress">The progress to show.</param>
        /// <returns>True if hole filled successfully.</returns>
        public static bool FillHole(CMesh mesh, EdgeId eid, int holeMode, int holeMetric, IProgress<float>? progress = null)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh), "The mesh cannot be null or disposed.");

            ProgressCallback? cb = null;
            if (progress != null)
            {
                cb = new((value) => { progress.Report(value); });
            }

            var result = Talmero_HoleFillWithEdge(mesh.Handle, eid, holeMode, holeMetric, cb);
            GC.KeepAlive(cb);
            return result == 0;
        }

        /// <summary>
        /// Stitch two holes in the mesh surface.
        /// </summary>
        /// <param name="mesh">The mesh.</param>
        /// <param name="he1">The start half edge of the hole.</param>
        /// <param name="he2">The start half edge of the target hole.</param>
        /// <param name="holeMode">Hole fill mode. 0: balanced. 1: minimal area. 2: minimal length. 3: tangent balance.</param>
        /// <param name="holeMetric">Hole fill metric. 0: edge based. 1: both face and edge.</param>
        /// <param name="progress">The progress to show.</param>
        /// <returns>True if hole filled successfully.</returns>
        public static bool StitchTwoHole(CMesh mesh, HEdgeId he1, HEdgeId he2, int holeMode, int holeMetric, IProgress<float>? progress = null)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh), "The mesh cannot be null or disposed.");

            // As in the half-edge FillHole, a delegate is always passed and forwards to progress
            // only when it is non-null.
            ProgressCallback cb = new ProgressCallback((value) =>
            {
                progress?.Report(value);
            });
            var result = Talmero_StitchHoleFillWithHEdge(mesh.Handle, he1, he2, holeMode, holeMetric, cb);
            GC.KeepAlive(cb);
            return result == 0;
        }

        /// <summary>
        /// Stitch two holes in the mesh surface.
        /// </summary>
        /// <param name="mesh">The mesh.</param>
        /// <param name="e1">The edge id of the hole border.</param>
        /// <param name="e2">The edge id of the target hole border.</param>
        /// <param name="holeMode">Hole fill mode. 0: balanced. 1: minimal area. 2: minimal length. 3: tangent balance.</param>
        /// <param name="holeMetric">Hole fill metric. 0: edge based. 1: both face and edge.</param>
        /// <param name="progress">The progress to show.</param>
        /// <returns>True if holes filled successfully.</returns>
        public static bool StitchTwoHole(CMesh mesh, EdgeId e1, EdgeId e2, int holeMode, int holeMetric, IProgress<float>? progress = null)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh), "The mesh cannot be null or disposed.");

            ProgressCallback? cb = null;
            if (progress != null)
            {
                cb = new((value) => { progress.Report(value); });
            }
            var result = Talmero_StitchHoleFillWithEdge(mesh.Handle, e1, e2, holeMode, holeMetric, cb);
            GC.KeepAlive(cb);
            return result == 0;
        }

        /// <summary>
        /// Try to simplify the mesh.
        /// </summary>
        /// <param name="mesh">The mesh.</param>
        /// <param name="mode">Decimation mode. 0: collapse faces to one vertex. 1: target triangle count. 2: triangle area min.</param>
        /// <param name="count">Number of triangles when in target Face count mode or min-area in area mode.</param>
        /// <param name="bdTouch">Can border vertices be moved in the process.</param>
        /// <param name="bdNearyByTouch">Can nearby vertices of border vertices be moved in the process.</param>
        /// <param name="progress">The progress to show.</param>
        /// <returns>The Decimation result.</returns>
        public static Vector2i Decimation(CMesh mesh, int mode, int count, bool bdTouch, bool bdNearyByTouch, IProgress<float>? progress = null)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh), "The mesh cannot be null or disposed.");

            ProgressCallback cb = new ProgressCallback((value) =>
            {
                progress?.Report(value);
            });
            // The returned Vector2i comes straight from native code and is not interpreted here.
            var result = Talmero_MeshDecimation(mesh.Handle, mode, count, bdTouch, bdNearyByTouch, cb);
            GC.KeepAlive(cb);

            return result;
        }

        /// <summary>
        /// Generate shell from current mesh.
        /// </summary>
        /// <param name="mesh">The mesh.</param>
        /// <param name="option">The mesh generation option.</param>
        /// <param name="progress">The progress to show.</param>
        /// <returns>The generated mesh. If result is null, you cannot use it. </returns>
        public static CMesh? GenerateShell(CMesh mesh, CShellSetting option, IProgress<float>? progress = null)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh), "The mesh cannot be null or disposed.");

            ProgressCallback? cb = null;
            if (progress != null)
            {
                cb = new((value) => { progress.Report(value); });
            }
            var result = Talmero_GenerateShell(mesh.Handle, ref option, cb);
            GC.KeepAlive(cb);
            // A nonzero result code gives null, and the native mesh handle is wrapped only on
            // success.
            if (result.result != 0) return null;
            {
                return new CMesh(result.mesh);
            }
        }

        /// <summary>
        /// Generate a thick mesh from a single surface mesh.
        /// </summary>
        /// <param name="mesh">The mesh.</param>
        /// <param name="thickness">The thickness of the mesh</param>
        /// <param name="cellSize">Iso min. It generating by marching cube. It represent the size of the cell. So finally it can represent how fine the mesh. It is also the min count for thickness of the result mesh. If mesh thickness is 2, cell count will 2 / cellSize. </param>
        /// <param name="decimate">Should decimate to reduce faces.</param>
        /// <param name="progress">The progress to show.</param>
        /// <returns>The generated mesh</returns>
        public static CMesh GenerateThick(CMesh mesh, float thickness, float cellSize, bool decimate, IProgress<float>? progress = null)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh), "The mesh cannot be null or disposed.");

            ProgressCallback? cb = null;
            if (progress != null)
            {
                cb = new((value) => { progress.Report(value); });
            }
            // No zero-handle check is made here, so the returned CMesh wraps whatever handle the
            // native call gives back.
            var cmesh = Talmero_GenerateThick(mesh.Handle, thickness, cellSize, decimate, cb);
            GC.KeepAlive(cb);

            return new CMesh(cmesh);
        }

        /// <summary>
        /// Do Boolean operation with two mesh.
        /// </summary>
        /// <param name="meshA">The sub mesh.</param>
        /// <param name="meshB">The super mesh.</param>
        /// <param name="booleanMode">The boolean mode.</param>
        /// <param name="progress">The progress to show.</param>
        /// <returns>The boolean mashed result mesh. If result is null, you cannot use it.</returns>
        public static CMesh? Boolean(CMesh meshA, CMesh meshB, int booleanMode, IProgress<float>? progress = null)
        {
            if (meshA == null || meshA.Disposed) throw new ArgumentNullException(nameof(meshA), "The meshA cannot be null or disposed.");
            if (meshB == null || meshB.Disposed) throw new ArgumentNullException(nameof(meshB), "The meshB cannot be null or disposed.");

            ProgressCallback? cb = null;
            if (progress != null)
            {
                cb = new((value) => { progress.Report(value); });
            }
            var handleA = meshA.Handle;
            var handleB = meshB.Handle;
            CMeshWithResult result = Talmero_MeshBoolean(handleA, handleB, booleanMode, cb);
            GC.KeepAlive(cb);
            // A nonzero result code gives null, so a failed boolean operation produces no mesh.
            if (result.result != 0) return null;
            {
                return new CMesh(result.mesh);
            }
        }

        /// <summary>
        /// Offset mesh normal.
        /// </summary>
        /// <param name="mesh">The mesh</param>
        /// <param name="offset">Offset distance. The value can be minus to move to an opposite direction.</param>
        /// <param name="progress">The progress to show.</param>
        public static void SimpleOffset(CMesh mesh, float offset, IProgress<float>? progress = null)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh), "The mesh cannot be null or disposed.");

            ProgressCallback? cb = null;
            if (progress != null)
            {
                cb = new((value) => { progress.Report(value); });
            }
            Talmero_MeshSimpleOffset(mesh.Handle, offset, cb);
            GC.KeepAlive(cb);
        }

        /// <summary>
        /// Append another mesh to the mesh.
        /// </summary>
        /// <param name="meshDst">The destination mesh.</param>
        /// <param name="meshSrc">The source (another) mesh to be append to the destination mesh.</param>
        /// <param name="merge">Should merge the duplicated vertices after append.</param>
        /// <param name="vSrcToDst">Returns the source vertices to destination mesh map.</param>
        /// <param name="fSrcToDst">Returns the source faces to destination mesh map.</param>
        /// <exception cref="ArgumentNullException">A mesh is null or disposed.</exception>
        public static void AppendMesh(CMesh meshDst, CMesh meshSrc, bool merge, out VertMap? vSrcToDst, out FaceMap? fSrcToDst)
        {
            if (meshDst == null || meshDst.Disposed) throw new ArgumentNullException(nameof(meshDst), "The meshDst cannot be null or disposed.");
            if (meshSrc == null || meshSrc.Disposed) throw new ArgumentNullException(nameof(meshSrc), "The meshSrc cannot be null or disposed.");

            var result = Talmero_MeshAppend(meshDst.Handle, meshSrc.Handle, merge);

            // Both maps stay null when the native side returns an invalid map, for example when
            // nothing was produced.
            vSrcToDst = null;
            fSrcToDst = null;

            if (result.vertMap.Valid)
            {
                // The map is sized to the source's raw vertex count and starts filled with
                // InvalidId; each native entry then overwrites the slot at the same index.
                vSrcToDst = new VertMap(Talmero_RawVertexCount(meshSrc.Handle), VertId.InvalidId);
                for (int i = 0; i < vSrcToDst.Length; ++i)
                {
                    vSrcToDst[new VertId(i)] = result.vertMap[i];
                }
            }

            if (result.faceMap.Valid)
            {
                fSrcToDst = new FaceMap(Talmero_RawFaceCount(meshSrc.Handle), FaceId.InvalidId);
                for (int i = 0; i < fSrcToDst.Length; ++i)
                {
                    fSrcToDst[new FaceId(i)] = result.faceMap[i];
                }
            }

            // The native maps are disposed after they are copied, including an invalid one.
            result.vertMap.Dispose();
            result.faceMap.Dispose();
        }

        /// <summary>
        /// Smooth the mesh with HC smoothing method
        /// </summary>
        /// <param name="mesh">The mesh to be smoothed.</param>
        /// <param name="smoothCount">The number of times to smooth.</param>
        /// <param name="smoothFactor">The value 0.0 to 1.0 for smooth factor.</param>
        /// <exception cref="ArgumentNullException">The mesh cannot be null or disposed.</exception>
        public static void SmoothMesh(CMesh mesh, int smoothCount, double smoothFactor)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh), "The mesh cannot be null or disposed.");

            // A null progress callback is passed, so smoothing gives no progress reports.
            Talmero_MeshRelax(mesh.Handle, smoothCount, smoothFactor, null);
        }

        /// <summary>
        /// Smooth the mesh with HC smoothing method
        /// </summary>
        /// <param name="mesh">The mesh to be smoothed.</param>
        /// <param name="smoothCount">The number of times to smooth.</param>
        /// <param name="smoothFactor">The value 0.0 to 1.0 for smooth factor.</param>
        /// <param name="fixedVerts">The vertex ids to be fixed.</param>
        /// <exception cref="ArgumentNullException">The mesh cannot be null or disposed. The fixedVerts cannot be null or empty</exception>
        public static void SmoothMesh(CMesh mesh, int smoothCount, double smoothFactor, VertId[] fixedVerts)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh), "The mesh cannot be null or disposed.");
            // An empty fixed set is rejected; to smooth with no fixed vertices, use the overload
            // without fixedVerts.
            if (fixedVerts == null || fixedVerts.Length == 0) throw new ArgumentNullException(nameof(fixedVerts), "The fixedVerts cannot be null or empty.");

            using TalmeroPinnedArray<VertId> arrFV = new(fixedVerts);
            Talmero_MeshRelaxWithFixed(mesh.Handle, smoothCount, smoothFactor, arrFV.ToWrapper(), null);
        }

        /// <summary>
        /// Smooth the mesh with HC smoothing method
        /// </summary>
        /// <param name="mesh">The mesh to be smoothed.</param>
        /// <param name="smoothCount">The number of times to smooth.</param>
        /// <param name="smoothFactor">The value 0.0 to 1.0 for smooth factor.</param>
        /// <param name="fixedVerts">The vertex ids to be fixed.</param>
        /// <exception cref="ArgumentNullException">The mesh cannot be null or disposed. The fixedVerts cannot be null or empty</exception>
        public static void SmoothMesh(CMesh mesh, int smoothCount, double smoothFactor, List<VertId> fixedVerts)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh), "The mesh cannot be null or disposed.");
            if (fixedVerts == null || fixedVerts.Count == 0) throw new ArgumentNullException(nameof(fixedVerts), "The fixedVerts cannot be null or empty.");

            using TalmeroPinnedArray<VertId> arrFV = new(fixedVerts);
            Talmero_MeshRelaxWithFixed(mesh.Handle, smoothCount, smoothFactor, arrFV.ToWrapper(), null);
        }

        /// <summary>
        /// Gets mesh geodesic shooting path.
        /// </summary>
        /// <param name="mesh">The mesh.</param>
        /// <param name="fid">The start face id.</param>
        /// <param name="pos">The start position.</param>
        /// <param name="dir">The shooting direction.</param>
        /// <param name="length">The length of geodesic shooting.</param>
        /// <returns>The result Vector3d array if found.</returns>
        /// <exception cref="ArgumentNullException">The mesh cannot be null or disposed</exception>
        public static Vector3d[] MeshGeodesicShootingPath(CMesh mesh, FaceId fid, Vector3d pos, Vector3d dir, double length)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh), "The mesh cannot be null or disposed.");

            var result = Talmero_MeshFindGeodesicShooting(mesh.Handle, fid, pos, dir, length);
            // An empty native result returns a shared empty array and is not disposed on this
            // path.
            if (result.Empty) return Array.Empty<Vector3d>();
            var resultArr = result.ToArray();
            result.Dispose();
            return resultArr;
        }

        /// <summary>
        /// Find the intersection contours of two meshes using a transformation matrix.
        /// </summary>
        /// <param name="mesh1">The main mesh</param>
        /// <param name="mesh2">The secondary mesh to find intersections with.</param>
        /// <param name="mat">Mesh 2 to mesh 1 transformation.</param>
        /// <returns>A 2D array of intersection contours, each represented as an array of 3D points.</returns>
        public static List<Vector3d[]>? MeshIntersectionContours(CMesh mesh1, CMesh mesh2, Matrix4x4d mat)
        {
            // Unlike most methods here, an unusable mesh returns null instead of throwing.
            if (mesh1 == null || mesh1.Disposed || mesh2 == null || mesh2.Disposed)
            {
                return null;
            }

            using var resultMeshes = Talmero_MeshIntersectionLoopsWithTrs(mesh1.Handle, mesh2.Handle, mat);
            var result = resultMeshes.ToArray();
            var lines = new List<Vector3d[]>();
            foreach (var line in result)
            {
                lines.Add(line);
            }

            return lines;
        }

        /// <summary>
        /// Find the intersection contours of two meshes.
        /// </summary>
        /// <param name="mesh1">The main mesh</param>
        /// <param name="mesh2">The secondary mesh to find intersections with.</param>
        /// <returns>A 2D array of intersection contours, each represented as an array of 3D points.</returns>
        public static List<Vector3d[]>? MeshIntersectionContours(CMesh mesh1, CMesh mesh2)
        {
            if (mesh1 == null || mesh1.Disposed || mesh2 == null || mesh2.Disposed)
            {
                return null;
            }

            using var resultMeshes = Talmero_MeshIntersectionLoops(mesh1.Handle, mesh2.Handle);
            var result = resultMeshes.ToArray();
            var lines = new List<Vector3d[]>();
            foreach (var line in result)
            {
                lines.Add(line);
            }

            return lines;
        }

        /// <summary>
        /// Clean, merge duplicated triangles and vertex.
        /// </summary>
        /// <param name="mesh">The mesh.</param>
        /// <param name="progress">The progress to show.</param>
        public static void MeshClean(CMesh mesh, IProgress<float>? progress = null)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh), "The mesh cannot be null or disposed.");

            ProgressCallback? cb = null;
            if (progress != null)
            {
                cb = new((value) => { progress.Report(value); });
            }
            Talmero_MeshClean(mesh.Handle, cb);
            GC.KeepAlive(cb);
        }

        /// <summary>
        /// Cut the mesh by a plane.
        /// </summary>
        /// <param name="mesh">The mesh.</param>
        /// <param name="plane">The cutting plane.</param>
        /// <param name="minEdgeLength">Min edge length to limit cutting tolerance.</param>
        /// <returns>The cut mesh.</returns>
        public static CMesh? MeshPlaneCut(CMesh mesh, Plane3d plane, double minEdgeLength)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh), "The mesh cannot be null or disposed.");
            // The returned handle is wrapped without a zero check.
            var r = CMeshAppInterface.Talmero_MeshCutWithPlane(mesh.Handle, plane, minEdgeLength);
            return new CMesh(r);
        }
    }
}
