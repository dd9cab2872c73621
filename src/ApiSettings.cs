using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

using Cysharp.Threading.Tasks;

using Talmero.App;
using Talmero.App.Logic;
using Talmero.Core;

/// <summary>
/// What the launch sets for this run: the app and API variants, the patient and the API names, the
/// manual target file, the mock login values, the OMS exchange code, the beta channel, the dev
/// server, the logo and the servers' address. A launch URL (`protocol?key=value&amp;...&amp;token=jwt`) is read first,
/// its token's claims counting as values too; then `--key value` command-line arguments override.
/// Keys: apiVariant, appVariant, patientId, standardApiName, alternateApiName, targetFile, mock,
/// mockEmail, mockPassword, mockRefreshToken, exchangeCode, beta, devServer, logoUrl, serverBase.
/// </summary>
public static class ApiSettings
{
    private static readonly string[] Keys =
    {
        "apiVariant", "appVariant", "patientId", "standardApiName", "alternateApiName", "targetFile", "mock",
        "mockEmail", "mockPassword", "mockRefreshToken", "exchangeCode", "beta", "devServer", "logoUrl", "serverBase",
    };

    private static Dictionary<string, string> _values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Reads a launch URL; an empty one leaves the settings as they are.
    /// </summary>
    public static void InitializeConfig(string url)
    {
        if (string.IsNullOrEmpty(url)) return;
        int query = url.IndexOf('?');
        var values = ArgumentUtils.ExtractURLParmas(url, query < 0 ? url : url.Substring(0, query));
        if (values.TryGetValue("token", out var token) && !string.IsNullOrEmpty(token))
        {
            try
            {
                foreach (var claim in ArgumentUtils.DecodeJwtPayload(token))
                    values[claim.Key] = claim.Value;
            }
            catch (FormatException e)
            {
                TalmeroDebug.LogWarning($"ApiSettings: the launch token is not a JWT: {e.Message}");
            }
        }
        foreach (var pair in values)
            _values[pair.Key] = pair.Value;
    }

    /// <summary>
    /// Reads the launch URL the program was started with: the first argument with a scheme and a
    /// query.
    /// </summary>
    public static void InitializeConfig()
    {
        var args = Environment.GetCommandLineArgs();
        for (int i = 1; i < args.Length; i++)
        {
            if (args[i].Contains("://") && args[i].Contains('?'))
            {
                InitializeConfig(args[i]);
                return;
            }
        }
    }

    public static void InitializeConfigFromArguments()
    {
        foreach (var key in Keys)
        {
            var value = ArgumentUtils.GetCommandLineArgumentValue("--" + key);
            if (!string.IsNullOrEmpty(value))
                _values[key] = value;
        }
    }

    private static string Get(string key) => ArgumentUtils.GetValue(_values, key);

    public static Talmero.App.ApiVariant ApiVariant() => ArgumentUtils.GetValue(_values, "apiVariant", Talmero.App.ApiVariant.Unknown);
    public static Talmero.App.AppVariant AppVariant() => ArgumentUtils.GetValue(_values, "appVariant", Talmero.App.AppVariant.Unknown);
    public static string PatientId() => Get("patientId");
    public static string StandardApiName() => Get("standardApiName");
    public static string AlternateApiName() => Get("alternateApiName");
    public static bool UseManualTargetFile() => !string.IsNullOrEmpty(ManualTargetFile());
    public static string ManualTargetFile() => Get("targetFile");
    public static bool IsMock() => ArgumentUtils.GetValue(_values, "mock", false);
    public static string GetMockEmail() => Get("mockEmail");
    public static string GetMockPassword() => Get("mockPassword");
    public static string GetMockRefreshToken() => Get("mockRefreshToken");
    public static string GetEmbeddedExchangeCode() => Get("exchangeCode");

    /// <summary>
    /// The beta (experimental) build: the update channel is Beta and the splash says so.
    /// </summary>
    public static bool IsExperimental() => ArgumentUtils.GetValue(_values, "beta", false);

    public static bool GetDevServer() => ArgumentUtils.GetValue(_values, "devServer", false);

    /// <summary>
    /// One address (`http://127.0.0.1:PORT`, the local stand-in servers) that takes the place of
    /// the PMS, OMS, update and support-ticket servers' fixed ones; empty keeps those.
    /// </summary>
    public static string ServerBase() => Get("serverBase").TrimEnd('/');

    /// <summary>
    /// Fetches the logo named by logoUrl into a temporary file and hands its path to the config;
    /// without one, or when it can't be had, the path is empty and the built-in logo shows.
    /// </summary>
    public static async UniTask DownloadLogo(CancellationToken cancellationToken)
    {
        var config = SingletonBase<AppData>.Instance.Config;
        var url = Get("logoUrl");
        if (string.IsNullOrEmpty(url))
        {
            config.AppLogoFilePath = string.Empty;
            return;
        }

        var path = Path.Combine(Path.GetTempPath(), "logo" + Path.GetExtension(new Uri(url).AbsolutePath));
        using (var file = File.Create(path))
        {
            var response = await TalmeroNetworking.RequestAsync(new TalmeroRequest
            {
                Url = url,
                Method = "GET",
                DownloadFile = true,
                DownloadStream = file,
                Cancellation = cancellationToken,
            });
            config.AppLogoFilePath = response.Status == TalmeroRequestStatus.Success ? path : string.Empty;
        }
    }
}
