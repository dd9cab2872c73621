/*
 * Test layer key actions; each EnumMember value, identical to its member name, gives the
 * serialized text.
 */
using Talmero.Core;

using System.Runtime.Serialization;


namespace Talmero.App.Logic
{
    #region 9.Test
    public enum TestFunctionKey
    {
        [EnumMember(Value = "Swap")]
        Swap,
        [EnumMember(Value = "Next")]
        Next,
        [EnumMember(Value = "Prev")]
        Prev,
        [EnumMember(Value = "Close")]
        Close,
    }
    #endregion
}
