/*
 * Pontic options: none, block, teeth, or all; None is default.
 */
namespace Talmero.App
{
    public enum PonticType
    {
        None, Block, Teeth, All
    }
}
