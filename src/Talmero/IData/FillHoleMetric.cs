/*
 * Enums for choosing the hole-fill metric and mode; Universal and Minimal are zero and so are the
 * defaults.
 */
namespace Talmero.IData;

public enum FillHoleMetric
{
    Universal,
    Planar,
    MinArea,
    Complex,
    FaceMinAngle
}

public enum FillHoleMode
{
    Minimal,
    MinimalAndSubdivide,
    MinimalAndRemesh,
    MinimalAndRemeshNearby,
    Fan,
    Hybrid,
}
