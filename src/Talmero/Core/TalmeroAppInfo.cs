/*
 * Holds process-wide version and product metadata in static fields that stay empty or -1 until
 * InitializeVersioning runs; the properties only expose those fields. InitializeVersioning pads or
 * trims the version string to exactly four dot-separated parts, also keeps a three-part form,
 * parses each part to an integer and logs the result through TalmeroDebug.
 */
using System;

namespace Talmero.Core
{
    /// <summary>
    /// The version info
    /// </summary>
    public static class TalmeroAppInfo
    {

        #region Variable

        /// <summary>
        /// Real program version \n
        /// format: Major version.Minor version.Revision.Bulid version
        /// </summary>
        private static string _version = "";

        /// <summary>
        /// Three-part major.minor.patch form taken from the normalized version; the build part is
        /// dropped.
        /// </summary>
        private static string _versionXXX = "";

        /// <summary>
        /// -1 here and in the three fields below means InitializeVersioning has not run yet.
        /// </summary>
        private static int _majorVersion = -1;

        private static int _minorVersion = -1;

        private static int _patchVersion = -1;

        private static int _buildVersion = -1;

        private static string _commitSHA = "";

        private static string _buildDate = "";

        private static string _programName = "";

        private static string _companyName = "";
        #endregion

        #region API

        public static string ProgramName => _programName;

        public static string CompanyName => _companyName;

        public static string Version => _version;

        public static string VersionXXX => _versionXXX;

        public static int MajorVersion => _majorVersion;

        public static int MinorVersion => _minorVersion;

        public static int PatchVersion => _patchVersion;

        public static int BuildVersion => _buildVersion;

        public static string CommitSHA => _commitSHA;

        public static string BuildDate => _buildDate;


        #endregion
        public static void InitializeVersioning(string version, string buildDate, string commitSHA, string productName, string companyName, bool dev = false)
        {
            // 1. Version check.

            if (string.IsNullOrWhiteSpace(version)) throw new ArgumentNullException("version must be not empty");

            _version = version;
            _programName = productName;
            _companyName = companyName;

            string[] versions = _version.Split('.');

            switch (versions.Length)
            {
                case 0:
                    _version = "0.0.0.0";
                    _versionXXX = "0.0.0";
                    break;
                case 1:
                    _version = versions[0] + ".0.0.0";
                    _versionXXX = versions[0] + ".0.0";
                    break;
                case 2:
                    _version = versions[0] + "." + versions[1] + ".0.0";
                    _versionXXX = versions[0] + "." + versions[1] + ".0";
                    break;
                case 3:
                    _version = versions[0] + "." + versions[1] + "." + versions[2] + ".0";
                    _versionXXX = versions[0] + "." + versions[1] + "." + versions[2];
                    break;
                default:
                    _version = versions[0] + "." + versions[1] + "." + versions[2] + "." + versions[3];
                    _versionXXX = versions[0] + "." + versions[1] + "." + versions[2];
                    break;
            }

            // Splitting the normalized string again guarantees four parts, so indexes 0 to 3 below
            // are in range.
            versions = _version.Split('.');


            // A part that is not an integer, as in "1.x", leaves that field at 0, TryParse's
            // failure value, and logs an error instead of throwing.
            if (!int.TryParse(versions[0], out _majorVersion)) TalmeroDebug.LogError("version major pares failed - " + versions[0]);

            if (!int.TryParse(versions[1], out _minorVersion)) TalmeroDebug.LogError("version minor pares failed - " + versions[1]);

            if (!int.TryParse(versions[2], out _patchVersion)) TalmeroDebug.LogError("revision pares failed - " + versions[2]);

            if (!int.TryParse(versions[3], out _buildVersion)) TalmeroDebug.LogError("build version pares failed - " + versions[3]);

            _buildDate = buildDate;

            _commitSHA = commitSHA;

            TalmeroDebug.Log("program name - " + _programName + ", company name: " + _companyName + ", ");

            TalmeroDebug.Log("program version - " + _version + " -commit sha: " + _commitSHA + ", -build date: " + _buildDate);

        }
    }
}
