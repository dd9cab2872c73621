/*
 * Plain enums and field-only structs that carry mode choices and parameters for mesh edit
 * operations, plus a record of the face, edge and vertex ids involved in an edge split. They hold
 * no logic, so what each value means comes from the code that fills or reads them.
 */
using Talmero.Core;

namespace Talmero.IData;

public enum BooleanMode
{
    /// <summary>
    /// InsideA is set to 0 explicitly, so a default-initialized BooleanMode reads as InsideA.
    /// </summary>
    InsideA = 0,
    InsideB,
    OutsideA,
    OutsideB,
    Union,
    Intersection,
    DifferenceBA,
    DifferenceAB,
}

public enum BrushMode
{
    /// <summary>
    /// Unknown is 0, so an unassigned BrushMode field or default(BrushMode) reads as Unknown rather
    /// than as a real brush.
    /// </summary>
    Unknown = 0,
    Smooth,
    DrawUp,
    DrawDown,
    DrawUpLimit,
    DrawDownLimit,
}

public enum DecimationMode
{
    TargetFaceCount = 0,
    TargetVertCount,
    MaxDeleteFaceCount,
    MaxDeleteVertCount,
}

public enum ShellMode
{
    BothSide = 0,
    OuterToInner,
    InnerToOuter,
    Chamfer,
}

public struct ShellOption
{
    public float innerGap;
    public float thickness;
    public float innerCellSize;
    public float outerCellSize;
    public bool cellSizeAuto;
    public bool pack;
    public int smoothCount;
    public float smoothFactor;
    public float chamferSize;
    public ShellMode shellMode;
}

public struct SplitEdgeInfo
{
    public FaceId oldT1;
    public FaceId oldT2;
    public FaceId newT1;
    public FaceId newT2;
    public EdgeId eas;
    public EdgeId ebs;
    public EdgeId ecs;
    public EdgeId eds;
    public VertId newV;
}

public enum TextPlacementMode
{
    RigidPerGlyph,
    BendPerVertex,
}

public struct UnionBlockoutOption
{
    public Vector3d searchDir;
    public int smoothIteration;
    public double smoothFactor;
    public int smoothExpandRing;
    public int maxRetry;
    public double retryOffset;
}
