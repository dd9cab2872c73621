/*
 * Two plain value types tie a point to mesh elements. One pairs a FaceId with a Vector3d position;
 * the other pairs a HEdgeId with two doubles, a and b.
 */
namespace Talmero.Core
{
    public struct MeshFacePoint
    {

        public FaceId id;

        public Vector3d position;

        public MeshFacePoint(FaceId id, Vector3d position)
        {
            this.id = id;
            this.position = position;
        }

    }

    public struct MLMeshFacePoint
    {

        public HEdgeId id;
        public double a;
        public double b;

        public MLMeshFacePoint(HEdgeId he, double t1, double t2)
        {
            this.id = he;
            this.a = t1;
            this.b = t2;
        }

        /// <summary>
        /// Validity depends on the HEdgeId alone; a and b are never checked.
        /// </summary>
        public bool Valid => id.Valid;

    }
}
