namespace Talmero.Core
{
    //Edge flag that only stores an EdgeId
    public class EdgeMap : TalmeroVector<EdgeId, EdgeId>
    {
        /// <summary>
        /// Maps each edge id to another edge id.
        /// </summary>
        public EdgeMap()
        {
        }

        /// <summary>
        /// Capacity only reserves room; no mapping is present yet.
        /// </summary>
        public EdgeMap(int capacity) : base(capacity)
        {
        }
        /// <summary>
        /// Filling with EdgeId.InvalidId marks every entry as unmapped.
        /// </summary>
        public EdgeMap(int size, EdgeId fillValue) : base(size, fillValue)
        {
        }
    }
} 
