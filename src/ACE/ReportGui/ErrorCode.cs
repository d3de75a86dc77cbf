/*
 * Gives the login dialog its own names for the numeric error codes defined on LoginException, so
 * dialog code can tell the cases apart without referring to the library's names. Each constant
 * equals its LoginException value. Because these are const, the value is compiled into any code
 * that uses them, not looked up when the program runs.
 */
using ACE.ReportLib;

namespace ACE.ReportGui
{
    /// <summary>
    /// Error numbers the login dialog tells apart; they are the codes of the LoginException,
    /// login hint or CGException that ReportUser gives for each case.
    /// </summary>
    public static class ErrorCode
    {
        public const int LOGIN_SSOLOGINREQUIRED = LoginException.ERROR_NUM_ssoLoginRequired;
        public const int LOGIN_SSOVALIDATEFAILED = LoginException.ERROR_NUM_samlValidateFailed;
        public const int LOGIN_OPENIDFAILEDTOGETCODE = LoginException.ERROR_NUM_openidFailedToGetCode;
        /// <summary>
        /// The dialog name differs from the library name here: a password the server did not accept
        /// counts as invalid credentials.
        /// </summary>
        public const int LOGIN_INVALID_CREDENTIALS = LoginException.ERROR_NUM_passwordNotAccepted;
        public const int LOGIN_NOCONNECTIONS = LoginException.ERROR_NUM_noConnections;
        public const int LOGIN_SUPPLIEDCONNECTIONNOTFOUND = LoginException.ERROR_NUM_suppliedConnectionNotFound;
        /// <summary>
        /// The busy state the dialog names is the library's refused connection; only the name
        /// differs.
        /// </summary>
        public const int LOGIN_CONNECTIONPOINTSBUSY = LoginException.ERROR_NUM_connectionRefused;
        public const int LOGIN_FAILEDTOCONNECT = LoginException.ERROR_NUM_failedToConnectToAgentServer;
        public const int LOGIN_NOCONNECTIONENDPOINTS = LoginException.ERROR_NUM_noConnectionEndPoints;
        public const int LOGIN_ACCOUNT_LOCKED = LoginException.ERROR_NUM_accountLocked;
        /// <summary>
        /// The library's maximum-concurrent-connections case is named "too many clients" on the
        /// dialog side.
        /// </summary>
        public const int LOGIN_TOOMANYCLIENTS = LoginException.ERROR_NUM_maxConcurrentConn;
        public const int LOGIN_PROTOCOLVERSIONNOTSUPPORTED = LoginException.ERROR_NUM_protocolVersionNotSupported;
        public const int LOGIN_UNKNOWNCLIENTTYPE = LoginException.ERROR_NUM_unknownClient;
        /// <summary>
        /// These two cases are not connection failures: they cover missing access functions and
        /// missing area access, which DatabaseCache checks once the session has connected.
        /// </summary>
        public const int GET_ACCESSFUNCTIONS_MISSING = LoginException.ERROR_NUM_statAccessFunctionsMissing;
        public const int GET_ACCESSAREAS_MISSING = LoginException.ERROR_NUM_noAreaAccess;
        /// <summary>
        /// The three GETUSER codes separate the outcomes of checking the stat database user: user
        /// not found, service mode, and any other error.
        /// </summary>
        public const int LOGIN_GETUSER_ERROR_NOUSER = LoginException.ERROR_NUM_verifyStatDatabaseUserNotFound;
        public const int LOGIN_GETUSER_ERROR_INVALIDSTATE = LoginException.ERROR_NUM_verifyStatDatabaseServiceMode;
        public const int LOGIN_GETUSER_ERROR_OTHER = LoginException.ERROR_NUM_verifyStatDatabaseOtherError;
        // Licenses exceeded: 24009 lets the login through with a warning, 24010 denies it.
        public const int LICENSESEXCEEDEDALLOWED = LoginException.ERROR_NUM_licensesExceededAllowed;
        public const int ALLOWEDLICENSESEXCEEDED = LoginException.ERROR_NUM_licensesExceededDenied;
        public const int LOGIN_NO_DEFAULT_CONN = LoginException.ERROR_NUM_noDefaultConnection;
        public const int LOGIN_PWD_WILL_EXPIRE = LoginException.ERROR_NUM_pwdSoonToBeExpired;
        public const int LOGIN_CLIENTTOOOLD = LoginException.ERROR_NUM_verifyStatDatabaseTooOld;
        public const int LOGIN_PWD_EXPIRED = LoginException.ERROR_NUM_passwordExpired;
    }
}
