/*
 * Turns one treatment display function on or off. The handler sets the matching toggle on the
 * command's view model, then refreshes the rendering that function affects. Most functions just
 * reapply view flags to every slot of the presenter's context. IPR also shows or hides the screen
 * layers, and TeethMovement drives the tooth chart instead.
 */
using Cysharp.Threading.Tasks;
using Talmero.Core;
using Talmero.App;
using Talmero.App.Logic;

public class ToggleFunctionCommand : ViewCommandBase
{
    public FunctionType Function { get; private set; }
    public TreatmentViewModel Model { get; private set; }
    public bool Enabled { get; private set; }

    public ToggleFunctionCommand(TreatmentViewModel model, FunctionType function, bool enabled)
    {
        Model = model;
        Function = function;
        Enabled = enabled;
    }
}

public class ToggleFunctionCommandHandler : ICommandHandler<ToggleFunctionCommand>
{
    public UniTask Handle(ToggleFunctionCommand command)
    {
        var renderTarget = command.Presenter.Context;

        // These are independent ifs on one value, so at most one branch runs, and an unmatched
        // function changes nothing.
        if (command.Function == FunctionType.Attachment)
        {
            command.Model.AttachmentToggle.IsOn = command.Enabled;
            renderTarget.ApplyViewToAllSlots(TreatmentHelpers.GetViewFlags(command.Model));
        }
        
        if (command.Function == FunctionType.Pontic)
        {
            command.Model.PonticToggle.IsOn = command.Enabled;
            renderTarget.ApplyViewToAllSlots(TreatmentHelpers.GetViewFlags(command.Model));
        }
        
        if (command.Function == FunctionType.IPR)
        {
            command.Model.IprToggle.IsOn = command.Enabled;
            SingletonBase<ViewModelManager>.Instance.GetViewModel<ScreenLayerViewModel>().SetLayersVisible(command.Enabled);
            renderTarget.ApplyViewToAllSlots(TreatmentHelpers.GetViewFlags(command.Model));
        }
        
        // Reapplies no view flags; instead it shows or hides the tooth chart and refreshes the
        // tooth views.
        if (command.Function == FunctionType.TeethMovement)
        {
            command.Model.TeethMovementToggle.IsOn = command.Enabled;
            SingletonBase<ViewModelManager>.Instance.GetViewModel<ToothChartViewModel>().Visible = command.Enabled;
            TreatmentPlanHelper.RefreshToothViews();
        }
        
        if (command.Function == FunctionType.Occlusion)
        {
            command.Model.OcclusionToggle.IsOn = command.Enabled;
            renderTarget.ApplyViewToAllSlots(TreatmentHelpers.GetViewFlags(command.Model));
        }
        
        if (command.Function == FunctionType.Unerupted)
        {
            command.Model.UneruptedToggle.IsOn = command.Enabled;
            renderTarget.ApplyViewToAllSlots(TreatmentHelpers.GetViewFlags(command.Model));
        }

        return UniTask.CompletedTask;
    }
}
