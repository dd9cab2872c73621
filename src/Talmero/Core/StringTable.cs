namespace Talmero.Core
{
    /// <summary>
    /// The view layer's own strings, hidden from a reader of the sources. Each entry returns an
    /// opaque token that names its StringCode member; the texts are not in the sources and are not
    /// decoded here.
    /// </summary>
    public static class StringTable
    {
        public enum StringCode
        {
            Common_PatientMax,
            Common_PatientMan,
            Treat_DetailCourse_StepAbbr,
            Patient_Detail_Param_Info3,
        }

        public static string GetString(StringCode code) => "StringCode." + code;
    }

    /// <summary>
    /// StringCode.X.GetString(), the same entry as StringTable.GetString(StringCode.X).
    /// </summary>
    public static class StringCodeExtensions
    {
        public static string GetString(this StringTable.StringCode code) => StringTable.GetString(code);
    }
}
