/*
 * Maps the app variant read from ApiSettings onto boolean checks and onto pairs of string-table
 * entries, used as a key and its description. Nothing is cached: every property and method reads
 * ApiSettings.AppVariant() again, so results follow the current setting. Several properties are
 * duplicates under different names: three test for Standard, two for not Standard, and two for
 * Extended.
 */
using Talmero.App;
using StringTables;

public static class AppVariants
{
    /// <summary>
    /// True only for Extended, whereas IsNotStandardVariant and IsNonBaseVariant are true for any
    /// value other than Standard.
    /// </summary>
    public static bool IsSecondVariant
    {
        get { return ApiSettings.AppVariant() == AppVariant.Extended; }
    }

    public static bool IsStandardVariant
    {
        get { return ApiSettings.AppVariant() == AppVariant.Standard; }
    }

    public static bool IsNotStandardVariant
    {
        get { return ApiSettings.AppVariant() != AppVariant.Standard; }
    }

    public static bool IsPrimaryVariant
    {
        get { return ApiSettings.AppVariant() == AppVariant.Standard; }
    }

    /// <summary>
    /// Because of the short-circuit, passing true returns the standard pair without reading the
    /// setting at all. Passing false gives the standard pair only when the variant is Standard.
    /// </summary>
    public static (string key, string descKey) ResolveLabelPair(bool forceStandard)
    {
        if (forceStandard || ApiSettings.AppVariant() == AppVariant.Standard)
        {
            return (key: StringTable.GetString2(), descKey: StringTable.GetString3());
        }

        return (key: StringTable.GetString0(), descKey: StringTable.GetString1());
    }

    public static (string key, string descKey) ResolveMessagePair(bool forceStandard)
    {
        if (forceStandard || ApiSettings.AppVariant() == AppVariant.Standard)
        {
            return (key: StringTable.GetString6(), descKey: StringTable.GetString7());
        }

        return (key: StringTable.GetString4(), descKey: StringTable.GetString5());
    }

    public static bool IsBaseVariant
    {
        get { return ApiSettings.AppVariant() == AppVariant.Standard; }
    }

    public static bool IsExtendedVariant
    {
        get { return ApiSettings.AppVariant() == AppVariant.Extended; }
    }

    public static (string key, string descKey) ResolveHeaderPair(bool forceStandard)
    {
        if (forceStandard || ApiSettings.AppVariant() == AppVariant.Standard)
        {
            return (key: StringTable.GetString10(), descKey: StringTable.GetString11());
        }

        return (key: StringTable.GetString8(), descKey: StringTable.GetString9());
    }

    /// <summary>
    /// Both branches return the same key, so only the description depends on the variant.
    /// </summary>
    public static (string key, string descKey) ResolveNamePair(bool forceStandard)
    {
        if (forceStandard || ApiSettings.AppVariant() == AppVariant.Standard)
        {
            return (key: StringTable.GetString12(), descKey: StringTable.GetString14());
        }

        return (key: StringTable.GetString12(), descKey: StringTable.GetString13());
    }

    public static bool IsNonBaseVariant
    {
        get { return ApiSettings.AppVariant() != AppVariant.Standard; }
    }

    /// <summary>
    /// Uses the same selection rule as the other pairs: forced or Standard returns entries 17 and
    /// 18, and otherwise 15 and 16.
    /// </summary>
    public static (string key, string descKey) ResolveEndpointPair(bool forceStandard)
    {
        if (forceStandard || ApiSettings.AppVariant() == AppVariant.Standard)
        {
            return (key: StringTable.GetString17(), descKey: StringTable.GetString18());
        }

        return (key: StringTable.GetString15(), descKey: StringTable.GetString16());
    }
}
