/*
 * Result codes of the OMS and PMS REST calls, plus the categories of PMS files. The two result
 * enums share names but not numbers, so a code must be converted by name, never by casting its
 * integer from one enum to the other.
 */
namespace Talmero.App
{
    /// <summary>
    /// OMS add container 및 put 결과값 
    /// </summary>
    public enum OMSRestResult : int
    {
        /// <summary>
        /// Success, CANCELLED and PARSE_ERROR are the only codes whose numbers match in both enums.
        /// </summary>
        Success                                  = 0,
        CANCELLED                                = 1,
        PARSE_ERROR                              = 2,
        /// <summary>
        /// Present only in OMS; it shifts every later OMS value up by one relative to PMS.
        /// </summary>
        INVALID_EXCHANGE_TOKEN                   = 3,
        INVALID_TOKEN                            = 4,
        INVALID_TOKEN_TYPE                       = 5,
        EXPIRED_TOKEN                            = 6,
        HEADER_NOT_FOUND                         = 7,
        AUTHORIZATION_HEADER_NOT_FOUND           = 8,
        UNKNOWN_ERROR                            = 9,
        INVALID_PARAMETER                        = 10,
        DATA_NOT_FOUND                           = 11,
        ORGANIZATION_ACCESS_PERMISSION_NOT_FOUND = 12,
        /// <summary>
        /// PERMISSION_DENIED exists only in OMS, so from PASSWORD_NOT_MATCH on the gap to PMS
        /// widens to two.
        /// </summary>
        PERMISSION_DENIED                        = 13,
        PASSWORD_NOT_MATCH                       = 14,
        DUPLICATED_KEY                           = 15,
        AWS_ERROR                                = 16,
        DOWNLOAD_FILE_FAILED                     = 17,
        DOWNLOAD_FILE_FAILED_DIR_NOT_FOUND       = 18,
        PUT_FILE_FAILED                          = 19,
        CREDIT_NOT_ENOUGH                        = 20,
        REQUEST_ERROR                            = 21,
        REQUEST_ABORTED                          = 22,
        REQUEST_CONNECTION_TIMEDOUT              = 23,
        REQUEST_TIMEDOUT                         = 24,
        REQUEST_UNHANDLED_STATE                  = 25,
    }

    /// <summary>
    /// Same names as OMSRestResult minus two entries, e.g. INVALID_TOKEN is 3 here but 4 in OMS,
    /// and REQUEST_UNHANDLED_STATE is 23 here but 25 in OMS.
    /// </summary>
    public enum PMSRestResult : int
    {
        Success                                  = 0,
        CANCELLED                                = 1,
        PARSE_ERROR                              = 2,
        INVALID_TOKEN                            = 3,
        INVALID_TOKEN_TYPE                       = 4,
        EXPIRED_TOKEN                            = 5,
        HEADER_NOT_FOUND                         = 6,
        AUTHORIZATION_HEADER_NOT_FOUND           = 7,
        UNKNOWN_ERROR                            = 8,
        INVALID_PARAMETER                        = 9,
        DATA_NOT_FOUND                           = 10,
        ORGANIZATION_ACCESS_PERMISSION_NOT_FOUND = 11,
        PASSWORD_NOT_MATCH                       = 12,
        DUPLICATED_KEY                           = 13,
        AWS_ERROR                                = 14,
        DOWNLOAD_FILE_FAILED                     = 15,
        DOWNLOAD_FILE_FAILED_DIR_NOT_FOUND       = 16,
        PUT_FILE_FAILED                          = 17,
        CREDIT_NOT_ENOUGH                        = 18,
        REQUEST_ERROR                            = 19,
        REQUEST_ABORTED                          = 20,
        REQUEST_CONNECTION_TIMEDOUT              = 21,
        REQUEST_TIMEDOUT                         = 22,
        REQUEST_UNHANDLED_STATE                  = 23,
    }

    /// <summary>
    /// Error is the first member, so an unset PMSFileType defaults to Error.
    /// </summary>
    public enum PMSFileType
    {
        Error,
        UpperModel,
        LowerModel,
        CBCT,
        Ceph,
        Panorama,
        FacialImage,
        Working
    }
}
