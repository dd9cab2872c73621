using Talmero.Core;
using Talmero.IData;
using Color = Talmero.CommonData.Color;
using Matrix4x4 = Talmero.Core.Matrix4x4;
using Quaternion = Talmero.Core.Quaternion;
using Vector3 = Talmero.Core.Vector3;
using Vector4 = Talmero.Core.Vector4;

namespace Talmero.App.Render
{
}
