using Talmero.Core;
using Unity.Collections;
using UnityEngine;
using Color = Talmero.CommonData.Color;

namespace Talmero.App.Render
{
}
