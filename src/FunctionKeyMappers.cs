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
/// Every mapper gives one default key per enum member (the base method is abstract). The sample
/// keys have no key named anywhere: only the mouse buttons and the exit are bound.
/// </summary>
public class ExampleFunctionKeyMapper : BaseKeyMapper<ExampleFunctionKey>
{
    public override TalmeroKeyCode[] GetDefaultKeyCodeTable()
    {
        return new TalmeroKeyCode[]
        {
            TalmeroKeyCode.None, TalmeroKeyCode.None, TalmeroKeyCode.None, TalmeroKeyCode.None, TalmeroKeyCode.None,
            TalmeroKeyCode.Mouse0, TalmeroKeyCode.Mouse1, TalmeroKeyCode.Mouse2, TalmeroKeyCode.Escape,
        };
    }
}

public class HeaderFunctionKeyMapper : BaseKeyMapper<HeaderFunctionKey>
{
    /// <summary>
    /// The header's eight actions on F1 to F8, in member order.
    /// </summary>
    public override TalmeroKeyCode[] GetDefaultKeyCodeTable()
    {
        return new TalmeroKeyCode[]
        {
            TalmeroKeyCode.F1, TalmeroKeyCode.F2, TalmeroKeyCode.F3, TalmeroKeyCode.F4,
            TalmeroKeyCode.F5, TalmeroKeyCode.F6, TalmeroKeyCode.F7, TalmeroKeyCode.F8,
        };
    }
}

public class ModelSelectFunctionKeyMapper : BaseKeyMapper<ModelSelectFunctionKey>
{
    public override TalmeroKeyCode[] GetDefaultKeyCodeTable()
    {
        return new TalmeroKeyCode[] { TalmeroKeyCode.LeftShift, TalmeroKeyCode.LeftControl, TalmeroKeyCode.Mouse0 };
    }
}

/// <summary>
/// No key is named for the navigation actions, so they start unbound; a saved key map binds them.
/// </summary>
public class TestFunctionKeyMapper : BaseKeyMapper<TestFunctionKey>
{
    public override TalmeroKeyCode[] GetDefaultKeyCodeTable()
    {
        return new TalmeroKeyCode[]
        {
            TalmeroKeyCode.None, TalmeroKeyCode.None, TalmeroKeyCode.None,
            TalmeroKeyCode.None, TalmeroKeyCode.None, TalmeroKeyCode.None,
        };
    }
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
    public override TalmeroKeyCode[] GetDefaultKeyCodeTable()
    {
        return new TalmeroKeyCode[]
        {
            TalmeroKeyCode.Escape, TalmeroKeyCode.UpArrow, TalmeroKeyCode.DownArrow, TalmeroKeyCode.LeftArrow,
            TalmeroKeyCode.RightArrow, TalmeroKeyCode.LeftControl, TalmeroKeyCode.LeftAlt,
        };
    }
}

public class TreatmentToothGizmoKeyMapper : BaseKeyMapper<TreatmentToothGizmoFunctionKey>
{
    public override TalmeroKeyCode[] GetDefaultKeyCodeTable()
    {
        return new TalmeroKeyCode[] { TalmeroKeyCode.Mouse0 };
    }
}
