using Talmero.Core;
using Unity.Mathematics;
using UnityEngine;

namespace Talmero.App.Render
{
    /// <summary>
    /// Declared with no members here.
    /// </summary>
    public partial class BoxRenderItem
    {
    }
}
