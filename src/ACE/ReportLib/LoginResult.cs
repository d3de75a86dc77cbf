namespace ACE.ReportLib
{
    /// <summary>
    /// Outcomes of the login steps. The names are the result strings the server sends.
    /// </summary>
    public enum LoginResult
    {
        ok,
        passwordExpired,
        pwdSoonToBeExpired,
        licensesExceededAllowed,
        licensesExceededDenied,
        noLicensePresent,
        maxConcurrentConn,
        connectionRefused,
        protocolVersionNotSupported,
        unknownClient,
        noDefaultConnection,
        noConnectionEndPoints,
        failedToConnectToAgentServer,
        openidFailedToGetCode,
        statAccessFunctionsMissing,
        noAreaAccess,
        verifyStatDatabaseServiceMode,
        verifyStatDatabaseOtherError,
        verifyStatDatabaseTooOld,
        notConnected,
        passwordNotAccepted,
        accountLocked,
        ssoLoginRequired,
        samlValidateFailed
    }
}
