/*
 * Names the settings' folders and files, plus the Korean locale code, as compile-time constants
 * that can also appear in switch cases, attributes and other constants.
 */
namespace Talmero.App.Logic
{
    /// <summary>
    /// File and folder names of the settings.
    /// </summary>
    public static class Constant
    {
        public const string CONFIG_FOLDER_NAME = "Config";
        public const string APP_CONFIG_NAME = "AppConfig";
        /// <summary>
        /// Holds no leading dot, unlike the credential file names, which carry their extension
        /// already.
        /// </summary>
        public const string JSON_EXTENSION = "json";
        public const string CREDENTIAL_FILE_NAME = "Credential.json";
        public const string BOT_CONFIG_FOLDER_NAME = "BotConfig";
        public const string BOT_CREDENTIAL_FILE_NAME = "BotCredential.json";
        public const string DALMEVIA_CONFIG_FOLDER_NAME = "BrandConfig";
        public const string DALMEVIA_CREDENTIAL_FILE_NAME = "BrandCredential.json";
    }

    /// <summary>
    /// Locale codes.
    /// </summary>
    public static class TalmeroLocale
    {
        public const string KR = "ko-KR";
    }
}
