using Res.RuntimeData;
using Talmero.Core;
using Talmero.IData;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Mathematics;
using UnityEngine;
using ColliderType = Talmero.App.Render.ColliderType;

namespace Talmero.App.Render
{
}
