/*
 * Per-half-edge storage of values of type T, indexed by HEdgeId, with all behaviour inherited from
 * TalmeroVector.
 */
namespace Talmero.Core
{
    public class HEdgeFlag<T> : TalmeroVector<HEdgeId, T>
    {
        public HEdgeFlag()
        {
        }

        public HEdgeFlag(int capacity) : base(capacity)
        {
        }

        public HEdgeFlag(int size, T fillValue) : base(size, fillValue)
        {
        }
    }
} 
