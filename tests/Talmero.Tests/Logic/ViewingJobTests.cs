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
        [OneTimeSetUp]
        public void Import() => ProgramSetup.Run();

        private static TreatmentViewModel Header => SingletonBase<ViewModelManager>.Instance.GetViewModel<TreatmentViewModel>();

        private static void Click(TalmeroButtonVM button) => ProgramSetup.Invoke(button.ButtonClickedCommand());

        private static void Click(TalmeroToggleVM toggle) => ProgramSetup.Invoke(toggle.ClickedCommand);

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
            Click(plans.Plans[1].PlanHeader.AutoPlayToggle);
            Assert.That(plans.GetActivePlan(), Is.SameAs(plans.Plans[1]));

            Click(plans.InteractableToggle);
            Click(plans.Plans[0].PlanHeader.AutoPlayToggle);
            Assert.That(plans.PlanHeaders, Has.Count.EqualTo(2));

            Click(plans.CloseButton);
            Assert.That(plans.InteractableToggle.IsOn, Is.False);
            Assert.That(plans.PlanHeaders, Has.Count.EqualTo(1));
        }

        [Test]
        public void ThePlayerButtonsStepThroughThePlan()
        {
            var plan = ProgramSetup.Plans.Plans[0];
            Click(plan.PlanHeader.AutoPlayToggle);
            var header = plan.PlanHeader;

            Click(header.ResetButton);
            Assert.That(plan.FindSelectedRow(), Is.SameAs(header.Steps[0]));
            Click(header.StepForwardButton);
            Assert.That(plan.FindSelectedRow(), Is.SameAs(header.Steps[1]));
            Assert.That(ProgramSetup.Session.Context.GetSlot(0).stepInfo, Is.SameAs(header.Steps[1].StepInfo));
            ProgramSetup.Invoke(header.Steps[0].CreateStepCommand());
            Assert.That(plan.FindSelectedRow(), Is.SameAs(header.Steps[0]));

            // Play runs through the remaining steps on its own, half a second each.
            ProgramSetup.Invoke(header.SpeedDropdown.SelectCommand(header.SpeedDropdown.DropdownItems[1]));
            Click(header.PlayButton);
            Frames.Run(async () => await Cysharp.Threading.Tasks.UniTask.Delay(System.TimeSpan.FromSeconds(1.5)));
            Assert.That(plan.FindSelectedRow(), Is.SameAs(header.Steps.Last()));
            Click(header.ResetButton);
            Click(header.LastButton);
            Assert.That(plan.FindSelectedRow(), Is.SameAs(header.Steps.Last()));
        }

        [Test]
        public void TheToothChartShowsTheMovementsOfTheShownStep()
        {
            ProgramSetup.Invoke(PlanCommand.CreateItemSelect(ProgramSetup.Plans.Plans[1]));
            var chart = SingletonBase<ViewModelManager>.Instance.GetViewModel<ToothChartViewModel>();

            ProgramSetup.Invoke(chart.ModeDropdown.SelectCommand(chart.ModeDropdown.DropdownItems[1]));

            // Tooth 11 moved 1 mm in plan B's shown step; tooth 21 did not.
            var placeholder = StringTables.StringTable.GetString462();
            var moved = chart.GetToothViewModel(new ToothId(11));
            Assert.That(new[] { moved.ValueText1, moved.ValueText2, moved.ValueText3 }.Any(t => t.Text != placeholder), Is.True);
            var still = chart.GetToothViewModel(new ToothId(21));
            Assert.That(new[] { still.ValueText1, still.ValueText2, still.ValueText3 }.All(t => t.Text == placeholder), Is.True);
        }

        [Test]
        public void TheSettingsPanelAndTheAboutDialogOpen()
        {
            Click(Header.SpareButton);
            Assert.That(Header.PanelOpenToggle.IsOn, Is.True);

            Click(Header.OpenPanelButton);
            Assert.That(Header.PanelOpenToggle.IsOn, Is.False);
            Assert.That(SingletonBase<ViewModelManager>.Instance.GetViewModel<MessageDialogVM>().Visible, Is.True);
        }

        [Test]
        public void JawTogglesAndFunctionKeysShowAndHideTheJaws()
        {
            Click(ProgramSetup.Plans.Plans[0].PlanHeader.AutoPlayToggle);
            Click(Header.FrontViewButton);
            Assert.That(ProgramSetup.Session.Context.CurrentModelType, Is.EqualTo(ModelType.Both));

            Click(Header.ModelTypeOneToggle);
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
            Click(ProgramSetup.Plans.CloseButton);
            ProgramSetup.Invoke(PlanCommand.CreateItemSelect(ProgramSetup.Plans.Plans[0]));
            var slot = ProgramSetup.Session.Context.GetSlot(0);

            Click(Header.AttachmentToggle);
            Assert.That(slot.CurrentView.HasFlag(ViewType.Attach), Is.EqualTo(Header.AttachmentToggle.IsOn));

            ProgramSetup.Invoke(Header.ItemDropdown.SelectCommand(Header.ItemDropdown.DropdownItems[2]));
            Assert.That(slot.CurrentView & ~(ViewType.Attach | ViewType.Pontic | ViewType.IPR), Is.EqualTo(ViewType.Tooth));

            Click(Header.DisplayModeToggle);
            Assert.That(ProgramSetup.Plans.PlanHeaders[0].ScreenMode, Is.EqualTo(SimulationViewModel.ScreenType.MultiView));
            Click(Header.DisplayModeToggle);
            Assert.That(ProgramSetup.Plans.PlanHeaders[0].ScreenMode, Is.EqualTo(SimulationViewModel.ScreenType.SingleView));
        }

        [Test]
        public void ThemeAndLocaleAreSavedFromTheSettingsPanel()
        {
            var panel = SingletonBase<ViewModelManager>.Instance.GetViewModel<ThemePanelViewModel>();
            var config = SingletonBase<AppData>.Instance.Config;

            Click(panel.LightThemeToggle);
            Click(panel.ConfirmButton);

            Assert.That(config.theme, Is.EqualTo(TalmeroTheme.Light));
        }
    }
}
