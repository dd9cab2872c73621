/*
 * Selects the coordinate space in which transform operations such as Translate and Rotate work.
 */
namespace Talmero.Render;

public enum Space
{
    Local,
    World,
}
