// Stand-in for the Unity engine (see README.md): colliders, which hold their flags and mesh, and
// the physics queries. There is no physics world: rays hit nothing and baking does nothing.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public sealed class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
    }

    public sealed class BoxCollider : Collider
    {
    }

    public sealed class SphereCollider : Collider
    {
    }

    public sealed class CapsuleCollider : Collider
    {
    }

    /// <summary>
    /// What a ray hit. Rays hit nothing in the stand-in, so none is ever filled in.
    /// </summary>
    public struct RaycastHit
    {
        public Transform transform => null;
        public Vector3 point { get; }
        public Vector3 normal { get; }
        public float distance { get; }
        public int triangleIndex { get; }
        public Vector3 barycentricCoordinate { get; }
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            return false;
        }

        /// <summary>
        /// The number of hits written to results: none.
        /// </summary>
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance, int layerMask) => 0;

        /// <summary>
        /// Prepares a mesh for a mesh collider; with no physics world there is nothing to prepare.
        /// </summary>
        public static void BakeMesh(EntityId meshID, bool convex)
        {
        }
    }
}
