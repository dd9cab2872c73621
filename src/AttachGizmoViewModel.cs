/*
 * Holds the state behind one attach gizmo: the owning gizmo and its component type, fixed at
 * construction, plus a selected mesh state and a position whose setters go through the base
 * class's SetProperty.
 */
using Talmero.App;
using Talmero.App.Logic;
using Talmero.Core;

public class AttachGizmoViewModel : TalmeroViewModel
{
    public readonly AttachGizmo Host;
    public readonly TreatmentAttachGizmoComponentType ComponentType;
    private MeshSelectState transform_state;
    public MeshSelectState SelectedMeshState
    {
        get => transform_state;
        set => SetProperty(ref transform_state, value, nameof(transform_state));
    }
    /// <summary>
    /// Starts at the origin until a position is set.
    /// </summary>
    private Vector3d transform_Pos = Vector3d.Zero;
    public Vector3d Position
    {
        get => transform_Pos;
        set => SetProperty(ref transform_Pos, value, nameof(transform_Pos));
    }
    public AttachGizmoViewModel(AttachGizmo parent, TreatmentAttachGizmoComponentType viewType)
    {
        Host = parent;
        ComponentType = viewType;
    }
}
