/*
 * Six editing functions plus None, which is the zero default value.
 */
namespace Talmero.App.Logic
{
    public enum FunctionType
    {
        None,
        IPR,
        Attachment,
        TeethMovement,
        Pontic,
        Occlusion,
        Unerupted,
    }
}
