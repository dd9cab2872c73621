/*
 * Marks canvases as the Main kind, which CanvasManager swaps in one at a time.
 */
using System;

namespace Talmero.App
{
    public abstract class MainCanvas<TName> : CanvasBase<TName> where TName : struct, Enum
    {
        public override CanvasType CanvasType => CanvasType.Main;
    }
}
