/*
 * Gives a second string table one getter per entry, each returning a constant token built from the
 * class name, a dot and the number in its getter's name. Like the other table's getters, they take
 * no input, touch no state and return the same interned literal on every call.
 */
namespace StringTables
{
    /// <summary>
    /// The program's own strings, hidden from a reader of the sources. Each getter returns an opaque
    /// token that names its entry; the texts are not in the sources and are not decoded here.
    /// </summary>
    public static class LazyStringTable
    {
        /// <summary>
        /// Numbering starts at GetLiteral0, whose token is "LazyStringTable.0"; the token's number
        /// is always the getter's number, in decimal without padding.
        /// </summary>
        public static string GetLiteral0() => "LazyStringTable.0";
        public static string GetLiteral1() => "LazyStringTable.1";
        public static string GetLiteral2() => "LazyStringTable.2";
        public static string GetLiteral3() => "LazyStringTable.3";
        public static string GetLiteral4() => "LazyStringTable.4";
        public static string GetLiteral5() => "LazyStringTable.5";
        public static string GetLiteral6() => "LazyStringTable.6";
        public static string GetLiteral7() => "LazyStringTable.7";
        public static string GetLiteral8() => "LazyStringTable.8";
        public static string GetLiteral9() => "LazyStringTable.9";
        /// <summary>
        /// From here the numbers have two digits, so "LazyStringTable.10" is one character longer
        /// than "LazyStringTable.9". Code that slices tokens by position rather than at the dot
        /// would misread them.
        /// </summary>
        public static string GetLiteral10() => "LazyStringTable.10";
        public static string GetLiteral11() => "LazyStringTable.11";
        public static string GetLiteral12() => "LazyStringTable.12";
        public static string GetLiteral13() => "LazyStringTable.13";
        public static string GetLiteral14() => "LazyStringTable.14";
        public static string GetLiteral15() => "LazyStringTable.15";
        public static string GetLiteral16() => "LazyStringTable.16";
        public static string GetLiteral17() => "LazyStringTable.17";
        public static string GetLiteral18() => "LazyStringTable.18";
        public static string GetLiteral19() => "LazyStringTable.19";
        public static string GetLiteral20() => "LazyStringTable.20";
        public static string GetLiteral21() => "LazyStringTable.21";
        public static string GetLiteral22() => "LazyStringTable.22";
        public static string GetLiteral23() => "LazyStringTable.23";
        public static string GetLiteral24() => "LazyStringTable.24";
        public static string GetLiteral25() => "LazyStringTable.25";
        public static string GetLiteral26() => "LazyStringTable.26";
        public static string GetLiteral27() => "LazyStringTable.27";
        public static string GetLiteral28() => "LazyStringTable.28";
        public static string GetLiteral29() => "LazyStringTable.29";
        public static string GetLiteral30() => "LazyStringTable.30";
        public static string GetLiteral31() => "LazyStringTable.31";
        public static string GetLiteral32() => "LazyStringTable.32";
        public static string GetLiteral33() => "LazyStringTable.33";
        public static string GetLiteral34() => "LazyStringTable.34";
        public static string GetLiteral35() => "LazyStringTable.35";
        public static string GetLiteral36() => "LazyStringTable.36";
        public static string GetLiteral37() => "LazyStringTable.37";
        /// <summary>
        /// These tokens never equal those of EncodedStrings, since the prefix differs, so entries
        /// from both tables can share one lookup keyed by token.
        /// </summary>
        public static string GetLiteral44() => "LazyStringTable.44";
        public static string GetLiteral45() => "LazyStringTable.45";
    }
}
