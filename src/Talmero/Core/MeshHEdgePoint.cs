/*
 * Pairs a HEdgeId with a double t, storing both exactly as given.
 */
namespace Talmero.Core
{
    public struct MeshHEdgePoint
    {
        public HEdgeId id;
        public double t;

        public MeshHEdgePoint(HEdgeId id, double t)
        {
            this.id = id;
            this.t = t;
        }


    }
}
