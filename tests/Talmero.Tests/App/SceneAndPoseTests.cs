using System;
using NUnit.Framework;
using Talmero.App;
using Talmero.Core;
using Talmero.Render;
using static Talmero.Tests.Vectors;

namespace Talmero.Tests.App
{
    /// <summary>
    /// The engine-neutral scene of part 003 and the tooth pose math of part 008.
    /// </summary>
    public class SceneAndPoseTests
    {
        [Test]
        public void SceneNodesAreFoundMovedAndParented()
        {
            var handler = new RenderHandler();
            var added = 0;
            handler.Subscribe<EmptyObject>(e => { if (e.Notification == NodeNotification.Add) added++; });

            var root = handler.AddNode<EmptyObject>("root");
            var child = handler.AddNode<EmptyObject>("root/teeth/11");
            Assert.That(handler.FindNode("root"), Is.SameAs(root));
            Assert.That(handler.FindNode("root/teeth/11"), Is.SameAs(child));
            Assert.That(added, Is.EqualTo(3));

            // The parent turns 90 degrees about z and moves to (10, 0, 0); the child sits at
            // local (1, 0, 0), so it lands at (10, 1, 0).
            root.LocalPosition = new Vector3d(10, 0, 0);
            root.LocalRotation = Quaterniond.AxisAngleD(Vector3d.AxisZ, 90);
            var teeth = handler.FindNode("root/teeth");
            child.LocalPosition = new Vector3d(1, 0, 0);
            AssertClose(child.Position, new Vector3d(10, 1, 0));
            AssertClose(child.LocalToWorld.Multiply3x4(Vector3d.Zero), new Vector3d(10, 1, 0));

            // Moving the child to the root keeps where it is in the world.
            child.SetParent(null);
            AssertClose(child.Position, new Vector3d(10, 1, 0));
            Assert.That(teeth.FindChild("11"), Is.Null);

            // Rotating about a point takes degrees, like Rotate.
            child.RotateAround(new Vector3d(10, 0, 0), Vector3d.AxisZ, 90);
            AssertClose(child.Position, new Vector3d(9, 0, 0));
        }

        [Test]
        public void ToothPoseMovesTurnsAndRoundTripsThroughItsMatrix()
        {
            var info = new TreatmentToothInfo
            {
                toothNumber = new ToothId(11),
                toothAxis = Matrix4x4d.Translate(new Vector3d(5, 0, 0)),
                rotCenterKey = "crown",
            };
            info.rotCenterDict["crown"] = 2;

            (info.translation, info.rotation) = TreatmentTransformUtils.ComputeTranslate(info.toothAxis, info.translation, info.rotation, 0, Vector3d.AxisX, 3, 0);
            AssertClose(info.translation, new Vector3d(3, 0, 0));

            (info.translation, info.rotation) = TreatmentTransformUtils.ComputeRotate(info.toothAxis, info.translation, info.rotation, 0, Vector3d.AxisZ, 90, 0);
            AssertClose(info.rotation * Vector3d.AxisX, Vector3d.AxisY);

            // The pose matrix, built about the tooth's rotation centre, reads back as the stored
            // pose about centre 0.
            var matrix = TreatmentTransformUtils.GenerateTransform(info);
            var copy = new TreatmentToothInfo { toothNumber = info.toothNumber, toothAxis = info.toothAxis };
            TreatmentTransformUtils.ImportMatrix(copy, matrix);
            AssertClose(copy.translation, info.translation);
            AssertClose(copy.rotation * Vector3d.AxisX, Vector3d.AxisY);
        }
    }
}
