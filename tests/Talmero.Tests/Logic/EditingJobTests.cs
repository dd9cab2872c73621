/*
 * Drives the editing jobs end to end through ProgramSetup, which imports the sample case once and
 * sends each control's command through the command bus. Any message boxes are answered with their
 * first button. The program's parts are singletons, so every test shares one session and one plan
 * list. Each test that starts an edit ends it by accepting, deleting or cancelling, which leaves
 * the two imported plans for the tests that follow. Results are read back from the view models and
 * from the step data the commands change. Keyboard and mouse input is simulated key by key, with
 * frames stepped in between.
 */
using System.Linq;
using NUnit.Framework;
using Talmero.App;
using Talmero.App.Logic;
using Talmero.Core;
using Talmero.IData;
using UnityEngine;

namespace Talmero.Tests.Logic
{
    /// <summary>
    /// The editing jobs, reached through the commands the controls send: a plan edit from start to
    /// accept with a tooth moved by its movement field, the IPR labels, and deleting the copy.
    /// </summary>
    public class EditingJobTests
    {
        /// <summary>
        /// Runs once for the class; ProgramSetup.Run returns at once if an earlier fixture has
        /// already imported the case.
        /// </summary>
        [OneTimeSetUp]
        public void Import() => ProgramSetup.Run();

        [Test]
        public void APlanCopyIsEditedAcceptedAndDeleted()
        {
            var plans = ProgramSetup.Plans;
            ProgramSetup.Click(plans.Plans[0].PlanHeader.AutoPlayToggle);
            // Reads layer 0's IPR item whose first tooth is 11 and joins its tooth-number text and
            // note text. The sample case records an IPR count of 3 between 11 and 21, so exactly
            // one such item is expected; Single throws otherwise.
            string Ipr()
            {
                var pair = SingletonBase<ViewModelManager>.Instance.GetViewModel<ScreenLayerViewModel>().layers[0].IprItems.Single(i => i.FirstTooth == 11);
                return $"{pair.ToothNumberText.Text} {pair.NoteText.Text}";
            }
            var ipr = Ipr();

            // Editing the original makes a viewer copy and edits that, movements first.
            ProgramSetup.Click(plans.DeletePlanButton);
            // After the click, the active plan is the new copy rather than the imported Plan A.
            var copy = plans.GetActivePlan();
            // The copy has a parent plan and carries the viewer flag.
            Assert.That(copy.HasParent && copy.PlanInfo.viewer, Is.True);
            // The attach step the copy gets carries no IPR of its own.
            Assert.That(Ipr(), Is.EqualTo(ipr));
            Assert.That(plans.ActiveButton, Is.EqualTo(ButtonType.Edit));
            // The edit opens in tooth selection mode, so the movement fields act on the selected
            // teeth.
            Assert.That(ProgramSetup.Session.Display.Mode, Is.EqualTo(ToothSelector.SelectMode.Tooth));

            // Holds tooth 21's movement record in the copy's selected row, so the field edit below
            // can be seen on it directly.
            var tooth = copy.FindSelectedRow().StepInfo.infoContainers[new ToothId(21)];
            var before = tooth.translation;
            ProgramSetup.Session.Display.AddToothSelection(new ToothId(21));
            // With tooth 21 selected, setting the X translation field to 1.5 moves that tooth in
            // the copy.
            ProgramSetup.Invoke(ProgramSetup.Options.MovementSettings.TranslationXNumeric.ValueChangeCommand(1.5f));
            Assert.That(tooth.translation, Is.Not.EqualTo(before));
            // The original plan's record for tooth 21 is unchanged: edits land only on the copy.
            Assert.That(plans.Plans[0].FindSelectedRow().StepInfo.infoContainers[new ToothId(21)].translation, Is.EqualTo(before));
            // A turn the other way reads back in the field's range.
            ProgramSetup.Invoke(ProgramSetup.Options.MovementSettings.RotationZNumeric.ValueChangeCommand(-12f));
            Assert.That(ProgramSetup.Options.MovementSettings.RotationZNumeric.ValueFloat, Is.EqualTo(-12).Within(1e-3));

            // Plan A has no attachment step: the copy gets one to place attachments on.
            ProgramSetup.Click(ProgramSetup.Options.SecondViewToggle);
            // The second view toggle switches selection to attachment mode.
            Assert.That(ProgramSetup.Session.Display.Mode, Is.EqualTo(ToothSelector.SelectMode.Attach));
            ProgramSetup.AddAttachment(new ToothId(31), AttachSource.Basic, Vector3d.Zero);
            // FindAttachStep finds the step the copy added, and tooth 31 holds the one attachment
            // just placed.
            Assert.That(TreatmentPlanHelper.FindAttachStep(copy.FindSelectedRow().StepInfo.Staging.stepList).infoContainers[new ToothId(31)].attachInfos, Has.Count.EqualTo(1));

            // This click accepts the edit: the options panel hides and the copy stays as a third
            // plan beside the two imported ones.
            ProgramSetup.Click(plans.SharePlanButton);
            Assert.That(ProgramSetup.Options.Visible, Is.False);
            Assert.That(plans.Plans, Has.Count.EqualTo(3));

            // Deleting the copy asks first; the first button deletes.
            Assert.That(ProgramSetup.Invoke(copy.PlanActionButton.ButtonClickedCommand()), Has.Count.EqualTo(1));
            Assert.That(plans.Plans, Has.Count.EqualTo(2));
            // The session's treatment data drops the copy too, not only the list view model.
            Assert.That(ProgramSetup.Session.TreatmentData.PlanCount, Is.EqualTo(2));
        }

        [Test]
        public void AttachmentsArePlacedResizedAndDeletedAndTeethMovedByKeys()
        {
            var plans = ProgramSetup.Plans;
            // Plan B is selected; its imported attachment step is empty, so the placed attachment
            // below is the only one on tooth 31.
            ProgramSetup.Invoke(PlanCommand.CreateItemSelect(plans.Plans[1]));
            ProgramSetup.Click(plans.DeletePlanButton);
            var copy = plans.GetActivePlan();
            var selection = ProgramSetup.Session.Display;

            // Movements: hold the translation modifier and tap an arrow.
            ProgramSetup.Click(ProgramSetup.Options.FirstViewToggle);
            var tooth = copy.FindSelectedRow().StepInfo.infoContainers[new ToothId(21)];
            var before = tooth.translation;
            selection.AddToothSelection(new ToothId(21));
            // Each key change is followed by two frames so the input handlers see the press and
            // the release in separate frames.
            Input.SimulateKeyDown(KeyCode.LeftAlt);
            Frames.Step(2);
            Input.SimulateKeyDown(KeyCode.RightArrow);
            Frames.Step(2);
            Input.SimulateKeyUp(KeyCode.RightArrow);
            Input.SimulateKeyUp(KeyCode.LeftAlt);
            Frames.Step(2);
            Assert.That(tooth.translation, Is.Not.EqualTo(before));

            // Attachments (shown): arm the first type and place it where a ray from the front
            // meets tooth 31's mesh, as a click there does.
            var header = ProgramSetup.Header;
            // The toggle flips on each click and its state persists across tests, so it is clicked
            // only when it is off.
            if (!header.AttachmentToggle.IsOn) ProgramSetup.Click(header.AttachmentToggle);
            ProgramSetup.Click(ProgramSetup.Options.SecondViewToggle);
            var list = ProgramSetup.Options.AttachmentSettings;
            ProgramSetup.Click(list.AttachmentItems[0].SelectToggle);
            var attachStep = TreatmentPlanHelper.FindAttachStep(copy.FindSelectedRow().StepInfo.Staging.stepList);
            var hitTooth = selection.CurrentModel.CreateTooth(new ToothId(31));
            // SampleCase builds tooth 31 as a tetrahedron with a corner at (0, -20, 0) and 4 mm
            // edges. A ray at x 1, y -19 pointing down z meets its slanted face x + (y + 20) + z =
            // 4 at z = 2.
            Assert.That(TalmeroPhysics.Raycast(hitTooth, new Ray3d(new Vector3d(1, -19, 10), new Vector3d(0, 0, -1)), out MeshRaycastInfo hit), Is.True);
            ProgramSetup.AddAttachment(new ToothId(31), list.AttachmentItems[0].AttachSource, hit.hit);
            // Single holds because the attachment step started empty for tooth 31.
            var placed = attachStep.infoContainers[new ToothId(31)].attachInfos.Single();

            // Select it, make it 5 wide through its size field, then delete it.
            selection.AddAttachment(selection.CurrentModel.AttachmentList.Single(a => a.AttachmentRecord == placed));
            ProgramSetup.Invoke(list.FirstRangeNumeric.ValueChangeCommand(5f));
            // The first range field sets the attachment's local x scale.
            Assert.That(placed.attachLocalScale.x, Is.EqualTo(5).Within(1e-6));
            // The apply click on the selected attachment removes it, leaving tooth 31's list in
            // the step empty.
            ProgramSetup.Click(list.ApplyButton);
            Assert.That(attachStep.infoContainers[new ToothId(31)].attachInfos, Is.Empty);

            // Cancelling the first edit drops the copy.
            ProgramSetup.Click(plans.PrintPlanButton);
            Assert.That(plans.Plans, Has.Count.EqualTo(2));
            // After cancelling, the active button returns from Edit to Select.
            Assert.That(plans.ActiveButton, Is.EqualTo(ButtonType.Select));
        }

        [Test]
        public void ALockedSelectionIgnoresClicksUntilItIsUnlocked()
        {
            var plans = ProgramSetup.Plans;
            ProgramSetup.Invoke(PlanCommand.CreateItemSelect(plans.Plans[0]));
            ProgramSetup.Click(plans.DeletePlanButton);
            var selection = ProgramSetup.Session.Display;
            // The scene's event system, which tells whether the pointer is over the UI.
            var events = new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
            void ClickBesideTheTeeth()
            {
                // A left press and release, each given two frames. With the pointer off the teeth,
                // an unlocked click clears the selection.
                Input.SimulateKeyDown(KeyCode.Mouse0);
                Frames.Step(2);
                Input.SimulateKeyUp(KeyCode.Mouse0);
                Frames.Step(2);
            }

            selection.AddToothSelection(new ToothId(21));
            selection.LockInput();
            ClickBesideTheTeeth();
            // While locked, the click is ignored and tooth 21 stays selected.
            Assert.That(selection.SelectedTeeth, Is.EqualTo(new[] { new ToothId(21) }));
            selection.UnlockInput();
            ClickBesideTheTeeth();
            // Once unlocked, the same click clears the selection.
            Assert.That(selection.SelectedTeeth, Is.Empty);

            ProgramSetup.Click(plans.PrintPlanButton);
            // The event system is destroyed so it does not stay in the scene for later tests.
            Object.Destroy(events.gameObject);
        }

        [Test]
        public void TheIprToggleShowsTheGapLabelsOfTheStep()
        {
            ProgramSetup.Invoke(PlanCommand.CreateItemSelect(ProgramSetup.Plans.Plans[0]));
            var gaps = SingletonBase<ViewModelManager>.Instance.GetViewModel<InterproximalGapViewModel>();

            // The third view toggle shows the gap labels. The sample case's IPR record between 11
            // and 21 gives them something to show.
            ProgramSetup.Click(ProgramSetup.Options.ThirdViewToggle);
            Assert.That(gaps.Visible, Is.True);
            Assert.That(gaps.GapLabels, Is.Not.Empty);

            // The Clear action both hides the gap view and empties its labels.
            ProgramSetup.Invoke(new EditIprCommand(EditIPRActionType.Clear));
            Assert.That(gaps.Visible, Is.False);
            Assert.That(gaps.GapLabels, Is.Empty);
        }

        [Test]
        public void TheAttachmentEditorsUndoAndRedoButtonsStepThroughItsEdits()
        {
            var plans = ProgramSetup.Plans;
            ProgramSetup.Invoke(PlanCommand.CreateItemSelect(plans.Plans[1]));
            ProgramSetup.Click(plans.DeletePlanButton);
            var header = ProgramSetup.Header;
            if (!header.AttachmentToggle.IsOn) ProgramSetup.Click(header.AttachmentToggle);
            ProgramSetup.Click(ProgramSetup.Options.SecondViewToggle);
            var list = ProgramSetup.Options.AttachmentSettings;
            var selection = ProgramSetup.Session.Display;
            var attachments = TreatmentPlanHelper.FindAttachStep(plans.GetActivePlan().FindSelectedRow().StepInfo.Staging.stepList).infoContainers[new ToothId(31)];

            // Add one, make it 5 wide, then shift it out by 1.
            ProgramSetup.AddAttachment(new ToothId(31), list.AttachmentItems[0].AttachSource, Vector3d.Zero);
            var placed = attachments.attachInfos.Single();
            selection.AddAttachment(selection.CurrentModel.AttachmentList.Single(a => a.AttachmentRecord == placed));
            ProgramSetup.Invoke(list.FirstRangeNumeric.ValueChangeCommand(5f));
            ProgramSetup.Invoke(list.OffsetNumeric.ValueChangeCommand(1f));
            // Captures the scale and position after both edits, for comparison after redo.
            var edited = (placed.attachLocalScale, placed.attachLocalPosition);

            // Undo reverses the edits in reverse order. The first undo resets only the offset, so
            // the position is zero and the scale still 5.
            ProgramSetup.Click(list.UndoButton);
            Assert.That(placed.attachLocalPosition, Is.EqualTo(Vector3d.Zero));
            Assert.That(placed.attachLocalScale, Is.EqualTo(edited.attachLocalScale));
            ProgramSetup.Click(list.UndoButton);
            // The second undo returns the scale to its starting value of one.
            Assert.That(placed.attachLocalScale, Is.EqualTo(Vector3d.One));
            ProgramSetup.Click(list.UndoButton);
            // The third undo removes the attachment itself. With no more history, Undo is disabled
            // and Redo enabled.
            Assert.That(attachments.attachInfos, Is.Empty);
            Assert.That((list.UndoButton.Interactable, list.RedoButton.Interactable), Is.EqualTo((false, true)));

            for (int i = 0; i < 3; i++) ProgramSetup.Click(list.RedoButton);
            // Redoing all three edits restores the same record instance, not a new one, with both
            // edits applied.
            Assert.That(attachments.attachInfos.Single(), Is.SameAs(placed));
            Assert.That((placed.attachLocalScale, placed.attachLocalPosition), Is.EqualTo(edited));
            Assert.That((list.UndoButton.Interactable, list.RedoButton.Interactable), Is.EqualTo((true, false)));

            // Cancelling ends the edit and its history with it.
            ProgramSetup.Click(plans.PrintPlanButton);
            // The history ends with the edit, so Undo stays disabled after cancelling.
            Assert.That(list.UndoButton.Interactable, Is.False);
        }
    }
}
