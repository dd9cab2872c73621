/*
 * Holds the app-wide settings objects behind a singleton. Initialize creates the config, key
 * settings, PMS and OMS login and API objects, and a shared RenderHandler. Configure must run
 * afterwards to give them paths and load them: it sets the paths, reads or creates the app config,
 * reads key settings from the same folder, and points both API configs at the dev server from
 * ApiSettings.
 */
using Talmero.Core;
using Talmero.Render;

using System;


namespace Talmero.App.Logic
{
    public class AppData : SingletonBase<AppData>
    {
        /// <summary>
        /// Starting value for the config's directory and base path, until Configure or a read
        /// replaces them.
        /// </summary>
        public const string DEFAULT_PATH = "C:\\DALMEVIA\\IMAGES";


        #region Field
        private AppConfig _appConfig;
        private TalmeroPMSApiConfig _PMSApiConfig;
        private TalmeroPMSLoginInfo _PMSLoginInfo;
        private TalmeroOMSApiConfig _OMSApiConfig;
        private TalmeroOMSLoginInfo _OMSLoginInfo;
        private InputKeySetting _inputKeySetting;
        private RenderHandler _renderHandler;
        #endregion


        #region Property
        public AppConfig Config => _appConfig;
        public TalmeroPMSApiConfig PmsApiConfig => _PMSApiConfig;
        public TalmeroPMSLoginInfo PmsLoginInfo => _PMSLoginInfo;
        public TalmeroOMSApiConfig OmsApiConfig => _OMSApiConfig;
        public TalmeroOMSLoginInfo OmsLoginInfo => _OMSLoginInfo;
        public InputKeySetting InputSettings => _inputKeySetting;
        public RenderHandler Renderer => _renderHandler;
        /// <summary>
        /// Reads through the config, so it throws NullReferenceException if used before Initialize
        /// has created _appConfig.
        /// </summary>
        public AppPaths AppPaths => _appConfig.appPath;
        #endregion


        #region Constructor
        private AppData() { }
        #endregion


        #region Initialize
        protected override void Initialize()
        {
            _appConfig = new AppConfig();

            _inputKeySetting = new InputKeySetting();

            _PMSLoginInfo = new TalmeroPMSLoginInfo();
            _PMSApiConfig = new TalmeroPMSApiConfig();

            _OMSLoginInfo = new TalmeroOMSLoginInfo();
            _OMSApiConfig = new TalmeroOMSApiConfig();

            _renderHandler = new RenderHandler();
        }

        public TalmeroPMSApiConfig GetPmsApiConfig()
        {
            return _PMSApiConfig;
        }

        public TalmeroPMSLoginInfo GetPmsLoginInfo()
        {
            return _PMSLoginInfo;
        }

        public TalmeroOMSApiConfig GetOmsApiConfig()
        {
            return _OMSApiConfig;
        }

        public TalmeroOMSLoginInfo GetOmsLoginInfo()
        {
            return _OMSLoginInfo;
        }

        /// <summary>
        /// Empty strings pass the null check; only null throws InvalidOperationException. SetPaths
        /// sets the brand folders from basePath when none are set yet. A successful Read can then
        /// move them to appBasePath through ReadAfter, if that folder exists.
        /// </summary>
        public void Configure(string basePath, string commonPath, string credentialPath, string dccSharedConfigPath = null)
        {
            string brandBasePath = basePath;
            string brandCommonPath = commonPath;
            string brandCredentialPath = credentialPath;

            if (brandBasePath == null || brandCommonPath == null || brandCredentialPath == null)
            {
                throw new InvalidOperationException("AppData :: InitAppPath :: Value cannot be null.");
            }

            _appConfig.appPath.SetPaths(brandBasePath, brandCommonPath, brandCredentialPath);

            // The config and the key settings both live in RootPath combined with
            // CONFIG_FOLDER_NAME.
            string brandConfigDir = System.IO.Path.Combine(_appConfig.appPath.RootPath, Constant.CONFIG_FOLDER_NAME);
            _appConfig.directoryPath = brandConfigDir;

            var res = _appConfig.Read();
            if (!res)
            {
                TalmeroDebug.Log("AppData :: InitAppPath :: Setting Not Found, Basic Setting");
                // When Read returns false, the config keeps its defaults, and a non-empty
                // dccSharedConfigPath then replaces the default locale.
                if (!string.IsNullOrEmpty(dccSharedConfigPath))
                {
                    _appConfig.locale = dccSharedConfigPath;
                }
            }

            // Written whether or not Read succeeded, so the first run creates the file with the
            // current values.
            _appConfig.Write();

            _inputKeySetting.directoryPath = brandConfigDir;
            _inputKeySetting.Read();

            _PMSApiConfig.SetDevServer(ApiSettings.GetDevServer());
            _OMSApiConfig.SetDevServer(ApiSettings.GetDevServer());
        }
        #endregion
    }
}
