/*
 * Declares RenderItemBase with no members. The usings include an alias for ColliderType.
 */
using Unity.Collections;
using UnityEngine;
using ColliderType = Talmero.App.Render.ColliderType;

namespace Talmero.App.Render
{
    public class RenderItemBase
    {
    }
}
