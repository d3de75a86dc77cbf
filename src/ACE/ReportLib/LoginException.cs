/*
 * Defines a login-specific exception that carries a numeric error code and is raised through the
 * ReportException base. Callers either pass a code or message directly, or pass a LoginResult
 * outcome. In the latter case, MapResultToErrorNum turns the outcome into one of the constants
 * below before the base constructor runs. The numbers come from two ranges: the 1xxxx values and
 * the 24xxx values.
 */
using System;

namespace ACE.ReportLib
{
    public class LoginException : ReportException
    {
        /// <summary>
        /// The codes are grouped by outcome, not by value. Several constants, such as
        /// noConnections, suppliedConnectionNotFound and verifyStatDatabaseUserNotFound, have no
        /// matching case in MapResultToErrorNum. They can only be attached by passing the int
        /// directly to a constructor.
        /// </summary>
        public const int ERROR_NUM_noDefaultConnection = 24011;
        public const int ERROR_NUM_noConnections = 14000;
        public const int ERROR_NUM_suppliedConnectionNotFound = 14001;
        public const int ERROR_NUM_noConnectionEndPoints = 14019;
        public const int ERROR_NUM_failedToConnectToAgentServer = 14003;
        public const int ERROR_NUM_pwdSoonToBeExpired = 24012;
        public const int ERROR_NUM_statAccessFunctionsMissing = 24001;
        public const int ERROR_NUM_noAreaAccess = 24002;
        public const int ERROR_NUM_verifyStatDatabaseUserNotFound = 24006;
        public const int ERROR_NUM_verifyStatDatabaseServiceMode = 24007;
        public const int ERROR_NUM_verifyStatDatabaseOtherError = 24008;
        public const int ERROR_NUM_verifyStatDatabaseTooOld = 24022;
        public const int ERROR_NUM_passwordExpired = 24027;
        public const int ERROR_NUM_openidFailedToGetCode = 10003;
        public const int ERROR_NUM_maxConcurrentConn = 14027;
        public const int ERROR_NUM_connectionRefused = 14002;
        public const int ERROR_NUM_protocolVersionNotSupported = 14028;
        public const int ERROR_NUM_unknownClient = 14029;
        public const int ERROR_NUM_licensesExceededAllowed = 24009;
        public const int ERROR_NUM_licensesExceededDenied = 24010;
        public const int ERROR_NUM_notConnected = 14011;
        public const int ERROR_NUM_passwordNotAccepted = 12019;
        public const int ERROR_NUM_accountLocked = 14026;
        public const int ERROR_NUM_ssoLoginRequired = 10001;
        public const int ERROR_NUM_samlValidateFailed = 10002;
        /// <summary>
        /// Each constructor pair takes either the throwing object or a module name as the origin,
        /// and forwards it unchanged to the matching ReportException overload.
        /// </summary>
        public LoginException(Object source, string method, int code, string msg) : base(source, method, code, msg) { }
        public LoginException(string module, string method, int code, string msg) : base(module, method, code, msg) { }
        public LoginException(Object source, string method, string msg) : base(source, method, msg) { }
        public LoginException(string module, string method, string msg) : base(module, method, msg) { }
        public LoginException(Object source, string method, int code) : base(source, method, code) { }
        public LoginException(string module, string method, int code) : base(module, method, code) { }
        /// <summary>
        /// The LoginResult overloads convert the outcome while the base-constructor arguments are
        /// evaluated. The stored code is therefore always a number, never the enum value itself.
        /// </summary>
        public LoginException(Object source, string method, LoginResult r) : base(source, method, MapResultToErrorNum(r)) { }
        public LoginException(string module, string method, LoginResult r) : base(module, method, MapResultToErrorNum(r)) { }

        /// <summary>
        /// A switch gives a one-to-one lookup from login outcome to error number. For example,
        /// LoginResult.accountLocked yields 14026 and LoginResult.ssoLoginRequired yields 10001.
        /// </summary>
        public static int MapResultToErrorNum(LoginResult lr)
        {
            // ERROR_NUM_unCategorized is not declared in this class, so it resolves through the
            // inherited members. Any LoginResult without a case below, including values added to
            // the enum later, keeps this default instead of throwing.
            int i = ERROR_NUM_unCategorized;
            switch (lr)
            {
                case LoginResult.noDefaultConnection: i = ERROR_NUM_noDefaultConnection; break;
                case LoginResult.noConnectionEndPoints: i = ERROR_NUM_noConnectionEndPoints; break;
                case LoginResult.failedToConnectToAgentServer: i = ERROR_NUM_failedToConnectToAgentServer; break;
                case LoginResult.pwdSoonToBeExpired: i = ERROR_NUM_pwdSoonToBeExpired; break;
                case LoginResult.passwordExpired: i = ERROR_NUM_passwordExpired; break;
                case LoginResult.openidFailedToGetCode: i = ERROR_NUM_openidFailedToGetCode; break;
                case LoginResult.statAccessFunctionsMissing: i = ERROR_NUM_statAccessFunctionsMissing; break;
                case LoginResult.noAreaAccess: i = ERROR_NUM_noAreaAccess; break;
                case LoginResult.verifyStatDatabaseServiceMode: i = ERROR_NUM_verifyStatDatabaseServiceMode; break;
                case LoginResult.verifyStatDatabaseOtherError: i = ERROR_NUM_verifyStatDatabaseOtherError; break;
                case LoginResult.verifyStatDatabaseTooOld: i = ERROR_NUM_verifyStatDatabaseTooOld; break;
                case LoginResult.maxConcurrentConn: i = ERROR_NUM_maxConcurrentConn; break;
                case LoginResult.connectionRefused: i = ERROR_NUM_connectionRefused; break;
                case LoginResult.protocolVersionNotSupported: i = ERROR_NUM_protocolVersionNotSupported; break;
                case LoginResult.unknownClient: i = ERROR_NUM_unknownClient; break;
                case LoginResult.licensesExceededAllowed: i = ERROR_NUM_licensesExceededAllowed; break;
                case LoginResult.licensesExceededDenied: i = ERROR_NUM_licensesExceededDenied; break;
                case LoginResult.notConnected: i = ERROR_NUM_notConnected; break;
                case LoginResult.passwordNotAccepted: i = ERROR_NUM_passwordNotAccepted; break;
                case LoginResult.accountLocked: i = ERROR_NUM_accountLocked; break;
                case LoginResult.ssoLoginRequired: i = ERROR_NUM_ssoLoginRequired; break;
                case LoginResult.samlValidateFailed: i = ERROR_NUM_samlValidateFailed; break;
            };
            // Exactly one assignment at most happens before this return, because every case ends
            // with break.
            return i;
        }
    };
}
