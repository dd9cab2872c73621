namespace Talmero.App
{
    /// <summary>
    /// Names give the side or sides faced, from eight corners down to the six single faces.
    /// </summary>
    public enum CameraRotation
    {
        FrontRightTop,
        FrontLeftTop,
        FrontRightBottom,
        FrontLeftBottom,
        BackRightTop,
        BackLeftTop,
        BackRightBottom,
        BackLeftBottom,
        FrontRight,
        FrontLeft,
        FrontTop,
        FrontBottom,
        BackRight,
        BackLeft,
        BackTop,
        BackBottom,
        TopRight,
        TopLeft,
        BottomRight,
        BottomLeft,
        Front,
        Right,
        Left,
        Top,
        Bottom,
        Back
    }
}
