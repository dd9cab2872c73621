/*
 * Interaction state of a mesh: normal, hovered, or selected.
 */
using Talmero.Core;

namespace Talmero.App
{
    public enum MeshSelectState
    {
        Normal,
        Hover,
        Selected
    }
}
