using UnityEngine;

namespace Talmero.App.Render
{
}
