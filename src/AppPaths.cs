using Localization;
using Talmero.App.Logic;
using Talmero.Core;

using System.IO;

/// <summary>
/// Folder layout; the brand paths are always set together by one of the Set*Directory methods so
/// folder and token file stay consistent.
/// </summary>
public class AppPaths
{
    /// <summary>
    /// 프로그램의 기준 폴더
    /// </summary>
    private string _basePath;

    /// <summary>
    /// Dental's Common Configure 폴더 경로
    /// </summary>
    private string _commonPath;

    private string _credentialPath;

    /// <summary>
    /// 각 브랜드 전용 설정 폴더 (매번 바뀜, 보통 _basePath가 됨)
    /// </summary>
    private string _brandPath;
    /// <summary>
    /// 각 브랜드의 환경 설정 폴더
    /// </summary>
    private string _brandConfigPath;
    /// <summary>
    /// 액세스 토큰이 담긴 파일 경로
    /// </summary>
    private string _brandTokenPath;


    /// <summary>
    /// 프로그램의 기본 폴더 경로
    /// </summary>
    public string RootPath => _basePath;

    /// <summary>
    /// Dental's Common Configure 폴더 경로
    /// </summary>
    public string DataPath => _commonPath;

    public string CachePath => _credentialPath;

    /// <summary>
    /// 현재 실행된 프로그램 브랜드의 폴더 경로
    /// </summary>
    public string BaseDirectory => _brandPath;

    /// <summary>
    /// 현재 실행된 프로그램 브랜드의 환경 설정 폴더 경로
    /// </summary>
    public string PrimaryFile => _brandConfigPath;

    /// <summary>
    /// 액세스 토큰 파일 경로
    /// </summary>
    public string SecondaryFile => _brandTokenPath;

    /// <summary>
    /// Builds on the brand config path, so it is only usable after a Set*Directory call.
    /// </summary>
    public string PrimaryFileAlt => Path.Combine(_brandConfigPath, EncodedStrings.GetString38());


    #region Set
    /// <summary>
    /// Brand paths are filled from the base path only the first time; a brand folder already chosen
    /// is kept on later calls.
    /// </summary>
    public void SetPaths(string basePath, string commonPath, string credentialPath)
    {
        _basePath = basePath;
        _credentialPath = credentialPath;
        _commonPath = commonPath;

        if (string.IsNullOrEmpty(_brandPath))
        {
            SetDefaultDirectory(_basePath);
        }
    }


    /// <summary>
    /// Each Set*Directory variant replaces the brand folder, config path and token path as one
    /// unit; only the names under the folder differ.
    /// </summary>
    public void SetDevDirectory(string basePath)
    {
        _brandPath = basePath;
        _brandConfigPath = Path.Combine(basePath, EncodedStrings.GetString32());
        _brandTokenPath = Path.Combine(basePath, Constant.CREDENTIAL_FILE_NAME);
    }

    public void SetReleaseDirectory(string basePath)
    {
        _brandPath = basePath;
        _brandConfigPath = Path.Combine(basePath, Constant.BOT_CONFIG_FOLDER_NAME);
        _brandTokenPath = Path.Combine(basePath, Constant.BOT_CREDENTIAL_FILE_NAME);
    }

    public void SetAlternateDirectory(string basePath)
    {
        _brandPath = basePath;
        _brandConfigPath = Path.Combine(basePath, EncodedStrings.GetString39());
        _brandTokenPath = Path.Combine(basePath, EncodedStrings.GetString40());
    }


    /// <summary>
    /// Also called from AppConfig.ReadAfter with the saved base folder, which then overrides the
    /// folder set by SetPaths.
    /// </summary>
    public void SetDefaultDirectory(string brandPath)
    {
        _brandPath = brandPath;
        _brandConfigPath = Path.Combine(brandPath, Constant.DALMEVIA_CONFIG_FOLDER_NAME);
        _brandTokenPath = Path.Combine(brandPath, Constant.DALMEVIA_CREDENTIAL_FILE_NAME);
    }
    #endregion
}
