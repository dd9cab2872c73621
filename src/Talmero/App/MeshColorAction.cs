namespace Talmero.App
{
    /// <summary>
    /// Clear returns the mesh to its original colors.
    /// </summary>
    public enum MeshColorAction
    {
        Create, // 색상만 생성
        Change, // 색상 변경
        Clear   // 원래 색상으로 복귀
    }
}
