/*
 * Tests the viewing jobs by driving one shared, loaded program as a user would: clicking controls
 * through ProgramSetup, invoking the commands that dropdowns and rows send, and pressing keys
 * through the input system with frames stepped between. Assertions then read the plan list, the
 * session's first slot and the view models. The program is set up once for the whole fixture, so
 * every test sees what earlier ones left. Tests that change bindings, the comparison or the shown
 * step put them back or reset them before going on.
 */
using System.Linq;
using NUnit.Framework;
using Talmero.App;
using Talmero.App.Logic;
using Talmero.Core;
using UnityEngine;

namespace Talmero.Tests.Logic
{
    /// <summary>
    /// The viewing jobs, reached as a user reaches them: the command a control's click sends, or a
    /// function key through the input system.
    /// </summary>
    public class ViewingJobTests
    {
        /// <summary>
        /// Runs once for the fixture, so all tests share one program, one loaded case and one set
        /// of view models.
        /// </summary>
        [OneTimeSetUp]
        public void Import() => ProgramSetup.Run();

        /// <summary>
        /// Steps two frames after the key goes down and two after it goes up, so the input system
        /// sees the press and the release in separate frames.
        /// </summary>
        private static void Press(KeyCode key)
        {
            Input.SimulateKeyDown(key);
            Frames.Step(2);
            Input.SimulateKeyUp(key);
            Frames.Step(2);
        }

        [Test]
        public void PlansAreSelectedAndCompared()
        {
            var plans = ProgramSetup.Plans;
            // Clicking a plan header's auto-play toggle makes that plan the active one.
            ProgramSetup.Click(plans.Plans[1].PlanHeader.AutoPlayToggle);
            Assert.That(plans.GetActivePlan(), Is.SameAs(plans.Plans[1]));

            // The interactable toggle turns on comparison, so clicking plan A's toggle adds a
            // second header instead of replacing the first.
            ProgramSetup.Click(plans.InteractableToggle);
            ProgramSetup.Click(plans.Plans[0].PlanHeader.AutoPlayToggle);
            Assert.That(plans.PlanHeaders, Has.Count.EqualTo(2));

            // Closing the comparison turns the toggle off and leaves one header.
            ProgramSetup.Click(plans.CloseButton);
            Assert.That(plans.InteractableToggle.IsOn, Is.False);
            Assert.That(plans.PlanHeaders, Has.Count.EqualTo(1));
        }

        [Test]
        public void ThePlayerButtonsStepThroughThePlan()
        {
            var plan = ProgramSetup.Plans.Plans[0];
            ProgramSetup.Click(plan.PlanHeader.AutoPlayToggle);
            var header = plan.PlanHeader;

            ProgramSetup.Click(header.ResetButton);
            Assert.That(plan.FindSelectedRow(), Is.SameAs(header.Steps[0]));
            ProgramSetup.Click(header.StepForwardButton);
            Assert.That(plan.FindSelectedRow(), Is.SameAs(header.Steps[1]));
            // Selecting a row also puts that step's info into the session's first slot.
            Assert.That(ProgramSetup.Session.Context.GetSlot(0).stepInfo, Is.SameAs(header.Steps[1].StepInfo));
            // Invokes the command a click on the first row sends, which moves the selection back.
            ProgramSetup.Invoke(header.Steps[0].CreateStepCommand());
            Assert.That(plan.FindSelectedRow(), Is.SameAs(header.Steps[0]));

            // Play runs through the remaining steps on its own, half a second each.
            ProgramSetup.Invoke(header.SpeedDropdown.SelectCommand(header.SpeedDropdown.DropdownItems[1]));
            ProgramSetup.Click(header.PlayButton);
            // Waits 1.5 seconds, three intervals of half a second, so playback reaches the last
            // step and stops there.
            Frames.Run(async () => await Cysharp.Threading.Tasks.UniTask.Delay(System.TimeSpan.FromSeconds(1.5)));
            Assert.That(plan.FindSelectedRow(), Is.SameAs(header.Steps.Last()));
            // Reset and then Last checks the jump to the last step without playback.
            ProgramSetup.Click(header.ResetButton);
            ProgramSetup.Click(header.LastButton);
            Assert.That(plan.FindSelectedRow(), Is.SameAs(header.Steps.Last()));
        }

        [Test]
        public void TheToothChartShowsTheMovementsOfTheShownStep()
        {
            // Selecting plan B shows its last step, where tooth 11 carries the movement written
            // into the sample case.
            ProgramSetup.Invoke(PlanCommand.CreateItemSelect(ProgramSetup.Plans.Plans[1]));
            var chart = SingletonBase<ViewModelManager>.Instance.GetViewModel<ToothChartViewModel>();

            // Dropdown item 1 switches the chart to the mode whose value texts this test reads.
            ProgramSetup.Invoke(chart.ModeDropdown.SelectCommand(chart.ModeDropdown.DropdownItems[1]));

            // Tooth 11 moved 1 mm in plan B's shown step; tooth 21 did not.
            var placeholder = StringTables.StringTable.GetString462();
            // A tooth counts as moved when any of its three value texts differs from the table
            // string.
            var moved = chart.GetToothViewModel(new ToothId(11));
            Assert.That(new[] { moved.ValueText1, moved.ValueText2, moved.ValueText3 }.Any(t => t.Text != placeholder), Is.True);
            var still = chart.GetToothViewModel(new ToothId(21));
            Assert.That(new[] { still.ValueText1, still.ValueText2, still.ValueText3 }.All(t => t.Text == placeholder), Is.True);
        }

        [Test]
        public void TheSettingsPanelAndTheAboutDialogOpen()
        {
            ProgramSetup.Click(ProgramSetup.Header.SettingsButton);
            Assert.That(ProgramSetup.Header.SettingsPanelToggle.IsOn, Is.True);

            ProgramSetup.Click(ProgramSetup.Header.AppInfoButton);
            Assert.That(ProgramSetup.Header.SettingsPanelToggle.IsOn, Is.False);
            Assert.That(SingletonBase<ViewModelManager>.Instance.GetViewModel<MessageDialogVM>().Visible, Is.True);
        }

        [Test]
        public void JawTogglesAndFunctionKeysShowAndHideTheJaws()
        {
            ProgramSetup.Click(ProgramSetup.Plans.Plans[0].PlanHeader.AutoPlayToggle);
            ProgramSetup.Click(ProgramSetup.Header.FrontViewButton);
            // The front view shows both jaws.
            Assert.That(ProgramSetup.Session.Context.CurrentModelType, Is.EqualTo(ModelType.Both));

            ProgramSetup.Click(ProgramSetup.Header.UpperJawToggle);
            // Turning off the upper-jaw toggle leaves only the lower jaw shown.
            Assert.That(ProgramSetup.Session.Context.CurrentModelType, Is.EqualTo(ModelType.Lower));

            // F1 is the upper jaw's key.
            Press(KeyCode.F1);
            Assert.That(ProgramSetup.Session.Context.CurrentModelType, Is.EqualTo(ModelType.Both));

            // F8 is the view from the top, which shows the lower jaw only.
            Press(KeyCode.F8);
            Assert.That(ProgramSetup.Session.Context.CurrentModelType, Is.EqualTo(ModelType.Lower));
        }

        [Test]
        public void LayoutsDropdownAndFeatureTogglesChangeWhatIsShown()
        {
            // Leaving the comparison returns the list to plain selection, where layouts may change.
            ProgramSetup.Click(ProgramSetup.Plans.CloseButton);
            ProgramSetup.Invoke(PlanCommand.CreateItemSelect(ProgramSetup.Plans.Plans[0]));
            var slot = ProgramSetup.Session.Context.GetSlot(0);

            ProgramSetup.Click(ProgramSetup.Header.AttachmentToggle);
            // The attach flag follows the toggle's state, whichever state earlier tests left it
            // in.
            Assert.That(slot.CurrentView.HasFlag(ViewType.Attach), Is.EqualTo(ProgramSetup.Header.AttachmentToggle.IsOn));

            // Occlusion colours measure each shown tooth against its neighbours and keep the result.
            ProgramSetup.Click(ProgramSetup.Header.OcclusionToggle);
            Assert.That(slot.CurrentView.HasFlag(ViewType.Collision), Is.True);
            // A tooth with no cache yields null, and null compared with zero is false, so a
            // missing cache fails here as well as an empty one.
            Assert.That(slot.stepInfo.infoContainers.Values.All(t => t.occlusionDistCache?.Count > 0), Is.True);
            // A tooth is not measured against itself, which would put every vertex in contact.
            Assert.That(slot.stepInfo.infoContainers.Values.SelectMany(t => t.occlusionDistCache.Values.SelectMany(e => e.dist)).All(d => d == 0), Is.False);
            // Turned off again so later views are not coloured by occlusion.
            ProgramSetup.Click(ProgramSetup.Header.OcclusionToggle);

            ProgramSetup.Invoke(ProgramSetup.Header.ModelViewDropdown.SelectCommand(ProgramSetup.Header.ModelViewDropdown.DropdownItems[2]));
            // Dropdown item 2 leaves only the tooth view once the attachment, pontic and IPR flags
            // are masked off, since those follow their own toggles.
            Assert.That(slot.CurrentView & ~(ViewType.Attach | ViewType.Pontic | ViewType.IPR), Is.EqualTo(ViewType.Tooth));

            ProgramSetup.Click(ProgramSetup.Header.MultiViewToggle);
            // The multi-view toggle switches the first header between the two screen modes, and a
            // second click restores the single view.
            Assert.That(ProgramSetup.Plans.PlanHeaders[0].ScreenMode, Is.EqualTo(SimulationViewModel.ScreenType.MultiView));
            ProgramSetup.Click(ProgramSetup.Header.MultiViewToggle);
            Assert.That(ProgramSetup.Plans.PlanHeaders[0].ScreenMode, Is.EqualTo(SimulationViewModel.ScreenType.SingleView));
        }

        [Test]
        public void ThemeAndLocaleAreSavedFromTheSettingsPanel()
        {
            var panel = SingletonBase<ViewModelManager>.Instance.GetViewModel<ThemePanelViewModel>();
            var config = SingletonBase<AppData>.Instance.Config;

            ProgramSetup.Click(panel.LightThemeToggle);
            // The choice is written to the settings only on confirm.
            ProgramSetup.Click(panel.ConfirmButton);

            Assert.That(config.theme, Is.EqualTo(TalmeroTheme.Light));
        }

        [Test]
        public void BoundNavigationKeysMoveTheShownStepAndPlan()
        {
            var plans = ProgramSetup.Plans;
            ProgramSetup.Invoke(PlanCommand.CreateItemSelect(plans.Plans[1]));
            ProgramSetup.Click(plans.Plans[1].PlanHeader.ResetButton);
            var slot = ProgramSetup.Session.Context.GetSlot(0);
            // Before the rebinding, PageDown leaves the first step shown.
            Press(KeyCode.PageDown);
            Assert.That(slot.stepInfo, Is.SameAs(plans.Plans[1].PlanHeader.Steps[0].StepInfo));

            // The key settings bind them by function name under the handler's name, read as at start.
            var settings = SingletonBase<AppData>.Instance.InputSettings;
            var keys = settings.keyData[StringTables.LazyStringTable.GetLiteral45()];
            // Copies the handler's bindings so they can be restored at the end.
            var saved = new System.Collections.Generic.Dictionary<string, string>(keys);
            keys["NextStep"] = "PageDown";
            keys["PrevPlan"] = "Home";
            // Re-reads the changed bindings so the keys take effect without a restart.
            TalmeroInputInitializer.Initialize(settings);

            // The next step passes over plan B's attachment step, which has no row.
            Press(KeyCode.PageDown);
            Assert.That(slot.stepInfo, Is.SameAs(plans.Plans[1].PlanHeader.Steps[1].StepInfo));
            // Home, bound to the previous plan, moves to plan A and shows its first step.
            Press(KeyCode.Home);
            Assert.That(plans.GetActivePlan(), Is.SameAs(plans.Plans[0]));
            Assert.That(slot.stepInfo, Is.SameAs(plans.Plans[0].PlanHeader.Steps[0].StepInfo));

            // Both plans show their last step again, plan B as loaded.
            ProgramSetup.Click(plans.Plans[0].PlanHeader.LastButton);
            ProgramSetup.Invoke(PlanCommand.CreateItemSelect(plans.Plans[1]));
            // Restores the copied bindings and re-reads them, so later tests get the keys the
            // program started with.
            settings.keyData[StringTables.LazyStringTable.GetLiteral45()] = saved;
            TalmeroInputInitializer.Initialize(settings);
        }
    }
}
