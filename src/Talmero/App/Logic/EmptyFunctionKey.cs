/*
 * Key actions of the empty layer: only Close, serialized as Close.
 */
using Talmero.Core;

using System.Runtime.Serialization;


namespace Talmero.App.Logic
{
    #region 1.Empty
    public enum EmptyFunctionKey
    {
        [EnumMember(Value = "Close")]
        Close,
    }
    #endregion
}
