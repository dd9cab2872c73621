/*
 * Holds the old face id and the new vertex, face and edge ids of one face division.
 */
using Talmero.Core;

namespace Talmero.IData;

public struct DivideFaceInfo
{
    public VertId newV;
    public FaceId oldT;
    public FaceId newT1;
    public FaceId newT2;
    public EdgeId newE1;
    public EdgeId newE2;
    public EdgeId newE3;
}
