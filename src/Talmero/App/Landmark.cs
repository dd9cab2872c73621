namespace Talmero.App
{
    /// <summary>
    /// 기준점 (15개: A-O), AxisPointDef.LandmarkIndex 및 RefTable/AxisPointData 인덱싱에 사용.
    /// </summary>
    public enum Landmark
    {
        /// <summary>
        /// The numeric values are array indices, so reordering them breaks RefTable and
        /// AxisPointData lookups. Entries from 7 upward apply only to posterior teeth.
        /// </summary>
        FacialAxisPoint = 0, // A (#21)
        FacialAxisPointUp = 1, // B (#22)
        Mesial = 2, // C (#23)
        Distal = 3, // D (#24)
        IncisalEdge = 4, // E (#25)
        MesialIncisalEdge = 5, // F (#26)
        DistalIncisalEdge = 6, // G (#27)
        BuccalCusp = 7, // H (#28, 구치만)
        LingualCusp = 8, // I (#29, 구치만)
        DistalLingualCusp = 9, // J (#30, 구치만)
        DistalBuccalCusp = 10, // K (#31, 구치만)
        MesialLingualCusp = 11, // L (#32, 구치만)
        MesialBuccalCusp = 12, // M (#33, 구치만)
        BuccalGroove = 13, // N (#34, 구치만)
        CentralFossa = 14, // O (#35, 구치만)
    }
}
