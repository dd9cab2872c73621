using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;
using Quaternion = System.Numerics.Quaternion;

namespace Talmero.App.Render
{
}
