/// <summary>
/// Names of the input handlers that the logic registers its actions with.
/// </summary>
public static class TalmeroInputHandlers
{
    public const string TreatmentAttachGizmo = nameof(TreatmentAttachGizmo);
}
