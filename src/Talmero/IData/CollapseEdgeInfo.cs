/*
 * Field-only record of the collapsed edge, the kept and removed vertices, and the removed and kept
 * faces and edges of one edge collapse.
 */
using Talmero.Core;

namespace Talmero.IData;

public struct CollapseEdgeInfo
{
    public EdgeId collapseE;
    public VertId keepV;
    public VertId removeV;
    public FaceId removeT1;
    public FaceId removeT2;
    public EdgeId removeE1;
    public EdgeId removeE2;
    public EdgeId keepE1;
    public EdgeId keepE2;
}
