/*
 * Tells where an attachment comes from; None is the default value.
 */
using Talmero.Core;
using Talmero.Render;

namespace Talmero.App
{
    public enum AttachSource
    {
        None,
        Basic,
        Custom
    }
}
