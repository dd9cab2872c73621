/*
 * Reapplies the current view flags to every slot of the presenter's context. The handler reads
 * TreatmentViewModel from ViewModelManager and does not use the ModelToggles the command carries.
 */
using Cysharp.Threading.Tasks;
using Talmero.Core;
using Talmero.App;

public class ModelViewCommand : ViewCommandBase
{
    public TreatmentViewModel ModelToggles { get; private set; }

    public ModelViewCommand(TreatmentViewModel modelToggles)
    {
        ModelToggles = modelToggles;
    }
}

public class ModelViewCommandHandler : ICommandHandler<ModelViewCommand>
{
    public UniTask Handle(ModelViewCommand command)
    {
        var treatmentVM = SingletonBase<ViewModelManager>.Instance.GetViewModel<TreatmentViewModel>();
        command.Presenter.Context.ApplyViewToAllSlots(TreatmentHelpers.GetViewFlags(treatmentVM));
        
        return UniTask.CompletedTask;
    }
    
}
