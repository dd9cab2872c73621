/*
 * Each test builds scene nodes through the fixture's Handler, looks up the Unity-side render item
 * with ItemOf, and checks the Unity mesh, line, renderer or raycaster against values worked out
 * from the scene. Frames.Step runs a frame on this thread as the main thread. Mesh colours,
 * shading and the placeholder takeover are checked only after such a frame. Line points and
 * material slots are checked straight after the scene change.
 */
using System.Linq;
using NUnit.Framework;
using Talmero.App;
using Talmero.App.Render;
using Talmero.Core;
using Talmero.IData;
using Talmero.Render;
using Talmero.Tests.IData;
using UnityEngine;
using static Talmero.Tests.Vectors;

namespace Talmero.Tests.AppRender
{
    /// <summary>
    /// The rules the render items rest on: face maps and mesh layouts, line and material events,
    /// placeholders replaced in place, the volume's data window and picking.
    /// </summary>
    public class RenderRulesTests : RenderSceneFixture
    {
        [Test]
        public void UnityTrianglesMapBackToTheLiveSceneFaces()
        {
            // The tetrahedron has four faces, which is twelve triangle indices as the placeholder
            // test shows, so removing face 1 leaves three.
            var scene = MeshTests.Tetrahedron();
            scene.RemoveFace(new FaceId(1), true);
            // MeshItem gives back the scene node, its render item and the Unity mesh that item
            // fills.
            var (node, item, mesh) = MeshItem(scene);
            // Three live faces of four: render triangles 0, 1, 2 are faces 0, 2, 3.
            Assert.That(mesh.triangles, Has.Length.EqualTo(9));
            // Nine vertices for three triangles: by default each face keeps its own three corners,
            // as twelve corners for four faces in the layout test also shows.
            Assert.That(mesh.vertexCount, Is.EqualTo(9));
            Assert.That(Enumerable.Range(0, 3).Select(r => item.MappedFaceId(r).Id), Is.EqualTo(new[] { 0, 2, 3 }));
            // Render triangle 3 lies past the three that exist, and -1 lies before them; both map
            // to the invalid id rather than throwing.
            Assert.That(item.MappedFaceId(3), Is.EqualTo(FaceId.InvalidId));
            Assert.That(item.MappedFaceId(-1), Is.EqualTo(FaceId.InvalidId));

            // Listed render triangles take face colours on their own three corners.
            node.ColorAction(MeshColorAction.Create, MeshColorType.Face);
            // The indices here are render triangles, not face ids: 2 is face 3 and takes corners 6
            // to 8, and 1 is face 2 and takes corners 3 to 5.
            node.SetColors(new[] { 2 }, new Colorf(1, 0, 0, 1), MeshColorType.Face);
            node.AddColors(new[] { 1 }, new Colorf(0, 1, 0, 1), MeshColorType.Face);
            // The colours reach the Unity mesh only after a frame has run.
            Frames.Step();
            var none = new Color(0, 0, 0, 0);
            // Render triangle 0 was never coloured and keeps all-zero corners.
            Assert.That(mesh.colors, Is.EqualTo(new[] { none, none, none, Color.green, Color.green, Color.green, Color.red, Color.red, Color.red }));
            node.RemoveColors(new[] { 2 }, MeshColorType.Face);
            Frames.Step();
            // A removed colour turns into white with zero alpha, which differs from the all-zero
            // corners of a triangle never coloured.
            Assert.That(mesh.colors.Skip(6), Is.EqualTo(Enumerable.Repeat(new Color(1, 1, 1, 0), 3)));
        }

        [Test]
        public void MeshLayoutFollowsShadingAndColours()
        {
            // The default scene has four faces, so the unshared layout has 4 × 3 = 12 corners,
            // each with a normal.
            var (node, _, mesh) = MeshItem();
            // At first each face has its own corners, with the engine's normals.
            Assert.That((mesh.vertexCount, mesh.normals.Length), Is.EqualTo((12, 12)));

            // Vertex colours share the corners: one colour per scene vertex.
            node.ColorAction(MeshColorAction.Create, MeshColorType.Vertex);
            node.SetColors(new Colorf(1, 0, 0, 1), MeshColorType.Vertex);
            Frames.Step();
            // Vertex colours force shared corners: twelve collapse to the scene's four vertices,
            // with one colour each.
            Assert.That(mesh.vertexCount, Is.EqualTo(4));
            Assert.That(mesh.colors, Is.EqualTo(Enumerable.Repeat(Color.red, 4)));

            // Flat shading is refused while vertex colours are on, and the node is told so.
            node.SetFlatShading(false);
            // Asking for flat shading while vertex colours are on is refused, and after the frame
            // the node reads false again.
            node.SetFlatShading(true);
            Frames.Step();
            Assert.That(node.FlatShading, Is.False);
            Assert.That(mesh.vertexCount, Is.EqualTo(4));

            // Without colours, flat shading unshares the corners and each face gets one normal.
            node.ColorAction(MeshColorAction.Clear, MeshColorType.Vertex);
            // With the vertex colours cleared, the same request is honoured.
            node.SetFlatShading(true);
            Frames.Step();
            Assert.That(mesh.colors, Is.Empty);
            Assert.That(mesh.vertexCount, Is.EqualTo(12));
            var normals = mesh.normals;
            for (int f = 0; f < 4; f++)
                Assert.That(normals[3 * f + 1] == normals[3 * f] && normals[3 * f + 2] == normals[3 * f], Is.True);

            // Face colours: three per face, on the unshared corners.
            node.ColorAction(MeshColorAction.Create, MeshColorType.Face);
            node.SetColors(new Colorf(0, 1, 0, 1), MeshColorType.Face);
            Frames.Step();
            // Face colours keep the unshared layout: 4 faces × 3 corners = 12 green colours.
            Assert.That(mesh.colors, Is.EqualTo(Enumerable.Repeat(Color.green, 12)));
        }

        [Test]
        public void LinePositionsFollowEveryKindOfListChange()
        {
            var node = Handler.AddNode<LineRenderObject>("line");
            // The render item draws the line with Unity's LineRenderer, whose positions are read
            // back below.
            var line = ItemOf(node).GetComponent<LineRenderer>();
            var points = node.Points;
            // Compares the count and every position, so a missed event shows up as a stale or
            // shifted point; the change label names the failing step.
            void AssertSame(string change)
            {
                Assert.That(line.positionCount, Is.EqualTo(points.Count), change);
                for (int i = 0; i < points.Count; i++)
                    Assert.That(line.GetPosition(i), Is.EqualTo(points[i].Convert(true)), change);
            }

            // No frame runs between these changes, so each list event has to reach the
            // LineRenderer at once; the counts go 3, 4, 4, 4, 3, 2, 0.
            node.AddPoints(new[] { new Vector3d(0, 0, 0), new Vector3d(1, 0, 0), new Vector3d(2, 0, 0) });
            AssertSame("added at the end");
            points.Insert(1, new Vector3d(0.5, 1, 0));
            AssertSame("inserted inside");
            points[0] = new Vector3d(0, 0, 5);
            AssertSame("set");
            // The value is left as it is; only the item-changed event is raised.
            points.NotifyItemChanged(2);
            AssertSame("changed in place");
            points.RemoveAt(points.Count - 1);
            AssertSame("last removed");
            points.RemoveAt(0);
            AssertSame("first removed");
            // Removes the last two points and leaves the list empty, so the line must end with
            // zero positions.
            points.RemoveRange(0, 2);
            AssertSame("range removed");
        }

        [Test]
        public void MaterialSlotsFollowTheSceneMaterialList()
        {
            var node = Handler.AddNode<MeshRenderObject>("tooth");
            var renderer = ItemOf(node).GetComponent<MeshRenderer>();
            // A second material, here with the volume's material name, gives two distinct entries
            // to order.
            var a = MaterialHandler.Instance.CreateOrFindMaterial("Tooth");
            var b = MaterialHandler.Instance.CreateOrFindMaterial(VolumeRenderObject.MaterialName);
            var provider = Root.GetComponent<MaterialProvider>();
            // Maps a scene material to the Unity material the root's provider holds for it.
            Material Unity(MaterialObject m) => provider.FindMaterial(m).UnityMaterial;

            node.AddMaterial(a);
            // Inserting at index 0 puts b ahead of a, and the renderer's slots follow that order.
            node.InsertMaterial(b, 0);
            Assert.That(renderer.sharedMaterials, Is.EqualTo(new[] { Unity(b), Unity(a) }));
            node.RemoveMaterial(a);
            Assert.That(renderer.sharedMaterials, Is.EqualTo(new[] { Unity(b) }));
            // Clearing leaves one empty slot.
            node.RemoveMatrialAll();
            Assert.That(renderer.sharedMaterials, Is.EqualTo(new Material[] { null }));

            // A sphere drops the primitive's default material; a box keeps it and takes none.
            var sphere = Handler.AddNode<SphereRenderObject>("sphere");
            var box = Handler.AddNode<BoxRenderObject>("box");
            // The sphere's renderer ends with no slots at all.
            Assert.That(ItemOf(sphere).GetComponent<MeshRenderer>().sharedMaterials, Is.Empty);
            var boxRenderer = ItemOf(box).GetComponent<MeshRenderer>();
            // The box starts with exactly one material, which Single also checks.
            var boxDefault = boxRenderer.sharedMaterials.Single();
            box.AddMaterial(MaterialHandler.Instance.CreateOrFindMaterial("Tooth"));
            // Adding a scene material to the box changes nothing: its one slot still holds the
            // same default object.
            Assert.That(boxRenderer.sharedMaterials.Single(), Is.SameAs(boxDefault));
        }

        [Test]
        public void MeshTakesOverTheEmptyPlaceholderInPlace()
        {
            // An empty node stands at the path first, with a child node below it.
            var placeholder = Handler.AddNode<EmptyObject>("jaw/tooth");
            var crown = Handler.AddNode<EmptyObject>("jaw/tooth/crown");
            // The Unity object is kept so the test can check that the mesh reuses it rather than
            // making a new one.
            var unityObject = ItemOf(placeholder).GameObject;

            // Adding a mesh node at the same path replaces the placeholder in the scene.
            var mesh = Handler.AddNode<MeshRenderObject>("jaw/tooth");
            mesh.SetMesh(MeshTests.Tetrahedron());
            Frames.Step();

            var item = ItemOf(mesh);
            Assert.That(Handler.FindNode("jaw/tooth"), Is.SameAs(mesh));
            Assert.That(item, Is.InstanceOf<MeshRenderItem>());
            Assert.That(item.GameObject, Is.SameAs(unityObject));
            // The placeholder node no longer has a render item of its own.
            Assert.That(ItemOf(placeholder), Is.Null);
            // The child's transform now hangs under the new item's transform, so the hierarchy
            // carries over.
            Assert.That(ItemOf(crown).Transform.parent, Is.SameAs(item.Transform));
            // Twelve indices are the tetrahedron's four triangles, so the mesh was uploaded on
            // that frame.
            Assert.That(item.GetComponent<MeshFilter>().sharedMesh.triangles, Has.Length.EqualTo(12));

            // The placeholder's node no longer drives the object.
            placeholder.LocalPosition = new Vector3d(5, 0, 0);
            // Moving the old node leaves the shared object at the origin.
            Assert.That(item.Transform.localPosition, Is.EqualTo(Vector3.zero));
        }

        [Test]
        public void APickedNormalStaysPerpendicularToAStretchedMesh()
        {
            // A triangle in the plane x + z = 1, stretched twice along x: in the world it lies in
            // x / 2 + z = 1.
            var node = new MeshRenderObject();
            // Each vertex satisfies x + z = 1; scaled to (2,0,0), (0,1,1) and (0,-1,1) they
            // satisfy x / 2 + z = 1, so the world normal is along (1, 0, 2).
            node.SetMesh(MeshAPI.CreateMesh(new[] { new Vector3d(1, 0, 0), new Vector3d(0, 1, 1), new Vector3d(0, -1, 1) }, new[] { new Vector3i(0, 1, 2) }));
            node.LocalScale = new Vector3d(2, 1, 1);
            // The ray runs down z at x = 2/3, y = 0 and meets the plane at z = 1 - (2/3) / 2 =
            // 2/3.
            Assert.That(TalmeroPhysics.Raycast(node, new Ray3d(new Vector3d(2.0 / 3, 0, 10), new Vector3d(0, 0, -1)), out MeshRaycastInfo hit), Is.True);
            AssertClose(hit.hit, new Vector3d(2.0 / 3, 0, 2.0 / 3));
            // (2,-1,-1) and (0,2,0) are world edges of the triangle. The local normal (1,0,1)
            // multiplied by the scale would be (2,0,1), whose dot with (2,-1,-1) is 3, so only a
            // normal along (1,0,2) passes both checks.
            Assert.That(Vector3d.Dot(hit.normal, new Vector3d(2, -1, -1)), Is.EqualTo(0).Within(1e-9));
            Assert.That(Vector3d.Dot(hit.normal, new Vector3d(0, 2, 0)), Is.EqualTo(0).Within(1e-9));
        }

        [Test]
        public void VolumeDataIsClampedToTheHounsfieldWindowAndPickedInsideTheVisibleWindow()
        {
            var node = Handler.AddNode<VolumeRenderObject>("ct");
            // The values -2000 and 3500 given to the volume lie outside -1024 to 3071.
            node.SetVolume(new SplitVolume(-2000, 3500));
            var item = (VolumeRenderItem)ItemOf(node);
            // The raycaster is added to the item's Unity object and picks against the data the
            // item uploads.
            var raycaster = item.GameObject.AddComponent<VolumeRaycaster>();
            var fromLeft = new Ray(new Vector3(-10, 0.1f, 0.1f), Vector3.right);
            Assert.That(raycaster.Raycast(fromLeft, out _), Is.False, "nothing uploaded yet");
            // This frame uploads the volume, after which picking can hit.
            Frames.Step();

            // The data range reported is the window's ends, -1024 and 3071, a span of 4096 values.
            Assert.That((item.RenderData.DataMin, item.RenderData.DataMax), Is.EqualTo((-1024.0, 3071.0)));

            // The whole window shows everything: the ray stops where it enters the volume's box,
            // 4 wide around the origin.
            Assert.That(raycaster.Raycast(fromLeft, out var hit), Is.True);
            // The box runs from -2 to 2 on x, so a ray from x = -10 enters at x = -2.
            AssertClose(hit.worldPoint, new Vector3(-2, 0.1f, 0.1f), 1e-3f);

            // Only the dense half shown: the surface is midway between the halves, facing the ray.
            node.SetVisibleWindow(0.5, 1);
            Assert.That(raycaster.Raycast(fromLeft, out hit), Is.True);
            // With only the upper half of the window visible, the first visible voxel is at x = 0,
            // and the normal points back along the ray to -x.
            AssertClose(hit.worldPoint, new Vector3(0, 0.1f, 0.1f), 1e-3f);
            AssertClose(hit.worldNormal, new Vector3(-1, 0, 0), 1e-3f);
            // At y = 3 the ray stays outside the box, whose half-width is 2.
            Assert.That(raycaster.Raycast(new Ray(new Vector3(-10, 3, 0), Vector3.right), out _), Is.False, "passes beside the box");

            // A window starting at 1.5 lies wholly beyond the top of the data, so no voxel is
            // visible.
            node.SetVisibleWindow(1.5, 2);
            Assert.That(raycaster.Raycast(fromLeft, out _), Is.False, "nothing visible");
        }
    }
}
