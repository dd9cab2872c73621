using Talmero.Core;
using UnityEngine;
using Color = UnityEngine.Color;

namespace Talmero.App.Render
{
    /// <summary>
    /// Declared with no members here.
    /// </summary>
    public partial class SplineRenderItem
    {
    }
}
