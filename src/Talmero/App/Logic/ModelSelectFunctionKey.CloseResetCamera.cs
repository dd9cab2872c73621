/*
 * Key actions for model selection; each EnumMember value is the serialized name and matches the
 * member name.
 */
using Talmero.Core;

using System.Runtime.Serialization;


namespace Talmero.App.Logic
{
    #region 8.ModelSelect
    public enum ModelSelectFunctionKey
    {
        [EnumMember(Value = "Close")]
        Close,
        [EnumMember(Value = "Reset_Camera")]
        Reset_Camera,
    }
    #endregion
}
