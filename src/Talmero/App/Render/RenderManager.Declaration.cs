/*
 * Declares RenderManager with no members. PrimitiveType is aliased to the Talmero.App.Render type.
 */
using Talmero.Core;
using Unity.Collections;
using PrimitiveType = Talmero.App.Render.PrimitiveType;

namespace Talmero.App.Render
{
    public class RenderManager
    {
    }
}
