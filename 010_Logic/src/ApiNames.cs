using Talmero.App;
using StringTables;

public static class ApiNames
{
	/// <summary>
	/// Any variant other than Alternate, including values added later, falls through to the
	/// standard path string.
	/// </summary>
	public static string SelectApiPath(ApiTarget a)
	{
		if (ApiSettings.ApiVariant() != ApiVariant.Alternate)
		{
			return a.GetString201();
		}
		return a.GetString197();
	}

	/// <summary>
	/// Read fresh on every access, so a change to the configured variant takes effect without
	/// caching.
	/// </summary>
	public static string CurrentApiName
	{
		get
		{
			if (ApiSettings.ApiVariant() != ApiVariant.Alternate)
			{
				return ApiSettings.StandardApiName();
			}
			return ApiSettings.AlternateApiName();
		}
	}

	public static string SelectApiLabel(ApiTarget a)
	{
		if (ApiSettings.ApiVariant() != ApiVariant.Alternate)
		{
			return a.GetString201();
		}
		return a.GetString197();
	}
}
