/*
 * Enum for choosing which model base region to find; All is zero and so is the default.
 */
namespace Talmero.IData;

public enum FindModelBase
{
    All = 0,
    BottomOnly,
    SideOnly
}
