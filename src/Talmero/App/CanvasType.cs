namespace Talmero.App
{
    /// <summary>
    /// None means no canvas is selected.
    /// </summary>
    public enum CanvasType
    {
        None, // 캔버스 선택 되지 않음
        Main, // Main 캔버스
        Extra // 이외의 캔버스
    }
}
