using Talmero.App.Logic;
using Talmero.Core;


public class EmptyFunctionKeyMapper : BaseKeyMapper<EmptyFunctionKey>
{
    /// <summary>
    /// One default key per enum member: Close gets Escape.
    /// </summary>
    public override TalmeroKeyCode[] GetDefaultKeyCodeTable()
    {
        return new TalmeroKeyCode[] { TalmeroKeyCode.Escape };
    }
}

/// <summary>
/// Mappers without an override keep whatever default table the base mapper supplies.
/// </summary>
public class ExampleFunctionKeyMapper : BaseKeyMapper<ExampleFunctionKey>
{
}

public class HeaderFunctionKeyMapper : BaseKeyMapper<HeaderFunctionKey>
{
}

public class ModelSelectFunctionKeyMapper : BaseKeyMapper<ModelSelectFunctionKey>
{
}

public class TestFunctionKeyMapper : BaseKeyMapper<TestFunctionKey>
{
}

public class TreatmentAttachEditKeyMapper : BaseKeyMapper<TreatmentAttachEditFunctionKey>
{
    /// <summary>
    /// Defaults are listed in enum member order, so Escape and Mouse0 line up with the first two
    /// keys of the attach edit screen.
    /// </summary>
    public override TalmeroKeyCode[] GetDefaultKeyCodeTable()
    {
        return new TalmeroKeyCode[] { TalmeroKeyCode.Escape, TalmeroKeyCode.Mouse0 };
    }
}

public class TreatmentAttachGizmoKeyMapper : BaseKeyMapper<TreatmentAttachGizmoFunctionKey>
{
    public override TalmeroKeyCode[] GetDefaultKeyCodeTable()
    {
        // The single gizmo action defaults to the left mouse button.
        return new TalmeroKeyCode[] { TalmeroKeyCode.Mouse0 };
    }
}

public class TreatmentToothEditKeyMapper : BaseKeyMapper<TreatmentToothEditFunctionKey>
{
}

public class TreatmentToothGizmoKeyMapper : BaseKeyMapper<TreatmentToothGizmoFunctionKey>
{
    public override TalmeroKeyCode[] GetDefaultKeyCodeTable()
    {
        return new TalmeroKeyCode[] { TalmeroKeyCode.Mouse0 };
    }
}
