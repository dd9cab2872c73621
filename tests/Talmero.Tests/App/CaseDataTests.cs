using System;
using System.IO;
using System.Linq;
using NUnit.Framework;
using Talmero.App;
using Talmero.Core;
using Talmero.IData;

namespace Talmero.Tests.App
{
    /// <summary>
    /// The case folder read by SellafenOrthoDataLoader and written by SellafenOrthoDataSaver, and the
    /// attachment and pontic mesh libraries.
    /// </summary>
    public class CaseDataTests : TempFolderFixture
    {
        public CaseDataTests() : base("talmero-case-") { }

        [Test]
        public void CaseLoadsAndSavesItsPlans()
        {
            var data = new SellafenOrthoDataLoader().LoadData(SampleCase.Write(Dir));
            var plans = data.treatmentData.PlanList;
            Assert.That(plans.Select(p => p.name), Is.EqualTo(new[] { "Plan A", "Plan B" }));
            var step = plans[0].stageList[0].stepList[2];
            var tooth = step.infoContainers[new ToothId(11)];
            // The file's z is mirrored: (1, 0, 0) stays, a turn about z keeps its sign.
            Assert.That(tooth.translation, Is.EqualTo(new Vector3d(1, 0, 0)));
            Assert.That(step.iprData.Single().IPRCount, Is.EqualTo(3));
            Assert.That(tooth.attachInfos.Single().attachDeltaRotate, Is.EqualTo(new Vector3d(-5, -10, 15)));
            Assert.That(plans[0].stageList[0].meshData.teethData[new ToothId(31)].ValidFaceCount, Is.EqualTo(4));

            // A third plan, a copy of the first, is built by the saver and read back.
            var copy = new SellafenOrthoDataLoader().LoadData(Dir).treatmentData.PlanList[0];
            copy.name = "Plan C";
            plans.Add(copy);
            new SellafenOrthoDataSaver().SaveData(data, Dir);

            var saved = new SellafenOrthoDataLoader().LoadData(Dir).treatmentData.PlanList;
            Assert.That(saved.Select(p => p.name), Is.EqualTo(new[] { "Plan A", "Plan B", "Plan C" }));
            var savedStep = saved[2].stageList[0].stepList[2];
            var savedTooth = savedStep.infoContainers[new ToothId(11)];
            Assert.That(savedTooth.translation, Is.EqualTo(tooth.translation));
            Assert.That(savedTooth.rotation, Is.EqualTo(tooth.rotation));
            Assert.That(savedStep.iprData.Single().IPRCount, Is.EqualTo(3));
            Assert.That(savedTooth.attachInfos.Single().attachDeltaRotate, Is.EqualTo(new Vector3d(-5, -10, 15)));
            Assert.That(saved[2].stageList[0].meshData.teethData[new ToothId(31)].ValidFaceCount, Is.EqualTo(4));

            // A plan already in the file is written again from memory: a second edit is kept.
            copy.name = "Plan C2";
            new SellafenOrthoDataSaver().SaveData(data, Dir);
            Assert.That(new SellafenOrthoDataLoader().LoadData(Dir).treatmentData.PlanList.Select(p => p.name), Is.EqualTo(new[] { "Plan A", "Plan B", "Plan C2" }));

            // A save that fails tells its caller, and the file keeps the last save.
            plans.Add(null);
            Assert.Throws<InvalidDataException>(() => new SellafenOrthoDataSaver().SaveData(data, Dir));
            Assert.That(new SellafenOrthoDataLoader().LoadData(Dir).treatmentData.PlanList, Has.Count.EqualTo(3));
            // So does a mesh file that cannot be written: here a folder stands in its place.
            plans.RemoveAt(3);
            var toothFile = Path.Combine(Dir, "TreatmentData", "Plan2", "Layer0", "tooth11.vtm");
            File.Delete(toothFile);
            Directory.CreateDirectory(toothFile);
            Assert.Throws<IOException>(() => new SellafenOrthoDataSaver().SaveData(data, Dir));
        }

        [Test]
        public void AttachmentAndPonticMeshesLoadFromTheirFolders()
        {
            Tests.IData.MeshTests.InitializeOnce();
            Directory.CreateDirectory(Path.Combine(Dir, "attach", "mesh"));
            Directory.CreateDirectory(Path.Combine(Dir, "pontic", "mesh"));
            MeshWriter.WriteMesh(Tests.IData.MeshTests.Tetrahedron(), Path.Combine(Dir, "attach", "mesh", "Rect_3x2.stl"), true);
            MeshWriter.WriteMesh(Tests.IData.MeshTests.Tetrahedron(), Path.Combine(Dir, "pontic", "mesh", "UL_1.vtm"), true);

            AttachManager.Instance.SetAttachDirectory(Path.Combine(Dir, "attach"));
            var attach = AttachManager.Instance.GetMesh("Rect_3x2", AttachSource.Basic);
            Assert.That(attach.ValidFaceCount, Is.EqualTo(4));
            Assert.That(AttachManager.Instance.GetMesh("Rect_3x2", AttachSource.Basic), Is.SameAs(attach));
            Assert.That(AttachManager.Instance.GetMesh("Missing", AttachSource.Basic), Is.Null);

            PonticManager.Instance.SetPonticDirectory(Path.Combine(Dir, "pontic"));
            var pontic = PonticManager.Instance.GetMesh("UL_1");
            Assert.That(pontic.ValidVertexCount, Is.EqualTo(4));
            Assert.That(PonticManager.Instance.GetMesh("UL_1", newInstance: true), Is.Not.SameAs(pontic));
        }
    }
}
