using Talmero.Core;
using Unity.Collections;
using UnityEngine;
using Color = UnityEngine.Color;

namespace Talmero.App.Render
{
    /// <summary>
    /// Declared with no members here.
    /// </summary>
    public partial class LineRenderItem
    {
    }
}
