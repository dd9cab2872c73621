/*
 * Holds the bindable state of one tooth gizmo component: a model and component type fixed at
 * construction, plus enabled and mesh-selection values whose setters go through SetProperty with a
 * string-table key.
 */
using Talmero.App;
using Talmero.App.Logic;
using StringTables;

public class ToothGizmoViewModel : TalmeroViewModel
{
    public readonly ToothGizmoViewModel2 Model;
    public readonly TreatmentToothGizmoComponentType ComponentType;

    /// <summary>
    /// Defaults to true, so a new component starts enabled until IsEnabled is set.
    /// </summary>
    private bool _isEnabled = true;

    public bool IsEnabled
    {
        get
        {
            return _isEnabled;
        }
        set
        {
            this.SetProperty(ref _isEnabled, value, StringTable.GetString343(), true);
        }
    }

    private MeshSelectState _meshSelectState;

    public MeshSelectState MeshSelect
    {
        get
        {
            return _meshSelectState;
        }
        set
        {
            this.SetProperty(ref _meshSelectState, value, StringTable.GetString334(), true);
        }
    }

    public ToothGizmoViewModel(ToothGizmoViewModel2 model, TreatmentToothGizmoComponentType type)
    {
        Model = model;
        ComponentType = type;
    }
}
