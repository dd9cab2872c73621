/*
 * Per-face storage of values of type T, indexed by FaceId, with all behaviour inherited from
 * TalmeroVector.
 */
namespace Talmero.Core
{
    public class FaceFlag<T> : TalmeroVector<FaceId, T>
    {
        public FaceFlag()
        {
        }

        public FaceFlag(int capacity) : base(capacity)
        {
        }

        public FaceFlag(int size, T fillValue) : base(size, fillValue)
        {
        }
    }
} 
