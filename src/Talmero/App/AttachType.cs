namespace Talmero.App
{
    // 항목 명 몇개 변경 EXE 파일 변환으로 인함 수정
    public enum AttachType
    {
        /// <summary>
        /// Reordering or inserting entries shifts the numbers behind any stored values.
        /// </summary>
        BeveledLowProfile,
        Beveled,
        HalfRound3x3,
        Oval,
        PlatDimple,
        Rectangle1,
        Rectangle2,
        Rectangle3,
        Rectangular4x2,
        Round3x3,
        RoundWedge,
        RoundWedge1,
        RoundDimple,
        Slice,
        Triangular,
        Wedge1,
        Wedge2,
        Custom
    }
}
