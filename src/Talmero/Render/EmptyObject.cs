namespace Talmero.Render
{
    /// <summary>
    /// Represents a simple empty node in the render engine hierarchy.
    /// </summary>
    public class EmptyObject : RenderObject
    {
        /// <summary>
        /// Constructor for the empty/blank node.
        /// </summary>
        public EmptyObject() : base() { }
        /// <summary>
        /// Every empty node reports the same text, whatever its Name.
        /// </summary>
        public override string ToString()
        {
            // The fixed text does not include the node name.
            return "RenderEmptyNode";
        }
        protected override void DisposeImpl() { }
    }
}
