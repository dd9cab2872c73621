/*
 * Represents a tooth by its two-digit FDI number, where the tens digit is the quadrant and the
 * units digit is the position. Validity, jaw, side, neighbours, sort rank and Universal or Palmer
 * labels all come from five 100-entry lookup tables indexed directly by that number. The static
 * constructor fills the tables, while field initializers build the ordered lists before it runs.
 * Every constructor keeps the stored number in 0..99, so every table lookup stays in bounds.
 * default(ToothId) holds 0, which every table marks as not a tooth.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Talmero.Core
{
    [JsonConverter(typeof(ToothIdConverter))]
    public readonly struct ToothId : IComparable, IComparable<ToothId>, IEquatable<ToothId>, IFormattable
    {

        /// <summary>
        /// Holds the raw FDI number. It is 0 for default(ToothId) and otherwise lies in 0..99,
        /// because both constructors reject anything outside that range.
        /// </summary>
        readonly int _fdiNumber;

        /// <summary>
        /// Static field initializers run in textual order before the static constructor body, so
        /// _fdiRankMap is still null here. All lists therefore use the private constructor, which
        /// never reads the table. This list holds upper permanent teeth in rising rank, from 18
        /// across the midline to 28, which is also the path Next walks.
        /// </summary>
        public static readonly IReadOnlyList<ToothId> permanentUpperToothIdOrderedList = new List<ToothId>()
        {
            new ToothId(18, true), new ToothId(17, true), new ToothId(16, true), new ToothId(15, true), new ToothId(14, true), new ToothId(13, true), new ToothId(12, true), new ToothId(11, true),
            new ToothId(21, true), new ToothId(22, true), new ToothId(23, true), new ToothId(24, true), new ToothId(25, true), new ToothId(26, true), new ToothId(27, true), new ToothId(28, true),
        }.AsReadOnly();

        /// <summary>
        /// Lower permanent teeth in rising rank (17..32), running 38 down to 31 and then 41 up to
        /// 48, the same path Next walks in this jaw.
        /// </summary>
        public static readonly IReadOnlyList<ToothId> permanentLowerToothIdOrderedList = new List<ToothId>()
        {
            new ToothId(38, true), new ToothId(37, true), new ToothId(36, true), new ToothId(35, true), new ToothId(34, true), new ToothId(33, true), new ToothId(32, true), new ToothId(31, true),
            new ToothId(41, true), new ToothId(42, true), new ToothId(43, true), new ToothId(44, true), new ToothId(45, true), new ToothId(46, true), new ToothId(47, true), new ToothId(48, true),
        }.AsReadOnly();

        /// <summary>
        /// Upper then lower permanent teeth, with ranks running 1 to 32 without gaps.
        /// </summary>
        public static readonly IReadOnlyList<ToothId> permanentToothIdOrderedList = new List<ToothId>()
        {
            new ToothId(18, true), new ToothId(17, true), new ToothId(16, true), new ToothId(15, true), new ToothId(14, true), new ToothId(13, true), new ToothId(12, true), new ToothId(11, true),
            new ToothId(21, true), new ToothId(22, true), new ToothId(23, true), new ToothId(24, true), new ToothId(25, true), new ToothId(26, true), new ToothId(27, true), new ToothId(28, true),
            new ToothId(38, true), new ToothId(37, true), new ToothId(36, true), new ToothId(35, true), new ToothId(34, true), new ToothId(33, true), new ToothId(32, true), new ToothId(31, true),
            new ToothId(41, true), new ToothId(42, true), new ToothId(43, true), new ToothId(44, true), new ToothId(45, true), new ToothId(46, true), new ToothId(47, true), new ToothId(48, true),
        }.AsReadOnly();

        /// <summary>
        /// Upper primary teeth in rising rank, 55 (rank 41) through 65 (rank 50).
        /// </summary>
        public static readonly IReadOnlyList<ToothId> primaryUpperToothIdOrderedList = new List<ToothId>()
        {
            new ToothId(55, true), new ToothId(54, true), new ToothId(53, true), new ToothId(52, true), new ToothId(51, true),
            new ToothId(61, true), new ToothId(62, true), new ToothId(63, true), new ToothId(64, true), new ToothId(65, true),
        }.AsReadOnly();

        /// <summary>
        /// Lower primary teeth in rising rank, 75 (rank 51) through 85 (rank 60).
        /// </summary>
        public static readonly IReadOnlyList<ToothId> primaryLowerToothIdOrderedList = new List<ToothId>()
        {
            new ToothId(75, true), new ToothId(74, true), new ToothId(73, true), new ToothId(72, true), new ToothId(71, true),
            new ToothId(81, true), new ToothId(82, true), new ToothId(83, true), new ToothId(84, true), new ToothId(85, true),
        }.AsReadOnly();

        /// <summary>
        /// All 20 primary teeth, upper then lower, in rising rank.
        /// </summary>
        public static readonly IReadOnlyList<ToothId> primaryToothIdOrderedList = new List<ToothId>()
        {
            new ToothId(55, true), new ToothId(54, true), new ToothId(53, true), new ToothId(52, true), new ToothId(51, true),
            new ToothId(61, true), new ToothId(62, true), new ToothId(63, true), new ToothId(64, true), new ToothId(65, true),
            new ToothId(75, true), new ToothId(74, true), new ToothId(73, true), new ToothId(72, true), new ToothId(71, true),
            new ToothId(81, true), new ToothId(82, true), new ToothId(83, true), new ToothId(84, true), new ToothId(85, true),
        }.AsReadOnly();

        /// <summary>
        /// Upper permanent followed by upper primary teeth; ranks 1..16 then 41..50 keep the list
        /// in rising rank order.
        /// </summary>
        public static readonly IReadOnlyList<ToothId> mixedUpperToothIdOrderedList = new List<ToothId>()
        {
            new ToothId(18, true), new ToothId(17, true), new ToothId(16, true), new ToothId(15, true), new ToothId(14, true), new ToothId(13, true), new ToothId(12, true), new ToothId(11, true),
            new ToothId(21, true), new ToothId(22, true), new ToothId(23, true), new ToothId(24, true), new ToothId(25, true), new ToothId(26, true), new ToothId(27, true), new ToothId(28, true),
            new ToothId(55, true), new ToothId(54, true), new ToothId(53, true), new ToothId(52, true), new ToothId(51, true),
            new ToothId(61, true), new ToothId(62, true), new ToothId(63, true), new ToothId(64, true), new ToothId(65, true),
        }.AsReadOnly();

        /// <summary>
        /// Lower permanent followed by lower primary teeth; ranks 17..32 then 51..60 keep the list
        /// in rising rank order.
        /// </summary>
        public static readonly IReadOnlyList<ToothId> mixedLowerToothIdOrderedList = new List<ToothId>()
        {
            new ToothId(38, true), new ToothId(37, true), new ToothId(36, true), new ToothId(35, true), new ToothId(34, true), new ToothId(33, true), new ToothId(32, true), new ToothId(31, true),
            new ToothId(41, true), new ToothId(42, true), new ToothId(43, true), new ToothId(44, true), new ToothId(45, true), new ToothId(46, true), new ToothId(47, true), new ToothId(48, true),
            new ToothId(75, true), new ToothId(74, true), new ToothId(73, true), new ToothId(72, true), new ToothId(71, true),
            new ToothId(81, true), new ToothId(82, true), new ToothId(83, true), new ToothId(84, true), new ToothId(85, true),
        }.AsReadOnly();

        /// <summary>
        /// All 52 valid teeth in exactly the order CompareTo sorts them.
        /// </summary>
        public static readonly IReadOnlyList<ToothId> mixedToothIdOrderedList = new List<ToothId>()
        {
            new ToothId(18, true), new ToothId(17, true), new ToothId(16, true), new ToothId(15, true), new ToothId(14, true), new ToothId(13, true), new ToothId(12, true), new ToothId(11, true),
            new ToothId(21, true), new ToothId(22, true), new ToothId(23, true), new ToothId(24, true), new ToothId(25, true), new ToothId(26, true), new ToothId(27, true), new ToothId(28, true),
            new ToothId(38, true), new ToothId(37, true), new ToothId(36, true), new ToothId(35, true), new ToothId(34, true), new ToothId(33, true), new ToothId(32, true), new ToothId(31, true),
            new ToothId(41, true), new ToothId(42, true), new ToothId(43, true), new ToothId(44, true), new ToothId(45, true), new ToothId(46, true), new ToothId(47, true), new ToothId(48, true),
            new ToothId(55, true), new ToothId(54, true), new ToothId(53, true), new ToothId(52, true), new ToothId(51, true),
            new ToothId(61, true), new ToothId(62, true), new ToothId(63, true), new ToothId(64, true), new ToothId(65, true),
            new ToothId(75, true), new ToothId(74, true), new ToothId(73, true), new ToothId(72, true), new ToothId(71, true),
            new ToothId(81, true), new ToothId(82, true), new ToothId(83, true), new ToothId(84, true), new ToothId(85, true),
        }.AsReadOnly();

        /// <summary>
        /// Sort rank for each FDI number, with -1 marking numbers that are not teeth. Permanent
        /// ranks 1..32 equal the Universal numbers (18→1, 28→16, 38→17, 48→32). Primary ranks start
        /// at 41, so 33..40 are never used.
        /// </summary>
        static readonly int[] _fdiRankMap = null;
        /// <summary>
        /// Neighbour toward higher rank within the same jaw, e.g. 12→11, 11→21, 21→22. Entries for
        /// 28, 48, 65 and 85 are -1, so Next never crosses between jaws.
        /// </summary>
        static readonly int[] _nextMap = null;
        /// <summary>
        /// Inverse of the next table, e.g. 22→21, 21→11, 11→12. Entries for 18, 38, 55 and 75 are
        /// -1.
        /// </summary>
        static readonly int[] _prevMap = null;
        /// <summary>
        /// Universal labels: numbers 1..32 for permanent teeth and letters for primary teeth
        /// (55→"A", 51→"E", 61→"F", 85→"T"). Null entries make the formatters return "Invalid".
        /// </summary>
        static readonly string[] _fdiToUniversalStrMap = null;
        /// <summary>
        /// Palmer labels: the position digit, or A..E for primary positions 1..5, combined with a
        /// corner glyph that differs per quadrant (11→"1┘", 21→"└1", 51→"A┘").
        /// </summary>
        static readonly string[] _fdiToPalmerStrMap = null;

        /// <summary>
        /// Each table is laid out as ten rows of ten, with the quadrant digit as the row and the
        /// position digit as the column, so entry [fdi] needs no arithmetic. For example, 36 is row
        /// 3 column 6, rank 19.
        /// </summary>
        static ToothId()
        {
            //                         0, 1, 2, 3, 4, 5, 6, 7, 8, 9,
            _fdiRankMap = new int[] { -1,-1,-1,-1,-1,-1,-1,-1,-1,-1,/*0*/
                                      -1, 8, 7, 6, 5, 4, 3, 2, 1,-1,/*1*/
                                      -1, 9,10,11,12,13,14,15,16,-1,/*2*/
                                      -1,24,23,22,21,20,19,18,17,-1,/*3*/
                                      -1,25,26,27,28,29,30,31,32,-1,/*4*/
                                      -1,45,44,43,42,41,-1,-1,-1,-1,/*5*/
                                      -1,46,47,48,49,50,-1,-1,-1,-1,/*6*/
                                      -1,55,54,53,52,51,-1,-1,-1,-1,/*7*/
                                      -1,56,57,58,59,60,-1,-1,-1,-1,/*8*/
                                      -1,-1,-1,-1,-1,-1,-1,-1,-1,-1 /*9*/ };



            //                       0, 1, 2, 3, 4, 5, 6, 7, 8, 9
            _nextMap = new int[] { -1,-1,-1,-1,-1,-1,-1,-1,-1,-1,/*0*/
                                   -1,21,11,12,13,14,15,16,17,-1,/*1*/
                                   -1,22,23,24,25,26,27,28,-1,-1,/*2*/
                                   -1,41,31,32,33,34,35,36,37,-1,/*3*/
                                   -1,42,43,44,45,46,47,48,-1,-1,/*4*/
                                   -1,61,51,52,53,54,-1,-1,-1,-1,/*5*/
                                   -1,62,63,64,65,-1,-1,-1,-1,-1,/*6*/
                                   -1,81,71,72,73,74,-1,-1,-1,-1,/*7*/
                                   -1,82,83,84,85,-1,-1,-1,-1,-1,/*8*/
                                   -1,-1,-1,-1,-1,-1,-1,-1,-1,-1 /*9*/ };

            //                       0, 1, 2, 3, 4, 5, 6, 7, 8, 9
            _prevMap = new int[] { -1,-1,-1,-1,-1,-1,-1,-1,-1,-1,/*0*/
                                   -1,12,13,14,15,16,17,18,-1,-1,/*1*/
                                   -1,11,21,22,23,24,25,26,27,-1,/*2*/
                                   -1,32,33,34,35,36,37,38,-1,-1,/*3*/
                                   -1,31,41,42,43,44,45,46,47,-1,/*4*/
                                   -1,52,53,54,55,-1,-1,-1,-1,-1,/*5*/
                                   -1,51,61,62,63,64,-1,-1,-1,-1,/*6*/
                                   -1,72,73,74,75,-1,-1,-1,-1,-1,/*7*/
                                   -1,71,81,82,83,84,-1,-1,-1,-1,/*8*/
                                   -1,-1,-1,-1,-1,-1,-1,-1,-1,-1 /*9*/ };

            //                                0   1   2   3   4   5   6   7   8   9
            _fdiToUniversalStrMap = new string[]{ null,  null,  null,  null,  null,  null,  null,  null,  null,  null,/*0*/
                                                 null,  "8",   "7",   "6",   "5",   "4",   "3",   "2",   "1",   null, /*1*/
                                                 null,  "9",   "10",  "11",  "12",  "13",  "14",  "15",  "16",  null, /*2*/
                                                 null,  "24",  "23",  "22",  "21",  "20",  "19",  "18",  "17",  null, /*3*/
                                                 null,  "25",  "26",  "27",  "28",  "29",  "30",  "31",  "32",  null, /*4*/
                                                 null,   "E",   "D",   "C",   "B",   "A",  null,  null,  null,  null, /*5*/
                                                 null,   "F",   "G",   "H",   "I",   "J",  null,  null,  null,  null, /*6*/
                                                 null,   "O",   "N",   "M",   "L",   "K",  null,  null,  null,  null, /*7*/
                                                 null,   "P",   "Q",   "R",   "S",   "T",  null,  null,  null,  null, /*8*/
                                                 null,  null,  null,   null,  null,  null,  null,  null,  null,  null   /*9*/ };

            //                           0    1    2    3    4    5    6    7    8    9
            _fdiToPalmerStrMap = new string[]{ null, null, null, null, null, null, null, null, null, null,/*0*/
                                               null, "1┘", "2┘", "3┘", "4┘", "5┘", "6┘", "7┘", "8┘", null, /*1*/
                                               null, "└1", "└2", "└3", "└4", "└5", "└6", "└7", "└8", null, /*2*/
                                               null, "┌1", "┌2", "┌3", "┌4", "┌5", "┌6", "┌7", "┌8", null, /*3*/
                                               null, "1┐", "2┐", "3┐", "4┐", "5┐", "6┐", "7┐", "8┐", null, /*4*/
                                               null, "A┘", "B┘", "C┘", "D┘", "E┘", null, null, null, null, /*5*/
                                               null, "└A", "└B", "└C", "└D", "└E", null, null, null, null, /*6*/
                                               null, "┌A", "┌B", "┌C", "┌D", "┌E", null, null, null, null, /*7*/
                                               null, "A┐", "B┐", "C┐", "D┐", "E┐", null, null, null, null, /*8*/
                                               null, null, null, null, null, null, null, null, null, null  /*9*/ };
        }

        /// <summary>
        /// Attempt to parse ToothId from given string.
        /// </summary>
        /// <param name="fdiNumber"></param>
        /// <param name="toothId"></param>
        /// <returns></returns>
        public static bool TryParse(string fdiNumber, out ToothId toothId)
        {
            // Parsing success only means an integer was read; numbers that are not teeth, such as
            // 19 or 100, give the invalid id and false.
            if (int.TryParse(fdiNumber, out int fdiNumeric))
            {
                // int.TryParse applies the current culture's integer style, so surrounding white
                // space and a sign are accepted: " 36 " gives tooth 36, while "-36" reaches
                // Generate and comes back invalid.
                toothId = Generate(fdiNumeric);
                return toothId.Valid;
            }
            else
            {
                // A null or non-numeric string ends here with default(ToothId), whose FDI number 0
                // is not a tooth in any table.
                toothId = default(ToothId);
                return false;
            }
        }

        /// <summary>
        /// Attempt to parse a ToothId from the given number. Returns default(ToothId) (invalid) when
        /// given number is not valid ToothId.
        /// </summary>
        /// <param name="fdiNumber"></param>
        /// <returns></returns>
        public static ToothId Generate(int fdiNumber)
        {
            // The range test must come first because _fdiRankMap has exactly 100 entries. For
            // example, Generate(-3) or Generate(123) return the invalid id instead of throwing.
            if (fdiNumber < 0 || fdiNumber >= 100) { return default(ToothId); }
            // A rank of -1 marks an in-range number that is not a tooth, such as 19, 50 or 90.
            // Generate(36) passes this test and yields tooth 36.
            if (_fdiRankMap[fdiNumber] == -1) { return default(ToothId); }
            else { return new ToothId(fdiNumber, true); } // valid id!
        }

        /// <summary>
        /// Same value as default(ToothId): FDI 0, whose rank is -1.
        /// </summary>
        public static ToothId InvalidID => default(ToothId);

        /// <summary>
        /// Construct ToothId from FDI number. Throws ArgumentOutOfRangeException if argument
        /// is not a valid FDI tooth number.
        /// </summary>
        /// <param name="fdiNumber"></param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ToothId(int fdiNumber)
        {
            // Unlike Generate, this constructor throws instead of returning an invalid id. The
            // range test precedes the table lookup so that no index outside the 100-entry table is
            // read.
            if (fdiNumber < 0 || fdiNumber >= 100) { throw new ArgumentOutOfRangeException($"ToothId must be valid number: {fdiNumber}"); }
            _fdiNumber = fdiNumber;
            // In-range numbers that are not teeth, e.g. 19, 56 or 90, are rejected here, so an id
            // built by this constructor is always Valid.
            if (_fdiRankMap[_fdiNumber] == -1) { throw new ArgumentOutOfRangeException($"ToothId must be valid number: {fdiNumber}"); }
        }

        /// <summary>
        /// Private constructor
        /// </summary>
        /// <param name="fdiNumber"></param>
        /// <param name="ignoreValidCheck"></param>
        private ToothId(int fdiNumber, bool ignoreValidCheck)
        {
            // Keeps the 0..99 check that every lookup relies on but skips the rank check, which is
            // what lets the list initializers run before the tables exist.
            if (fdiNumber < 0 || fdiNumber >= 100) { throw new ArgumentOutOfRangeException($"ToothId must be valid number: {fdiNumber}"); }
            _fdiNumber = fdiNumber;
        }

        /// <summary>
        /// Indexing stays in bounds because every constructor limits _fdiNumber to 0..99.
        /// </summary>
        public bool Valid => _fdiRankMap[_fdiNumber] != -1;

        public bool Invalid => !Valid;

        /// <summary>
        /// Valid is tested first so only real teeth count; valid permanent numbers lie in 11..48.
        /// </summary>
        public bool IsPermanent => Valid && _fdiNumber <= 48;

        /// <summary>
        /// Once Valid holds, numbers of 50 and above can only be quadrants 5..8, which contain only
        /// primary teeth.
        /// </summary>
        public bool IsPrimary => Valid && _fdiNumber >= 50;

        public int FdiNumber => _fdiNumber;

        public ModelType Jaw
        {
            get
            {
                if (!Valid) { return ModelType.Unknown; }
                // The quadrant is the tens digit: 36/10 = 3 maps to Lower, and 55/10 = 5 maps to
                // Upper.
                int q = _fdiNumber / 10;
                if (q == 1 || q == 2 || q == 5 || q == 6) { return ModelType.Upper; }
                if (q == 3 || q == 4 || q == 7 || q == 8) { return ModelType.Lower; }
                return ModelType.Unknown;
            }
        }

        public bool IsUpper => Jaw == ModelType.Upper;

        public bool IsLower => Jaw == ModelType.Lower;       

        public bool IsLeft
        {
            get
            {
                // Reads only the tens digit and does not test Valid, so default(ToothId) (quadrant
                // 0) gives false here and true for IsRight. For example, 46 counts as left and 36
                // as right.
                int q = _fdiNumber / 10;
                return q == 1 || q == 4 || q == 5 || q == 8;
            }
        }

        public bool IsRight => !IsLeft;

        public ToothId Next
        {
            get
            {
                // Returns the invalid id for invalid ids before touching the table, and also for
                // 28, 48, 65 and 85, which have no next entry.
                if (!Valid) { return default(ToothId); }
                int nextFdi = _nextMap[_fdiNumber];
                if (nextFdi == -1) { return default(ToothId); }
                // Every non-negative entry in _nextMap is a real tooth, so the checking
                // constructor does not throw here. For example, tooth 11's Next is 21.
                return new ToothId(nextFdi);
            }
        }

        public ToothId Prev
        {
            get
            {
                // Mirrors Next: tooth 21's Prev is 11, and tooth 18's Prev is the invalid id.
                if (!Valid) { return default(ToothId); }
                int prevFdi = _prevMap[_fdiNumber];
                if (prevFdi == -1) { return default(ToothId); }
                return new ToothId(prevFdi);
            }
        }

        public int CompareTo(object obj)
        {
            // A null object ranks before any id, following the IComparable convention.
            if (obj == null) { return 1; }

            // Boxed ToothId values are compared by rank; any other type throws.
            if (obj is ToothId other)
            {
                return CompareTo(other);
            }
            throw new ArgumentException("Object must be of type ToothId");
        }

        public int CompareTo(ToothId other)
        {
            // Orders by rank, not by FDI number: 18 (rank 1) sorts before 11 (rank 8), and 28
            // (rank 16) before 38 (rank 17), matching mixedToothIdOrderedList.
            int rank1 = _fdiRankMap[_fdiNumber];
            int rank2 = _fdiRankMap[other._fdiNumber];
            if (rank1 == -1) { return 1; } // invalid id is always last
            if (rank2 == -1) { return -1; }
            return rank1.CompareTo(rank2);
        }

        public bool Equals(ToothId other)
        {
            // Equality uses the raw number rather than the rank, which keeps it consistent with
            // GetHashCode.
            return _fdiNumber == other._fdiNumber;
        }

        public override bool Equals(object obj) =>
            obj is ToothId valueId && Equals(valueId);

        /// <summary>
        /// The FDI number itself serves as the hash, always in 0..99.
        /// </summary>
        public override int GetHashCode() =>
            _fdiNumber;


        public override string ToString()
        {
            // Plain FDI digits, the same as format "F"; an invalid id gives "0".
            return _fdiNumber. ToString();
        }

        public string ToString(string format, IFormatProvider formatProvider)
        {
            // Null, empty, "F" or "f" give the FDI number. "U" and "P" read the Universal and
            // Palmer tables, returning "Invalid" where the entry is null; for example, 36 gives
            // "19" for U and "┌6" for P.
            if (string.IsNullOrEmpty(format) || format == "F" || format == "f") { return _fdiNumber.ToString(); }
            if (format == "U" || format == "u") { return _fdiToUniversalStrMap[_fdiNumber] ?? "Invalid"; }
            if (format == "P" || format == "p") { return _fdiToPalmerStrMap[_fdiNumber] ?? "Invalid"; }

            // Any other format string throws instead of falling back to FDI.
            throw new FormatException("Invalid format string: " + format);
        }

        public string ToTypeString(ToothNumberingType type)
        {
            // The FDI case ignores validity, so an invalid id prints "0" while Universal and
            // Palmer print "Invalid".
            switch (type)
            {
                case ToothNumberingType.FDI: return _fdiNumber.ToString();
                case ToothNumberingType.Universal: return _fdiToUniversalStrMap[_fdiNumber] ?? "Invalid";
                case ToothNumberingType.Palmer: return _fdiToPalmerStrMap[_fdiNumber] ?? "Invalid";
                default:
                    break;
            }

            // Reached only for enum values other than the three handled cases.
            throw new ArgumentOutOfRangeException("type", "Unknown ToothNumberingType");

        }

        public static bool operator ==(ToothId a, ToothId b) => a.Equals(b);

        /// <summary>
        /// Compares the raw number with an int, so an id can be tested directly against an FDI
        /// literal, e.g. id == 36; default(ToothId) == 0 is true.
        /// </summary>
        public static bool operator ==(ToothId a, int b) => a._fdiNumber == b;

        public static bool operator !=(ToothId a, ToothId b) => !(a.Equals(b));

        public static bool operator !=(ToothId a, int b) => !(a._fdiNumber == b);

        /// <summary>
        /// All relational operators delegate to CompareTo and follow rank order, not numeric order.
        /// ToothId(11) &lt; ToothId(21) holds, and so does ToothId(18) &lt; ToothId(11).
        /// </summary>
        public static bool operator <(ToothId a, ToothId b)
        {
            return a.CompareTo(b) < 0;
        }

        public static bool operator >(ToothId a, ToothId b)
        {
            return a.CompareTo(b) > 0;
        }

        public static bool operator <=(ToothId a, ToothId b)
        {
            return a.CompareTo(b) <= 0;
        }

        public static bool operator >=(ToothId a, ToothId b)
        {
            return a.CompareTo(b) >= 0;
        }


        /// <summary>
        /// Allows if (ToothId.Generate(n)) as a validity test, true only for real teeth.
        /// </summary>
        public static implicit operator bool(ToothId id) { return id.Valid; }
    }
}
