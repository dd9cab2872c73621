using System;
using System.Collections.Generic;
using Talmero.Core;
using Talmero.IData;
using UnityEngine;

namespace Talmero.App.Render
{
    /// <summary>
    /// The arrays of a mesh built on the CPU, in Unity's coordinates, for a Unity mesh to take.
    /// </summary>
    public class UnityMeshData
    {
        public Vector3[] vertices;
        public int[] triangles;
        public Vector3[] normals;
        public Vector2[] uv;
    }

    public static class UnityMeshUtils
    {
        /// <summary>
        /// A tube of the given radius around the curves, which join end to start: each curve is
        /// sampled at segments + 1 points (the joins shared), each point gets a ring of
        /// radiusSegments + 1 vertices (the seam repeated for the uv), and the ends are left open.
        /// Points are projected onto the mesh when a projection is given. The rings turn as little
        /// as they can from one point to the next. Null when there is no curve or the sizes
        /// make no tube.
        /// </summary>
        public static UnityMeshData ComputeTubeMesh(IReadOnlyList<CubicBezierCurve3> curves, double radius,
            int radiusSegments, int segments, MeshProjection projection)
        {
            if (curves == null || curves.Count == 0 || radiusSegments < 3 || segments < 1)
            {
                return null;
            }

            var path = new List<Vector3>(curves.Count * segments + 1);
            foreach (var curve in curves)
            {
                for (int s = path.Count == 0 ? 0 : 1; s <= segments; s++)
                {
                    path.Add(curve.GetCurvePoint(s / (float)segments, projection).Convert(true));
                }
            }

            int ring = radiusSegments + 1;
            var data = new UnityMeshData
            {
                vertices = new Vector3[path.Count * ring],
                normals = new Vector3[path.Count * ring],
                uv = new Vector2[path.Count * ring],
                triangles = new int[(path.Count - 1) * radiusSegments * 6],
            };

            Vector3 side = Vector3.zero;
            for (int i = 0; i < path.Count; i++)
            {
                // Central differences, one-sided at the ends.
                Vector3 tangent = (path[Math.Min(i + 1, path.Count - 1)] - path[Math.Max(i - 1, 0)]).normalized;
                // The previous ring's side, made square to the new tangent; the first ring starts
                // from whichever axis lies furthest from the tangent.
                if (i == 0)
                {
                    side = Math.Abs(tangent.y) < 0.9f ? Vector3.up : Vector3.right;
                }
                side = (side - tangent * Vector3.Dot(side, tangent)).normalized;
                Vector3 other = Vector3.Cross(tangent, side);

                for (int j = 0; j < ring; j++)
                {
                    double angle = 2.0 * Math.PI * j / radiusSegments;
                    Vector3 normal = side * (float)Math.Cos(angle) + other * (float)Math.Sin(angle);
                    data.vertices[i * ring + j] = path[i] + normal * (float)radius;
                    data.normals[i * ring + j] = normal;
                    data.uv[i * ring + j] = new Vector2(i / (float)Math.Max(path.Count - 1, 1), j / (float)radiusSegments);
                }
            }

            // Two triangles per quad, turning clockwise as seen from outside the tube.
            int t = 0;
            for (int i = 0; i + 1 < path.Count; i++)
            {
                for (int j = 0; j < radiusSegments; j++)
                {
                    int a = i * ring + j;
                    int b = a + ring;
                    data.triangles[t++] = a;
                    data.triangles[t++] = a + 1;
                    data.triangles[t++] = b;
                    data.triangles[t++] = a + 1;
                    data.triangles[t++] = b + 1;
                    data.triangles[t++] = b;
                }
            }
            return data;
        }
    }
}
