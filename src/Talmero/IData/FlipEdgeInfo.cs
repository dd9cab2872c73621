using Talmero.Core;

namespace Talmero.IData;

public struct FlipEdgeInfo
{
    public EdgeId eid;
    /// <summary>
    /// All ids are the ones from before the flip.
    /// </summary>
    public VertId v1; // flip 전 v1
    public VertId v2; // flip 전 v2
    public VertId ov1; // flip 전 ov1 (v1 symmetric)
    public VertId ov2; // flip 전 ov2 (v2 symmetric)
    public FaceId t1;
    public FaceId t2;
}
