/*
 * Marks canvases as the Extra kind, which CanvasManager starts and stops individually.
 */
using System;

namespace Talmero.App
{
    public abstract class ExtraCanvas<TName> : CanvasBase<TName> where TName : struct, Enum
    {
        public override CanvasType CanvasType => CanvasType.Extra;
    }
}
