/*
 * Checks the mesh API against two small hand-built meshes, a closed tetrahedron and an open flat
 * grid, asserting numbers that follow from their coordinates. SetUp binds the native hooks before
 * each test, and each test builds its meshes fresh. Tetrahedron is public because other tests
 * reuse it as a mesh of known size.
 */
using System;
using System.IO;
using System.Linq;
using NUnit.Framework;
using Talmero.Core;
using Talmero.IData;

namespace Talmero.Tests.IData
{
    /// <summary>
    /// Part 001's mesh API over the native mesh engine: files, queries, edits and utilities.
    /// </summary>
    public class MeshTests : TempFolderFixture
    {
        public MeshTests() : base("talmero-mesh-") { }

        /// <summary>
        /// Binds the native array hooks once for the whole test run, as the program does at start.
        /// </summary>
        public static void InitializeOnce()
        {
            // The hook check lets SetUp call this before every test while MeshAPI.Initialize runs
            // only while the hook is still unset.
            if (!TalmeroNativeArrayHelper.IsAllocateFunctionSet)
                MeshAPI.Initialize();
        }

        /// <summary>
        /// A closed tetrahedron with outward faces, and a 2x1 open grid of four triangles.
        /// </summary>
        public static IMesh Tetrahedron() => MeshAPI.CreateMesh(
            new[] { new Vector3d(0, 0, 0), new Vector3d(1, 0, 0), new Vector3d(0, 1, 0), new Vector3d(0, 0, 1) },
            new[] { new Vector3i(0, 2, 1), new Vector3i(0, 1, 3), new Vector3i(0, 3, 2), new Vector3i(1, 2, 3) });

        /// <summary>
        /// Vertices 0 to 2 form the row y=0 and 3 to 5 the row y=1, all at z=0; the index triples
        /// (0,1,4), (0,4,3), (1,2,5) and (1,5,4) make two triangles per unit square.
        /// </summary>
        private static IMesh Grid() => MeshAPI.CreateMesh(
            new[] { new Vector3d(0, 0, 0), new Vector3d(1, 0, 0), new Vector3d(2, 0, 0), new Vector3d(0, 1, 0), new Vector3d(1, 1, 0), new Vector3d(2, 1, 0) },
            new[] { 0, 1, 4, 0, 4, 3, 1, 2, 5, 1, 5, 4 });

        [SetUp]
        public void SetUp() => InitializeOnce();

        /// <summary>
        /// Vertices compare as a set and faces as Triangle strings, so a format that reorders
        /// vertices or faces still passes, but a face with flipped winding does not.
        /// </summary>
        [TestCase("stl")]
        [TestCase("obj")]
        [TestCase("ply")]
        [TestCase("vtm")]
        public void MeshRoundTripsThroughEachFormat(string extension)
        {
            var mesh = Tetrahedron();
            var path = Path.Combine(Dir, "mesh." + extension);
            Assert.That(MeshWriter.WriteMesh(mesh, path, true), Is.True);

            var read = MeshReader.ReadMesh(path);
            MeshAPI.ExtractMeshData(mesh, out Vector3d[] vertices, out Vector3i[] faces);
            MeshAPI.ExtractMeshData(read, out Vector3d[] readVertices, out Vector3i[] readFaces);
            Assert.That(readVertices, Is.EquivalentTo(vertices));
            Assert.That(readFaces.Select(f => Triangle(readVertices, f)), Is.EquivalentTo(faces.Select(f => Triangle(vertices, f))));
        }

        /// <summary>
        /// A face as its corner positions, starting at the smallest, so a reindexed file compares.
        /// </summary>
        private static string Triangle(Vector3d[] vertices, Vector3i face)
        {
            // Example: corners printed as "b", "a", "c" give start 1 and the key "a|c|b"; only
            // rotation is applied, so the winding order is kept.
            var corners = new[] { vertices[face.x], vertices[face.y], vertices[face.z] }.Select(v => v.ToString()).ToArray();
            int start = Array.IndexOf(corners, corners.Min(StringComparer.Ordinal));
            return string.Join("|", Enumerable.Range(0, 3).Select(i => corners[(start + i) % 3]));
        }

        [Test]
        public void MeshAnswersQueriesRaysAndClosestPoints()
        {
            var mesh = Tetrahedron();
            var info = mesh.GetMeshInfo();
            Assert.That((info.validVertexCount, info.validEdgeCount, info.validFaceCount, info.isClosed), Is.EqualTo((4, 6, 4, true)));
            Assert.That(mesh.GetBoundingBox().Max, Is.EqualTo(new Vector3d(1, 1, 1)));
            // Face 0 is (0,2,1): the cross product of (0,1,0) and (1,0,0) is (0,0,-1), so its
            // normal points straight down and the dot is 1.
            Assert.That(mesh.GetFaceNormal(new FaceId(0)).Dot(new Vector3d(0, 0, -1)), Is.EqualTo(1).Within(1e-9));

            // Topology: the half-edge from vertex 0 to 1 and its twin border two faces.
            var he = mesh.HalfEdge(new VertId(0), new VertId(1));
            Assert.That((mesh.Org(he), mesh.Dest(he)), Is.EqualTo((new VertId(0), new VertId(1))));
            Assert.That(mesh.Dest(mesh.Next(he)), Is.EqualTo(mesh.Org(mesh.Prev(he))));
            Assert.That(mesh.Left(he), Is.Not.EqualTo(mesh.Right(he)));

            // A ray down the z axis through (0.2, 0.2) enters the tetrahedron at its top face.
            Assert.That(mesh.Raycast(new Vector3d(0.2, 0.2, 5), new Vector3d(0, 0, -1), out var hit), Is.True);
            // Face 3 lies on the plane x+y+z=1, so at x=y=0.2 the ray meets it at z=0.6.
            Assert.That(hit.hit.z, Is.EqualTo(0.6).Within(1e-9));
            Assert.That(hit.id, Is.EqualTo(new FaceId(3)));

            var projection = new MeshProjection(mesh);
            Vectors.AssertClose(projection.Project(new Vector3d(0.3, 0.3, -2)), new Vector3d(0.3, 0.3, 0));
            Assert.That(projection.ProjectToVertex(new Vector3d(0.9, 0.1, 0)), Is.EqualTo(new VertId(1)));

            var grid = Grid();
            Assert.That(grid.GetMeshInfo().isClosed, Is.False);
            Assert.That(MeshUtils.GetBoundaryLoops(grid).Single(), Has.Length.EqualTo(6));
            // The shortest route from 0 to 5 takes two edges, through vertex 1 or vertex 4, and
            // the result holds three entries.
            Assert.That(MeshUtils.FindDijkstarVertPath(grid, new VertId(0), new VertId(5)), Has.Length.EqualTo(3));
        }

        [Test]
        public void MeshIsEditedAndCompacted()
        {
            var mesh = Grid();
            var edge = mesh.VertEdgeIter(new VertId(4)).First(e => mesh.GetEdgeFaces(e).b);
            // The split adds two faces, 4 to 6, and dividing face 0 into three adds two more, 6 to
            // 8.
            Assert.That(MeshEdit.SplitEdge(mesh, edge, out var split), Is.True);
            Assert.That(mesh.ValidFaceCount, Is.EqualTo(6));
            Assert.That(MeshEdit.DivideFace(mesh, new FaceId(0), out var divided), Is.True);
            Assert.That(divided.newE3, Is.Not.EqualTo(default(EdgeId)));
            Assert.That(mesh.ValidFaceCount, Is.EqualTo(8));

            Assert.That(mesh.RemoveFace(split.newT1), Is.True);
            Assert.That(mesh.IsCompact, Is.False);
            mesh.Compact();
            // Removing one of the split's new faces leaves 7 valid faces and a gap in the raw
            // array; Compact closes the gap, so the raw count drops to 7.
            Assert.That((mesh.IsCompact, mesh.RawFaceCount), Is.EqualTo((true, 7)));

            mesh.TransformMesh(Matrix4x4d.Translate(new Vector3d(0, 0, 3)));
            Assert.That(mesh.GetBoundingBox().Min.z, Is.EqualTo(3).Within(1e-9));

            var tube = MeshUtils.GenerateTubeMesh(new[] { new Vector3d(0, 0, 0), new Vector3d(0, 0, 2) }, 0.5, 8);
            MeshUtils.AppendMesh(mesh, tube, false, out var vertMap, out _);
            Assert.That(mesh.ValidVertexCount, Is.EqualTo(mesh.RawVertexCount));
            Assert.That(vertMap[new VertId(0)], Is.Not.EqualTo(new VertId(0)));
            // All tube faces wind the same way: their normals all point out from the axis, or all in.
            var sides = tube.FaceIter().Select(f =>
            {
                // c is the face centroid, and (c.x, c.y, 0) points from the z axis, along which
                // the tube runs, out to the face, so the sign says whether the normal faces out or
                // in.
                var c = tube.GetFaceVerts(f).Aggregate(Vector3d.Zero, (s, v) => s + tube.GetVertex(v)) / 3;
                return Math.Sign(tube.GetFaceNormal(f).Dot(new Vector3d(c.x, c.y, 0)));
            }).Distinct();
            Assert.That(sides, Has.Exactly(1).Items);
        }
    }
}
