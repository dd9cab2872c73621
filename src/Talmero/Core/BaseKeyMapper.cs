/*
 * Maps each value of an int-backed function enum to one key code and back. The static constructor
 * checks once per enum type that its values are exactly 0..N-1, so a function value can index an
 * array. Each instance takes its defaults from the abstract GetDefaultKeyCodeTable and refuses a
 * table of the wrong length or with a repeated key. It then derives _functionKeyTable, indexed by
 * key code, from _keyCodeTable, indexed by function. GetStringMapper and LoadFromStringMapper turn
 * the forward table into names and back, and any change to _keyCodeTable must be followed by
 * BuildReverseTable so both lookup directions agree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Talmero.Core
{
    public abstract class BaseKeyMapper<TKeyFunction> : IKeyMapper where TKeyFunction : struct, Enum
    {
        /// <summary>
        /// Number of function values, N; every forward table must have exactly this length.
        /// </summary>
        private static readonly int _funcKeyCount;

        /// <summary>
        /// _keyCodeTable[f] is the key bound to function f, with TalmeroKeyCode.None meaning
        /// unbound.
        /// </summary>
        protected TalmeroKeyCode[] _keyCodeTable;
        /// <summary>
        /// _functionKeyTable[k] is the function bound to key code k, or -1 when there is none.
        /// </summary>
        protected int[] _functionKeyTable;

        /// <summary>
        /// Runs once per closed generic type, and an exception here surfaces as a
        /// TypeInitializationException on first use of that type, so a malformed enum fails before
        /// any mapper exists.
        /// </summary>
        static BaseKeyMapper()
        {
            var underlying = Enum.GetUnderlyingType(typeof(TKeyFunction));
            // Restricting to int lets Convert.ToInt32 and the later (int) casts carry values
            // unchanged.
            if (underlying != typeof(int))
            {
                throw new NotSupportedException(typeof(TKeyFunction).Name + " must be an int-backed enum.");
            }

            // 한 번에 int 배열로 추출
            var values = Array.ConvertAll(
                (TKeyFunction[])Enum.GetValues(typeof(TKeyFunction)),
                static v => Convert.ToInt32(v));

            if (values.Length == 0)
            {
                throw new NotSupportedException(typeof(TKeyFunction).Name + " must contain at least one value.");
            }

            int count = values.Length;
            var seen = new bool[count];

            foreach (var v in values)
            {
                // v == -1이면 uint로 바뀌며 count 이상이 되어 자동 실패
                if ((uint)v >= (uint)count)
                {
                    throw new NotSupportedException(string.Format("{0} values must be contiguous 0..{1} (found {2}).", typeof(TKeyFunction).Name, count - 1, v));
                }
                // Enum.GetValues lists every named member, so two names sharing one value reach
                // this check; e.g. values {0,1,1} give count 3 and fail here on the second 1.
                if (seen[v])
                {
                    throw new NotSupportedException(string.Format("{0} contains duplicate value {1}.", typeof(TKeyFunction).Name, v));
                }
                seen[v] = true;
            }

            if (seen.Any(b => b == false))
            {
                throw new NotSupportedException(string.Format("{0} values must be exactly 0..{1} without gaps.", typeof(TKeyFunction).Name, count - 1));
            }

            _funcKeyCount = count;
        }

        /// <summary>
        /// GetDefaultKeyCodeTable is a virtual call made from the base constructor, so it runs
        /// before the derived constructor body and must not depend on fields that body sets.
        /// </summary>
        public BaseKeyMapper()
        {
            _keyCodeTable = GetDefaultKeyCodeTable();

            if (_keyCodeTable == null || _keyCodeTable.Length != _funcKeyCount)
            {
                TalmeroDebug.LogError(string.Format("{0} keyCodeTable and funcKey length mismatched", GetType()));
                throw new ArgumentException($"GetDefaultKeyCodeTable() length must be {_funcKeyCount}.");
            }

            // Duplicates are rejected before the reverse table is built, because BuildReverseTable
            // would otherwise let the later function silently take the key.
            CheckDefaultKeyCodeHasDuplicated();

            // The array is sized to cover every TalmeroKeyCode value, so a key code indexes it
            // directly.
            _functionKeyTable = InputHelper.GetTalmeroKeyArray(-1);
            BuildReverseTable();
        }

        public abstract TalmeroKeyCode[] GetDefaultKeyCodeTable();

        private void CheckDefaultKeyCodeHasDuplicated()
        {
            HashSet<TalmeroKeyCode> checkSet = new HashSet<TalmeroKeyCode>();
            foreach (var keyCode in _keyCodeTable)
            {
                // None may repeat, since several functions can be unbound at once.
                if (keyCode == TalmeroKeyCode.None)
                {
                    continue;
                }
                if (checkSet.Contains(keyCode))
                {
                    TalmeroDebug.LogError(string.Format("[{0}]- GetDefaultKeyCodeTable() has duplicated key {1}", GetType(), keyCode));
                    throw new ArgumentException(string.Format("GetDefaultKeyCodeTable() has duplicated key {0}", keyCode));
                }
                checkSet.Add(keyCode);
            }
        }

        /// <summary>
        /// Rebuilds the key-to-function index from scratch; e.g. _keyCodeTable [K, None, J] gives
        /// _functionKeyTable[K]=0 and [J]=2, with every other slot -1. Clearing first drops entries
        /// for keys that a previous table used.
        /// </summary>
        protected void BuildReverseTable()
        {
            Array.Fill(_functionKeyTable, -1); // reset to -1

            for (int i = 0; i < _keyCodeTable.Length; ++i)
            {
                int k = (int)_keyCodeTable[i];
                // Key codes outside the array (past its end, or negative as a stored "-1" parses)
                // are skipped instead of throwing, and None stays unbound.
                if ((uint)k < (uint)_functionKeyTable.Length && _keyCodeTable[i] != TalmeroKeyCode.None)
                {
                    _functionKeyTable[k] = i;
                }
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int GetFunctionKey(TalmeroKeyCode keyCode)
        {
            int ikeyCode = (int)keyCode;
            // Key codes past the array end report -1, the same as an unbound key.
            if (ikeyCode >= _functionKeyTable.Length)
            {
                return -1;
            }

            return _functionKeyTable[ikeyCode];
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int GetFunctionKey(TalmeroMouseButton mouseButton)
        {
            // Buttons without a Mouse0..Mouse6 counterpart become None, which BuildReverseTable
            // never binds.
            return GetFunctionKey(InputHelper.Convert(mouseButton));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public TalmeroKeyCode GetKeyCode(int functionKey)
        {
            // An out-of-range function value gives None rather than throwing.
            if (functionKey < 0 || functionKey >= _keyCodeTable.Length)
            {
                return TalmeroKeyCode.None;
            }

            return _keyCodeTable[functionKey];
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public TalmeroMouseButton GetMouseButton(int functionKey)
        {
            if (functionKey < 0 || functionKey >= _keyCodeTable.Length)
            {
                return TalmeroMouseButton.None;
            }

            // A function bound to a keyboard key reports TalmeroMouseButton.None.
            return InputHelper.Convert(_keyCodeTable[functionKey]);
        }

        /// <summary>
        /// Produces function name to key name for every function, falling back to the number when a
        /// value has no name. The dictionary ignores case in its keys, matching the
        /// case-insensitive parsing in LoadFromStringMapper.
        /// </summary>
        public Dictionary<string, string> GetStringMapper()
        {
            Dictionary<string, string> dic = new(_keyCodeTable.Length, StringComparer.OrdinalIgnoreCase);
            int length = _keyCodeTable.Length;
            for (int i = 0; i < length; ++i)
            {
                string funcName = Enum.GetName(typeof(TKeyFunction), i) ?? i.ToString();
                string keyName = Enum.GetName(typeof(TalmeroKeyCode), _keyCodeTable[i]) ?? _keyCodeTable[i].ToString();
                dic[funcName] = keyName;
            }
            return dic;
        }

        /// <summary>
        /// Applies a partial map. Functions absent from it keep their current key. Entries whose
        /// function or key name fails to parse are skipped. A map that would leave two functions
        /// on one key is refused whole.
        /// </summary>
        public bool LoadFromStringMapper(Dictionary<string, string> stringMapper)
        {
            if (stringMapper == null)
            {
                return false;
            }

            // Copy current table
            TalmeroKeyCode[] newTable = (TalmeroKeyCode[])_keyCodeTable.Clone();
            // Keys assigned by this map so far, which catches two entries naming the same key.
            HashSet<TalmeroKeyCode> mapperCheck = new HashSet<TalmeroKeyCode>();
            bool isError = false;
            foreach (var kv in stringMapper)
            {
                // TryParse also accepts numeric strings, including numbers outside the enum, so
                // the range is checked below.
                if (Enum.TryParse<TKeyFunction>(kv.Key, true, out TKeyFunction funcKey))
                {
                    int functionKey = Convert.ToInt32(funcKey);
                    if ((uint)functionKey >= (uint)newTable.Length)
                    {
                        continue;
                    }

                    // Validate keyCode name
                    if (Enum.TryParse<TalmeroKeyCode>(kv.Value, true, out var keyCode))
                    {
                        if (mapperCheck.Contains(keyCode) && keyCode != TalmeroKeyCode.None)
                        {
                            isError = true;
                            TalmeroDebug.LogError(string.Format("[{0}]- LoadFromStringMapper duplicated key {1} for function {2}", GetType(), keyCode, funcKey));
                            // Stops at the first clash; nothing is committed.
                            break;
                        }
                        else
                        {
                            newTable[functionKey] = keyCode;
                            mapperCheck.Add(keyCode);
                        }
                    }
                }
            }

            if (isError)
            {
                return false;
            }

            // This second pass catches clashes between a remapped key and one left in place; e.g.
            // with table [K, J] and the map {function 0 → J}, newTable becomes [J, J], so the load
            // fails and the old table stays.
            HashSet<TalmeroKeyCode> tableCheck = new HashSet<TalmeroKeyCode>();
            foreach (var code in newTable)
            {
                if (code != TalmeroKeyCode.None && !tableCheck.Add(code))
                {
                    TalmeroDebug.LogError(string.Format("[{0}]- LoadFromStringMapper duplicated key {1}", GetType(), code));
                    return false;
                }
            }

            // Commit change
            _keyCodeTable = newTable;

            // Update reverse table
            BuildReverseTable();

            return true;
        }
    }
}
