/*
 * Per-edge storage of values of type T, indexed by EdgeId, with all behaviour inherited from
 * TalmeroVector.
 */
namespace Talmero.Core
{
    public class EdgeFlag<T> : TalmeroVector<EdgeId, T>
    {
        public EdgeFlag()
        {
        }

        public EdgeFlag(int capacity) : base(capacity)
        {
        }

        public EdgeFlag(int size, T fillValue) : base(size, fillValue)
        {
        }
    }
} 
