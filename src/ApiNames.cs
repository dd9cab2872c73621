using Talmero.App;
using StringTables;

public static class ApiNames
{
	/// <summary>
	/// Any variant other than PMS, including values added later, falls through to the
	/// standard path string.
	/// </summary>
	public static string SelectApiPath(OrthoSession session)
	{
		if (ApiSettings.ApiVariant() != ApiVariant.PMS)
		{
			return session.Key;
		}
		return session.Code;
	}

	/// <summary>
	/// Read fresh on every access, so a change to the configured variant takes effect without
	/// caching.
	/// </summary>
	public static string CurrentApiName
	{
		get
		{
			if (ApiSettings.ApiVariant() != ApiVariant.PMS)
			{
				return ApiSettings.StandardApiName();
			}
			return ApiSettings.AlternateApiName();
		}
	}

	public static string SelectApiLabel(OrthoSession session)
	{
		if (ApiSettings.ApiVariant() != ApiVariant.PMS)
		{
			return session.Key;
		}
		return session.Code;
	}
}
