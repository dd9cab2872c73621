/*
 * Static helpers over IMesh. Boundary loops, face flipping, shortest paths and appending check for
 * null and unwrap a CMeshData to call the CMesh routines, throwing NotSupportedException for other
 * mesh types. The vertex path helper builds on the half-edge path. Barycentric coordinates, mass
 * center and face points are computed through IMesh accessors alone. The tube generator builds
 * vertex and index lists and hands them to MeshAPI.CreateMesh as a CMesh.
 */
using Talmero.Core;
using System;
using System.Collections.Generic;

namespace Talmero.IData
{
    public static class MeshUtils
    {
        public static HEdgeId[] GetBoundaryLoop(IMesh mesh, HEdgeId he, bool leftBoundary = false)
        {
            if (mesh == null)
            {
                throw new ArgumentNullException(nameof(mesh));
            }
            if (mesh is CMeshData cmesh)
            {
                return Talmero.CMesh.CMeshQuery.GetBoundaryLoop(cmesh.Mesh, he, leftBoundary);
            }
            throw new NotSupportedException("GetBoundaryLoop is only supported for CMesh type.");
        }        
        public static HEdgeId[][] GetBoundaryLoops(IMesh mesh, bool leftBoundary = false)
        {
            if (mesh == null)
            {
                throw new ArgumentNullException(nameof(mesh));
            }
            if (mesh is CMeshData cmesh)
            {
                return Talmero.CMesh.CMeshQuery.GetBoundaryLoops(cmesh.Mesh, leftBoundary);
            }
            throw new NotSupportedException("GetBoundaryLoops is only supported for CMesh type.");
        }

        /// <summary>
        /// Changes the faces of the given mesh in place rather than returning a copy.
        /// </summary>
        public static void FlipFaces(IMesh mesh)
        {
            if (mesh == null)
            {
                throw new ArgumentNullException(nameof(mesh));
            }
            if (mesh is CMeshData cmesh)
            {
                Talmero.CMesh.CMeshEdit.ReverseFaceNormal(cmesh.Mesh);
                return;
            }
            throw new NotSupportedException("ReverseFaceNormal is only supported for CMesh type.");
        }

        public static HEdgeId[] FindDijkstarPath(IMesh mesh, VertId start, VertId end)
        {
            if (mesh == null)
            {
                throw new ArgumentNullException(nameof(mesh));
            }
            if (mesh is CMeshData cmesh)
            {
                return Talmero.CMesh.CMeshQuery.FindDijkstraPath(cmesh.Mesh, start, end);
            }
            throw new NotSupportedException("FindDijkstraPath is only supported for CMesh type.");
        }

        /// <summary>
        /// Turns n half-edges into n + 1 vertices: the origin of the first, then the destination of
        /// each. Three half-edges give four vertices. A null or empty path gives an empty array,
        /// not null.
        /// </summary>
        public static VertId[] FindDijkstarVertPath(IMesh mesh, VertId start, VertId end)
        {
            var path = FindDijkstarPath(mesh, start, end);
            if(path == null || path.Length == 0)
            {
                return new VertId[0];
	        }
            VertId[] vertPath = new VertId[path.Length + 1];
            vertPath[0] = mesh.Org(path[0]);
            for (int i = 0; i < path.Length; i++)
            {
                vertPath[i + 1] = mesh.Dest(path[i]);
            }
            return vertPath;
        }

        /// <summary>
        /// Checks run in order: null, then matching MeshType, then CMesh. The casts below rely on a
        /// CMesh-typed mesh being a CMeshData. dst is modified in place, and the maps come from the
        /// CMesh routine.
        /// </summary>
        public static void AppendMesh(IMesh dst, IMesh src, bool merge, out VertMap vMap, out FaceMap fMap)
        {
            if (dst == null || src == null)
            {
                throw new ArgumentNullException("dst and src mesh must not be null");
            }
            if (dst.MeshType != src.MeshType)
            {
                throw new ArgumentException("dst and src mesh must be of the same MeshType");
            }
            if (dst.MeshType != MeshType.CMesh)
            {
                throw new NotSupportedException("AppendMesh is only supported for CMesh type.");
            }

            Talmero.CMesh.CMesh mesh1 = (dst as CMeshData).Mesh;
            Talmero.CMesh.CMesh mesh2 = (src as CMeshData).Mesh;

            Talmero.CMesh.CMeshFunctions.AppendMesh(mesh1, mesh2, merge, out vMap, out fMap);
        }

        /// <summary>
        /// Repeats the checks before copying so bad input throws without a wasted deep copy. The
        /// append goes into the copy, so dst itself is left unchanged.
        /// </summary>
        public static IMesh AppendMeshNew(IMesh dst, IMesh src, bool merge, out VertMap vMap, out FaceMap fMap)
        {
            if (dst == null || src == null)
            {
                throw new ArgumentNullException("dst and src mesh must not be null");
            }
            if (dst.MeshType != src.MeshType)
            {
                throw new ArgumentException("dst and src mesh must be of the same MeshType");
            }
            if (dst.MeshType != MeshType.CMesh)
            {
                throw new NotSupportedException("AppendMesh is only supported for CMesh type.");
            }
            var outMesh = dst.DeepCopy();
            AppendMesh(outMesh, src, merge, out vMap, out fMap);
            return outMesh;
        }


        /// <summary>
        /// Takes the corner positions in the face's a, b, c order, so the coordinates returned are
        /// relative to that order.
        /// </summary>
        public static Vector3d GetBaryCoordinate(IMesh mesh, FaceId id, Vector3d pointInFace)
        {
            Index3<VertId> fv = mesh.GetFaceVerts(id);
            Vector3d v0 = mesh.GetVertex(fv.a);
            Vector3d v1 = mesh.GetVertex(fv.b);
            Vector3d v2 = mesh.GetVertex(fv.c);
            return Triangle3.BarycentricCoords(pointInFace, v0, v1, v2);
	    }

		/// <summary>
		/// Plain average of vertex positions, not area or volume weighted; a mesh with no vertices
		/// returns the zero vector because the division is skipped.
		/// </summary>
		public static Vector3d GetMeshMassCenter(IMesh mesh)
		{
            Vector3d center = new Vector3d(0, 0, 0);
            int count = 0;
			foreach (var v in mesh.VertexIter())
			{
                center += mesh.GetVertex(v);
                count++;
			}
            if (count > 0)
                center /= count;
            return center;
		}


        /// <summary>
        /// Each point gets a ring of radialSegments + 1 vertices; the last one sits at angle 2π,
        /// duplicating the first position so the seam has its own vertices. Fewer than two points
        /// returns null.
        /// </summary>
        public static IMesh GenerateTubeMesh(Vector3d[] points, double radius, int radialSegments)
        {
            List<Vector3d> vertices = new List<Vector3d>();
            List<int> indices = new List<int>();

            int radialVertCount = radialSegments + 1;

            if (points == null || points.Length < 2)
            {
                return null;
            }

            for (int i = 0; i < points.Length; i++)
            {
                Vector3d p;
                Vector3d tan, ortho;
                if (i != points.Length - 1)
                {
                    // Forward difference for the tangent; the last point has no successor, so it
                    // uses the backward difference instead.
                    p = points[i + 1] - points[i];
                    tan = p.Normalized;
                }
                else
                {
                    p = points[i] - points[i - 1];
                    tan = p.Normalized;
                }
                ortho = Vector3d.AxisY;
                var bin = Vector3d.Cross(ref tan, ref ortho);

                // When the tangent is parallel to the Y axis the cross product is zero, so X is
                // used instead; only an exact zero triggers this.
                if(bin == Vector3d.Zero)
                {
                    ortho = Vector3d.AxisX;
                    bin = Vector3d.Cross(ref tan, ref ortho);
                }
                bin.Normalize();
                // Recomputing ortho from bin and tan makes the three axes mutually perpendicular
                // before the rotation is built.
                ortho = Vector3d.Cross(ref bin, ref tan);

                Quaterniond q = Quaterniond.LookRotation(tan, ortho);

                for (int j = 0; j < radialVertCount; j++)
                {
                    // j runs from 0 to radialSegments inclusive, so the angle goes from 0 to 2π.
                    double angle = j * Math.PI * 2.0 / radialSegments;
                    Vector3d dir = new Vector3d(Math.Cos(angle), Math.Sin(angle), 0);
                    // The unit circle in the local XY plane is rotated by q, scaled by radius and
                    // centred on the point.
                    Vector3d v = points[i] + q * dir * radius;
                    vertices.Add(v);
                }
            }

            for (int i = 0; i < points.Length - 1; i++)
            {
                for (int j = 0; j < radialSegments; j++)
                {
                    // With 8 segments a ring holds 9 vertices; at i = 1, j = 2, idx is 11 and
                    // nextIdx is 20. Each step emits two triangles covering the quad between the
                    // two rings.
                    int idx = i * radialVertCount + j;
                    int nextIdx = (i + 1) * radialVertCount + j;

                    indices.Add(idx + 1);
                    indices.Add(nextIdx);
                    indices.Add(idx);

                    indices.Add(idx + 1);
                    indices.Add(nextIdx + 1);
                    indices.Add(nextIdx);
                }
            }

            return MeshAPI.CreateMesh(vertices, indices, MeshType.CMesh);
        }

        /// <summary>
        /// p.id is a half-edge and its left face supplies the triangle. Vector3d.Max is returned as
        /// a sentinel when there is no left face or the half-edge is not one of that face's three.
        /// </summary>
        public static Vector3d FacePoint(IMesh mesh, MLMeshFacePoint p)
        {
            FaceId fid = mesh.Left(p.id);
            if (fid.Invalid)
            {
                return Vector3d.Max;
            }

            Index3<HEdgeId> feid = mesh.GetFaceHEdges(fid);
            Index3<VertId> fv = mesh.GetFaceVerts(fid);

            Vector3d v1;
            Vector3d v2;
            Vector3d v3;
            // The corner order is rotated by the half-edge's slot k in the face, so v1 is the
            // corner at slot k and p.a and p.b weight the next two corners.
            if (feid[0] == p.id)
            {
                v1 = mesh.GetVertex(fv.a);
                v2 = mesh.GetVertex(fv.b);
                v3 = mesh.GetVertex(fv.c);
            }
            else if (feid[1] == p.id)
            {
                v1 = mesh.GetVertex(fv.b);
                v2 = mesh.GetVertex(fv.c);
                v3 = mesh.GetVertex(fv.a);
            }
            else if (feid[2] == p.id)
            {
                v1 = mesh.GetVertex(fv.c);
                v2 = mesh.GetVertex(fv.a);
                v3 = mesh.GetVertex(fv.b);
            }
            else
            {
                return Vector3d.Max;
            }

            // Barycentric blend: with a = 0.2 and b = 0.3, v1 gets weight 0.5.
            return v1 * (1.0 - p.a - p.b) + v2 * p.a + v3 * p.b;
        }


    }
}
