/*
 * Specializes TalmeroVector with FaceId for both type arguments, and each constructor passes its
 * arguments unchanged to the matching base constructor.
 */
namespace Talmero.Core
{
    public class FaceMap : TalmeroVector<FaceId, FaceId>
    {
        public FaceMap() : base()
        { }
        public FaceMap(int capacity) : base(capacity)
        { }
        public FaceMap(int size, FaceId fillValue) : base(size, fillValue)
        { }
    }
}
