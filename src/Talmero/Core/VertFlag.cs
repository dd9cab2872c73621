/*
 * Per-vertex storage of values of type T, indexed by VertId, with all behaviour inherited from
 * TalmeroVector.
 */
namespace Talmero.Core
{  
    public class VertFlag<T> : TalmeroVector<VertId, T>
    {
        public VertFlag()
        {
        }

        public VertFlag(int capacity) : base(capacity)
        {
        }

        public VertFlag(int size, T fillValue) : base(size, fillValue)
        {
        }
    }
} 
