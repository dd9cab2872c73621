/*
 * Checks that a RenderManager linked to a RenderHandler mirrors each engine-neutral scene node as
 * a Unity render item and keeps it in step. Before each test the abstract fixture builds one game
 * object holding a MaterialProvider, whose private list is filled by reflection, and a
 * RenderManager pointed at that provider and linked to a fresh handler. Tests add nodes through
 * the handler, step a frame where the manager's work is deferred, and find items by searching the
 * item components under that object. The assertions cover item kinds and components, the flipped z
 * axis, mesh, line, spline and volume content, per-item material instances, and the camera queries
 * behind TalmeroPhysics.
 */
using System;
using System.Collections.Generic;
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
    /// A RenderManager linked to a RenderHandler, as the program joins them: the manager and its
    /// MaterialProvider on one game object, base materials given as the inspector would.
    /// </summary>
    public abstract class RenderSceneFixture
    {
        /// <summary>
        /// ItemOf searches only beneath this object, so every item the manager makes is expected to
        /// sit in its hierarchy.
        /// </summary>
        protected GameObject Root;
        protected RenderManager Manager;
        protected RenderHandler Handler;

        /// <summary>
        /// A base material with the properties its shader would declare.
        /// </summary>
        protected static Material BaseMaterial(string name)
        {
            // The name becomes the resource path Materials/<name>.
            var material = Resources.Load<Material>("Materials/" + name);
            // Giving the material these two properties lets the material test read _Color back as
            // white on an untouched instance and flip _Opacity.
            material.SetColor("_Color", Color.white);
            material.SetFloat("_Opacity", 1f);
            return material;
        }

        [SetUp]
        public void LinkScene()
        {
            // Scene meshes such as the tetrahedron are built by the tests, so the mesh library is
            // set up before any node is made.
            MeshTests.InitializeOnce();
            Root = new GameObject("Render");
            var provider = Root.AddComponent<MaterialProvider>();
            // The list is a private field, filled here as the inspector would fill it; this must
            // happen before Initialize reads it.
            Fields.Set(provider, "_materialList", new List<MaterialEntry>
            {
                new MaterialEntry { name = "Tooth", material = BaseMaterial("Tooth") },
                new MaterialEntry { name = VolumeRenderObject.MaterialName, material = BaseMaterial(VolumeRenderObject.MaterialName) },
            });
            provider.Initialize();
            Manager = Root.AddComponent<RenderManager>();
            // The provider is handed to the manager before linking, so items made from then on can
            // resolve their materials.
            Fields.Set(Manager, "_matProvider", provider);
            // A new handler for every test keeps nodes from one test out of the next.
            Handler = new RenderHandler();
            Manager.LinkRenderHandler(Handler);
        }

        [TearDown]
        public void DestroyScene()
        {
            // Unity destroys objects at the end of the frame, so the step below lets the old scene
            // disappear before the next SetUp.
            UnityEngine.Object.Destroy(Root);
            Frames.Step();
        }

        /// <summary>
        /// The live render item the manager made for the node, found in the Unity hierarchy.
        /// </summary>
        protected RenderItemBase ItemOf(RenderObject node) => Root.GetComponentsInChildren<RenderItemComponent>(true)
            .Select(c => c.Item).SingleOrDefault(item => item != null && item.RenderObject == node);

        /// <summary>
        /// A mesh node "tooth" showing the given scene mesh (the tetrahedron if none), a frame
        /// later: the node, its item and the item's Unity mesh.
        /// </summary>
        protected (MeshRenderObject node, MeshRenderItem item, Mesh mesh) MeshItem(IMesh scene = null)
        {
            // The node is added without a parent, at the scene root.
            var node = Handler.AddNode<MeshRenderObject>("tooth");
            node.SetMesh(scene ?? MeshTests.Tetrahedron());
            // The Unity mesh is built a frame after the scene mesh is set, so it is read only
            // after this step.
            Frames.Step();
            var item = (MeshRenderItem)ItemOf(node);
            return (node, item, item.GetComponent<MeshFilter>().sharedMesh);
        }

        /// <summary>
        /// Two 4x4x4 slices apart in x: the half x &lt; 2 holds `low`, the other `high` (Int16).
        /// </summary>
        protected sealed class SplitVolume : IVolume
        {
            /// <summary>
            /// Sixty-four Int16 values, one per voxel of the 4x4x4 grid.
            /// </summary>
            private readonly short[] _voxels;

            public SplitVolume(short low, short high)
            {
                _voxels = new short[64];
                // With x running fastest, i % 4 is the x index: i = 6 gives x = 2, so that voxel
                // holds high.
                for (int i = 0; i < 64; i++) _voxels[i] = i % 4 < 2 ? low : high;
            }

            public VoxelType VoxelType => VoxelType.Int16;
            public Vector3i Dimension => new Vector3i(4, 4, 4);
            public Vector3d Space => Vector3d.One;
            /// <summary>
            /// Dimension times unit spacing: 4 x 1 = 4 on each axis, the local scale the volume
            /// test expects.
            /// </summary>
            public Vector3d Scale => new Vector3d(4, 4, 4);
            public Vector3d Origin => Vector3d.Zero;
            public Matrix3d Direction => new Matrix3d(new double[] { 1, 0, 0, 0, 1, 0, 0, 0, 1 });
            public long VoxelCount => _voxels.Length;
            /// <summary>
            /// 64 voxels of 2 bytes each, 128 bytes.
            /// </summary>
            public long BufferByteLength => _voxels.Length * sizeof(short);
            /// <summary>
            /// No raw pointer is offered; the voxels are only reachable through CopyVoxelsTo.
            /// </summary>
            public IntPtr RawBuffer => IntPtr.Zero;
            public void CopyVoxelsTo(Array destination) => Array.Copy(_voxels, destination, _voxels.Length);
            public void Dispose() { }
        }
    }

    /// <summary>
    /// Part 004's jobs: a render item for each kind of scene object, kept in step as the scene
    /// changes; each item's material; the physics facade wired to the cameras.
    /// </summary>
    public class RenderManagerTests : RenderSceneFixture
    {
        /// <summary>
        /// Any kind not listed, "volume" among them, falls to the default branch and makes a volume
        /// node.
        /// </summary>
        private RenderObject Add(string kind, string path) => kind switch
        {
            "mesh" => Handler.AddNode<MeshRenderObject>(path),
            "line" => Handler.AddNode<LineRenderObject>(path),
            "spline" => Handler.AddNode<SplineRenderObject>(path),
            "sphere" => Handler.AddNode<SphereRenderObject>(path),
            "box" => Handler.AddNode<BoxRenderObject>(path),
            "cylinder" => Handler.AddNode<CylinderRenderObject>(path),
            _ => Handler.AddNode<VolumeRenderObject>(path),
        };

        /// <summary>
        /// Each case pairs a kind with its item type and one component its game object must carry;
        /// box and cylinder are recognised by their colliders.
        /// </summary>
        [TestCase("mesh", typeof(MeshRenderItem), typeof(MeshRenderer))]
        [TestCase("line", typeof(LineRenderItem), typeof(LineRenderer))]
        [TestCase("spline", typeof(SplineRenderItem), typeof(MeshRenderer))]
        [TestCase("sphere", typeof(SphereRenderItem), typeof(MeshRenderer))]
        [TestCase("box", typeof(BoxRenderItem), typeof(BoxCollider))]
        [TestCase("cylinder", typeof(CylinderRenderItem), typeof(CapsuleCollider))]
        [TestCase("volume", typeof(VolumeRenderItem), typeof(MeshRenderer))]
        public void EachSceneObjectGetsAnItemThatFollowsItAndGoesWithIt(string kind, Type itemType, Type component)
        {
            // The parent node comes first so the child's item can be parented under the jaw item's
            // transform.
            var jaw = Handler.AddNode<EmptyObject>("jaw");
            var node = Add(kind, "jaw/" + kind);

            var item = ItemOf(node);
            Assert.That(item, Is.InstanceOf(itemType));
            Assert.That(item.GameObject.GetComponent(component), Is.Not.Null);
            Assert.That(item.GameObject.name, Is.EqualTo(kind));
            Assert.That(item.Transform.parent, Is.SameAs(ItemOf(jaw).Transform));

            // The engine's z runs the other way.
            node.LocalPosition = new Vector3d(1, 2, 3);
            // Only z changes sign: (1, 2, 3) in the scene is (1, 2, -3) in Unity.
            AssertClose(item.Transform.localPosition, new Vector3(1, 2, -3));
            // Visibility reaches activeSelf at once, with no frame step.
            node.Visible = false;
            Assert.That(item.GameObject.activeSelf, Is.False);
            Frames.Step();

            var unityObject = item.GameObject;
            // The item goes away a frame after the node is destroyed; Unity's overloaded == then
            // reports the old game object as null, while the parent's item stays.
            node.DestroyNode();
            Frames.Step();
            Assert.That(item.Destroyed, Is.True);
            Assert.That(unityObject == null, Is.True);
            Assert.That(ItemOf(node), Is.Null);
            Assert.That(ItemOf(jaw), Is.Not.Null);
        }

        [Test]
        public void MeshItemOverAnObjectWithAnotherColliderKeepsThatCollider()
        {
            // This game object is made by hand and already has a BoxCollider, so the item is built
            // directly rather than through the handler.
            var unityObject = new GameObject("tooth");
            unityObject.AddComponent<BoxCollider>();
            var node = new MeshRenderObject();
            node.SetMesh(MeshTests.Tetrahedron());
            var item = new MeshRenderItem(node, unityObject);
            item.UpdateRenderMesh();
            // With a collider already present, no MeshCollider is added and the box stays.
            Assert.That(item.MeshCollider, Is.Null);
            Assert.That(unityObject.GetComponent<Collider>(), Is.InstanceOf<BoxCollider>());
            // Four tetrahedron faces of three indices each make 12.
            Assert.That(unityObject.GetComponent<MeshFilter>().sharedMesh.triangles, Has.Length.EqualTo(12));
            UnityEngine.Object.Destroy(unityObject);
        }

        [Test]
        public void MeshItemCarriesTheSceneMeshVerticesAndFaces()
        {
            var scene = MeshTests.Tetrahedron();
            var (node, item, mesh) = MeshItem(scene);
            // Picking and drawing use the very same Unity mesh.
            Assert.That(item.MeshCollider.sharedMesh, Is.SameAs(mesh));
            MeshAPI.ExtractMeshData(scene, out Vector3d[] vertices, out Vector3i[] faces);
            Vector3[] corners = mesh.vertices;
            int[] triangles = mesh.triangles;
            // Three indices per scene face.
            Assert.That(triangles, Has.Length.EqualTo(faces.Length * 3));
            Assert.That(mesh.normals, Has.Length.EqualTo(corners.Length));

            // Each triangle is its scene face in the engine's coordinates, turned the other way
            // round for the left-handed engine.
            for (int r = 0; r < faces.Length; r++)
            {
                // MappedFaceId turns Unity triangle r into its scene face, since the two orders
                // need not match.
                var face = faces[item.MappedFaceId(r).Id];
                // Corners are taken x, z, y, which reverses each face's winding for the
                // left-handed engine.
                AssertClose(corners[triangles[3 * r]], vertices[face.x].Convert(true));
                AssertClose(corners[triangles[3 * r + 1]], vertices[face.z].Convert(true));
                AssertClose(corners[triangles[3 * r + 2]], vertices[face.y].Convert(true));
            }

            // A moved vertex reaches the Unity mesh once the scene mesh says it changed.
            node.Mesh.SetVertexPosition(new VertId(3), new Vector3d(0, 0, 2));
            // MeshUpdate is the signal that makes the item copy the moved vertex.
            node.MeshUpdate();
            // Scene (0, 0, 2) becomes Unity (0, 0, -2); three copies are expected, one for each
            // face at vertex 3, as the Unity mesh keeps a corner per face.
            Assert.That(mesh.vertices.Count(v => v == new Vector3(0, 0, -2)), Is.EqualTo(3));
        }

        [Test]
        public void LineItemFollowsThePoints()
        {
            var node = Handler.AddNode<LineRenderObject>("line");
            var line = ItemOf(node).GetComponent<LineRenderer>();

            // Three points set plus one added give four positions, copied over without a frame
            // step.
            node.SetPoints(new[] { new Vector3d(0, 0, 0), new Vector3d(1, 0, 0), new Vector3d(1, 1, 0) });
            node.AddPoint(new Vector3d(1, 1, 1));
            Assert.That(line.positionCount, Is.EqualTo(4));
            for (int i = 0; i < 4; i++)
                AssertClose(line.GetPosition(i), node.Points[i].Convert(true));

            node.SetLineWidth(0.25);
            node.SetLineClose(true);
            node.SetLineViewWorld(false);
            // Width applies to both ends, closing maps to loop, and a non-world view means local
            // space.
            Assert.That((line.startWidth, line.endWidth, line.loop, line.useWorldSpace), Is.EqualTo((0.25f, 0.25f, true, false)));

            node.ClearPoints();
            Assert.That(line.positionCount, Is.EqualTo(0));
        }

        [Test]
        public void SplineItemBuildsATubeAroundTheCurve()
        {
            var node = Handler.AddNode<SplineRenderObject>("arch");
            node.controlPoints.AddRange(new[] { new Vector3d(0, 0, 0), new Vector3d(2, 1, 0), new Vector3d(4, 0, 1) });
            Frames.Step();

            var mesh = ItemOf(node).GetComponent<MeshFilter>().sharedMesh;
            // Two curves of 8 segments give 17 rings of 6 + 1 vertices, 6 quads between each.
            Assert.That(mesh.vertexCount, Is.EqualTo(17 * 7));
            // 16 gaps x 6 quads x 2 triangles x 3 indices = 576, written as 16 * 6 * 6.
            Assert.That(mesh.triangles, Has.Length.EqualTo(16 * 6 * 6));
            // The first seven vertices form the first ring, 0.3 from the first control point, the
            // radius used when none is set.
            Vector3 start = node.controlPoints[0].Convert(true);
            foreach (var v in mesh.vertices.Take(7))
                Assert.That(Vector3.Distance(v, start), Is.EqualTo(0.3f).Within(1e-4f));

            // After a new radius the same Unity mesh object is rebuilt, so the earlier reference
            // shows the change.
            node.Radius = 0.5;
            Frames.Step();
            Assert.That(Vector3.Distance(mesh.vertices[0], start), Is.EqualTo(0.5f).Within(1e-4f));
        }

        [Test]
        public void VolumeItemUploadsTheVolumeAndFeedsItsMaterial()
        {
            var node = Handler.AddNode<VolumeRenderObject>("ct");
            // The low half holds -1000 and the high half 2000, which come back as DataMin and
            // DataMax.
            node.SetVolume(new SplitVolume(-1000, 2000));
            Frames.Step();

            var item = (VolumeRenderItem)ItemOf(node);
            var material = item.GetComponent<MeshRenderer>().sharedMaterials.Single();
            var data = (Texture3D)material.GetTexture("_DataTex");
            // The 4x4x4 Int16 volume arrives as a 4x4x4 texture in R16 format.
            Assert.That((data.width, data.height, data.depth, data.format), Is.EqualTo((4, 4, 4, TextureFormat.R16)));
            Assert.That(material.GetTexture("_TFTex"), Is.Not.Null);
            Assert.That(material.GetTexture("_NoiseTex"), Is.Not.Null);
            // Size is (x, y, z) with w left at 0.
            Assert.That(material.GetVector("_TextureSize"), Is.EqualTo(new Vector4(4, 4, 4, 0)));
            Assert.That((item.RenderData.DataMin, item.RenderData.DataMax), Is.EqualTo((-1000.0, 2000.0)));
            // A new volume item renders in direct volume mode with lighting on.
            Assert.That(material.IsKeywordEnabled("MODE_DVR") && material.IsKeywordEnabled("LIGHTING_ON"), Is.True);
            AssertClose(item.Transform.localScale, new Vector3(4, 4, 4));

            // These changes are applied on the next frame: MIP replaces DVR, lighting is switched
            // off and the window goes to _MinVal and _MaxVal.
            node.SetRenderMode(VolumeRenderMode.MaximumIntensityProjection);
            node.SetVisibleWindow(0.2, 0.8);
            node.SetLightingEnabled(false);
            Frames.Step();
            Assert.That(material.IsKeywordEnabled("MODE_MIP") && !material.IsKeywordEnabled("MODE_DVR"), Is.True);
            Assert.That(material.IsKeywordEnabled("LIGHTING_ON"), Is.False);
            Assert.That((material.GetFloat("_MinVal"), material.GetFloat("_MaxVal")), Is.EqualTo((0.2f, 0.8f)));
        }

        [Test]
        public void EachItemGetsItsOwnInstanceOfItsMaterial()
        {
            var first = Handler.AddNode<MeshRenderObject>("first");
            var second = Handler.AddNode<SphereRenderObject>("second");
            // Both items ask for "Tooth", yet each ends up with its own Unity instance.
            var firstMaterial = MaterialHandler.Instance.CreateOrFindMaterial("Tooth");
            var secondMaterial = MaterialHandler.Instance.CreateOrFindMaterial("Tooth");
            first.AddMaterial(firstMaterial);
            second.AddMaterial(secondMaterial);

            var firstUnity = ItemOf(first).GetComponent<MeshRenderer>().sharedMaterials.Single();
            var secondUnity = ItemOf(second).GetComponent<MeshRenderer>().sharedMaterials.Single();
            Assert.That(firstUnity, Is.Not.SameAs(secondUnity));
            Assert.That(firstUnity.name, Is.EqualTo("Materials/Tooth(Clone)"));

            // The scene material's properties are the Unity material's; one the shader lacks is
            // dropped.
            firstMaterial.SetColorf("_Color", new Colorf(1, 0, 0, 1));
            // A bool set on a float property reads back as false.
            firstMaterial.SetBool("_Opacity", false);
            // The shader declares no _Missing, so the value never reaches the Unity material.
            firstMaterial.SetFloat("_Missing", 3);
            Assert.That(firstUnity.GetColor("_Color"), Is.EqualTo(Color.red));
            Assert.That(secondUnity.GetColor("_Color"), Is.EqualTo(Color.white));
            Assert.That(firstMaterial.GetBool("_Opacity"), Is.False);
            Assert.That(firstUnity.HasProperty("_Missing"), Is.False);

            // Removing a unique material destroys its Unity instance with it.
            first.RemoveMaterial(firstMaterial);
            Frames.Step();
            Assert.That(ItemOf(first).GetComponent<MeshRenderer>().sharedMaterials, Is.Empty);
            Assert.That(firstUnity == null, Is.True);
            Assert.That(secondUnity == null, Is.False);
        }

        [Test]
        public void PhysicsInjectorWiresTalmeroPhysicsToTheCameras()
        {
            var cameraObject = new GameObject("Camera");
            // Parented under Root so teardown removes the camera as well.
            cameraObject.transform.SetParent(Root.transform);
            cameraObject.transform.position = new Vector3(0, 0, -10);
            var cameras = SingletonBase<TalmeroCameraManager>.Instance;
            // A unique name lets registration succeed in every run.
            var camera = new TalmeroUnityCamera(cameraObject.AddComponent<Camera>(), "render-" + Guid.NewGuid());
            Assert.That(cameras.RegisterCamera(camera), Is.True);
            // The camera's id is its place in the manager's iteration order.
            int camId = cameras.AllCameraIter().ToList().IndexOf(camera);

            // Inject must run before any TalmeroPhysics query below.
            TalmeroPhysicsInjector.Inject();

            // The screen centre looks down the camera's axis: Unity's +z is the scene's -z.
            var centre = new Vector2i(Screen.width / 2, Screen.height / 2);
            Ray3f ray = TalmeroPhysics.GetScreenRay3(camId, centre);
            Assert.That((ray.direction - new Vector3f(0, 0, -1)).Length, Is.LessThan(1e-5));
            // The camera is at Unity z -10, scene z 10, and the ray starts 0.3 nearer, the default
            // near clip distance.
            Assert.That(ray.origin.z, Is.EqualTo(10 - 0.3).Within(1e-4));
            Vector3d up = TalmeroPhysics.GetScreenDirectionUp(camId, centre);
            Vector3d right = TalmeroPhysics.GetScreenDirectionRight(camId, centre);
            AssertClose(up, new Vector3d(0, 1, 0), 1e-6);
            // Only the size of right.x is checked; its sign is left open.
            Assert.That(Math.Abs(right.x), Is.EqualTo(1).Within(1e-6));

            Input.SimulateMousePosition(new Vector2(12.7f, 30.2f));
            Frames.Step();
            // Fractional mouse coordinates are truncated: (12.7, 30.2) becomes (12, 30).
            Assert.That(TalmeroPhysics.GetMouseScreenPos(), Is.EqualTo(new Vector2i(12, 30)));
            // Nothing is hit: the stand-in has no physics world.
            Assert.That(TalmeroPhysics.Raycast(ray, out _), Is.False);
            // The view raycast gives the same result as the plain one.
            Assert.That(TalmeroPhysics.RaycastView(ray, out _), Is.False);
        }
    }
}
