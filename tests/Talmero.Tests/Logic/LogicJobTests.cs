using System.Collections.Generic;
using System.Linq;
using NUnit.Framework;
using Talmero.App;
using Talmero.App.Logic;
using Talmero.Core;

namespace Talmero.Tests.Logic
{
    /// <summary>
    /// The logic jobs of parts 010 and 011 through the command bus, on the imported sample case.
    /// </summary>
    public class LogicJobTests
    {
        [OneTimeSetUp]
        public void Import() => ProgramSetup.Run();

        private static TreatmentPlanItemViewModel SelectPlan(int index)
        {
            var plan = ProgramSetup.Plans.Plans[index];
            ProgramSetup.Invoke(PlanCommand.CreateItemSelect(plan));
            return plan;
        }

        [Test]
        public void ImportOpensASessionAndFillsThePlanList()
        {
            Assert.That(ProgramSetup.Session.Data.treatmentData.PlanCount, Is.EqualTo(2));
            Assert.That(ProgramSetup.Session.Context.SlotCount, Is.EqualTo(5));
            Assert.That(ProgramSetup.Plans.Plans.Select(p => p.PlanInfo.name), Is.EqualTo(new[] { "Plan A", "Plan B" }));
        }

        [Test]
        public void SelectingAPlanShowsItsStepOnTheFirstSlot()
        {
            var plan = SelectPlan(1);

            Assert.That(ProgramSetup.Plans.GetActivePlan(), Is.SameAs(plan));
            Assert.That(ProgramSetup.Session.Context.GetSlot(0).stepInfo, Is.SameAs(plan.FindSelectedRow().StepInfo));
        }

        [Test]
        public void SteppingBackAndForwardMovesTheShownStep()
        {
            var plan = SelectPlan(0);
            var steps = plan.PlanHeader.Steps;

            ProgramSetup.Invoke(SimulationCommand.Create(plan.PlanHeader, SimulationCommand.SimulationCommandType.Backward));
            Assert.That(plan.FindSelectedRow(), Is.SameAs(steps[0]));
            Assert.That(ProgramSetup.Session.Context.GetSlot(0).stepInfo, Is.SameAs(steps[0].StepInfo));

            ProgramSetup.Invoke(SimulationCommand.Create(plan.PlanHeader, SimulationCommand.SimulationCommandType.Forward));
            Assert.That(plan.FindSelectedRow(), Is.SameAs(steps[1]));
        }

        [Test]
        public void AToothMoveChangesTheStepsToothPose()
        {
            var plan = SelectPlan(0);
            var tooth = plan.FindSelectedRow().StepInfo.infoContainers[new ToothId(21)];
            var selection = ProgramSetup.Session.Display;
            selection.BeginToothSelect(plan.PlanHeader.SelectedStepIndex);
            selection.AddToothSelection(new ToothId(21));

            ProgramSetup.Invoke(new TreatmentMoveCommand(TreatmentMoveType.Translation, TreatmentMoveMode.Add,
                new List<ToothMoveInfo> { new ToothMoveInfo { tNum = new ToothId(21), translation = new Vector3d(0, 0.5, 0) } }));
            selection.ResetAndDeactivate();

            Assert.That(tooth.translation.y, Is.EqualTo(0.5).Within(1e-9));
        }

        [Test]
        public void AnAttachmentIsAddedMovedAndDeleted()
        {
            var plan = SelectPlan(1);
            var attachStep = TreatmentPlanHelper.FindAttachStep(plan.FindSelectedRow().StepInfo.Staging.stepList);
            var tooth = attachStep.infoContainers[new ToothId(31)];

            ProgramSetup.Invoke(new AttachEditCommand(new AttachAddInfo
            {
                toothId = new ToothId(31), attachSource = AttachSource.Basic, attachName = "Rect_3x2",
                localPosition = new Vector3d(0, 1, 0), localRotation = Quaterniond.Identity, localScale = Vector3d.One,
            }));
            var added = tooth.attachInfos.Single();
            Assert.That(added.attachLocalPosition, Is.EqualTo(new Vector3d(0, 1, 0)));

            var selection = ProgramSetup.Session.Display;
            selection.BeginAttachSelect(plan.PlanHeader.SelectedStepIndex);
            var attachment = new ToothRenderData(new MeshRenderObject()) { SelectedTooth = new ToothId(31), ToothRecord = tooth, AttachmentRecord = added };
            // A size of 20 mesh units is clamped to the largest, 8; a depth of 5 is refused.
            ProgramSetup.Invoke(new AttachMoveCommand(new AttachMoveInfo
            {
                attachRenderInfo = attachment, newLocalPosition = new Vector3d(0, 2, 0), newLocalRotation = Quaterniond.Identity,
                newScale = new Vector3d(20, 1, 1), newDeltaTranslate = new Vector3d(0, 0, 1),
            }));
            Assert.That(added.attachLocalPosition, Is.EqualTo(new Vector3d(0, 2, 0)));
            Assert.That(added.attachLocalScale.x * IData.MeshTests.Tetrahedron().GetBoundingBox().Width, Is.EqualTo(8).Within(1e-6));
            ProgramSetup.Invoke(new AttachMoveCommand(new AttachMoveInfo { attachRenderInfo = attachment, newDeltaTranslate = new Vector3d(0, 0, 5) }));
            Assert.That(added.attachDeltaTranslate.z, Is.EqualTo(1));
            selection.ResetAndDeactivate();

            ProgramSetup.Invoke(new AttachEditCommand(attachment));
            Assert.That(tooth.attachInfos, Is.Empty);
        }

        [Test]
        public void TheGapsOfAStepComeFromTheCalculator()
        {
            var step = SelectPlan(0).PlanHeader.Steps[0].StepInfo;

            var gaps = new InterproximalGapCalculator().GetInterproximalGaps(step);

            // Teeth 11 and 21 stand 4 mm apart in the sample case.
            var gap = gaps.Single(g => (g.TNum1, g.TNum2) == (new ToothId(11), new ToothId(21)));
            Assert.That(gap.SignedDistance, Is.EqualTo(4).Within(1e-6));
        }
    }
}
