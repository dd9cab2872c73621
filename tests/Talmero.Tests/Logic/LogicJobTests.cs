/*
 * Adds an attachment to tooth 31 in the selected item of the second plan, sends two moves through
 * the command bus, and checks what each left on the attachment's record: the oversized scale
 * clamped, the deep offset not taken. The case is the one ProgramSetup imported for the whole run.
 */
using System.Linq;
using NUnit.Framework;
using Talmero.App;
using Talmero.App.Logic;
using Talmero.Core;

namespace Talmero.Tests.Logic
{
    /// <summary>
    /// The rules of the attachment moves through the command bus, on the imported sample case.
    /// </summary>
    public class LogicJobTests
    {
        /// <summary>
        /// ProgramSetup.Run does its work only on its first call, so this fixture reuses the case
        /// if another fixture imported it.
        /// </summary>
        [OneTimeSetUp]
        public void Import() => ProgramSetup.Run();

        [Test]
        public void AnAttachmentsSizeIsClampedAndATooDeepOffsetRefused()
        {
            var plan = ProgramSetup.Plans.Plans[1];
            ProgramSetup.Invoke(PlanCommand.CreateItemSelect(plan));
            var attachStep = TreatmentPlanHelper.FindAttachStep(plan.FindSelectedRow().StepInfo.Staging.stepList);
            var tooth = attachStep.infoContainers[new ToothId(31)];
            ProgramSetup.AddAttachment(new ToothId(31), AttachSource.Basic, new Vector3d(0, 1, 0));
            var added = tooth.attachInfos.Single();

            var selection = ProgramSetup.Session.Display;
            selection.BeginAttachSelect(plan.PlanHeader.SelectedStepIndex);
            var attachment = new ToothRenderData(new MeshRenderObject()) { SelectedTooth = new ToothId(31), ToothRecord = tooth, AttachmentRecord = added };
            // A size of 20 mesh units is clamped to the largest, 8; a depth of 5 is refused.
            ProgramSetup.Invoke(new AttachMoveCommand(new AttachMoveInfo
            {
                attachRenderInfo = attachment, newLocalPosition = new Vector3d(0, 2, 0), newLocalRotation = Quaterniond.Identity,
                newScale = new Vector3d(20, 1, 1), newDeltaTranslate = new Vector3d(0, 0, 1),
            }));
            // ProgramSetup writes the tetrahedron as the attachment mesh, and its bounding box is
            // 1 wide, so scale times width must come to 8.
            Assert.That(added.attachLocalScale.x * IData.MeshTests.Tetrahedron().GetBoundingBox().Width, Is.EqualTo(8).Within(1e-6));
            ProgramSetup.Invoke(new AttachMoveCommand(new AttachMoveInfo { attachRenderInfo = attachment, newDeltaTranslate = new Vector3d(0, 0, 5) }));
            // The first move's depth of 1 stays because the second, at 5, was refused.
            Assert.That(added.attachDeltaTranslate.z, Is.EqualTo(1));
            selection.ResetAndDeactivate();

            ProgramSetup.Invoke(new AttachEditCommand(attachment));
        }
    }
}
