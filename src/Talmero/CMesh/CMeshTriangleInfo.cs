/*
 * Bundles a triangle id with its vertex and edge indices as Vector3i values.
 */
using System.Numerics;

using Talmero.Core;

namespace Talmero.CMesh
{
    public struct CMeshTriangleInfo
    {
        public int tid;
        public Vector3i vertices;
        public Vector3i edges;
    }
}
