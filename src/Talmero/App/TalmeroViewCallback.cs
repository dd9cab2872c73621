/*
 * Raycast delegates return true on a hit and report it through the out struct.
 */
using Talmero.Core;

namespace Talmero.App
{
    public delegate bool RaycastDelegate(Ray3f ray, float maxDistance, int layerMask, out TalmeroHitInfo hitInfo);

    public delegate bool RaycastViewDelegate(Ray3f ray, float maxDistance, int layerMask, out TalmeroViewHitInfo hitInfo);

}
