namespace ACE.ReportGui
{
    /// <summary>
    /// Error numbers the login dialog tells apart; they are the codes of the LoginException,
    /// login hint or CGException that ReportUser gives for each case.
    /// </summary>
    public static class ErrorCode
    {
        public const int LOGIN_SSOLOGINREQUIRED = 10001;
        public const int LOGIN_SSOVALIDATEFAILED = 10002;
        public const int LOGIN_OPENIDFAILEDTOGETCODE = 10003;
        public const int LOGIN_INVALID_CREDENTIALS = 12019;
        public const int LOGIN_NOCONNECTIONS = 14000;
        public const int LOGIN_SUPPLIEDCONNECTIONNOTFOUND = 14001;
        public const int LOGIN_CONNECTIONPOINTSBUSY = 14002;
        public const int LOGIN_FAILEDTOCONNECT = 14003;
        public const int LOGIN_NOCONNECTIONENDPOINTS = 14019;
        public const int LOGIN_ACCOUNT_LOCKED = 14026;
        public const int LOGIN_TOOMANYCLIENTS = 14027;
        public const int LOGIN_PROTOCOLVERSIONNOTSUPPORTED = 14028;
        public const int LOGIN_UNKNOWNCLIENTTYPE = 14029;
        public const int GET_ACCESSFUNCTIONS_MISSING = 24001;
        public const int GET_ACCESSAREAS_MISSING = 24002;
        public const int LOGIN_GETUSER_ERROR_NOUSER = 24006;
        public const int LOGIN_GETUSER_ERROR_INVALIDSTATE = 24007;
        public const int LOGIN_GETUSER_ERROR_OTHER = 24008;
        // Licenses exceeded: 24009 lets the login through with a warning, 24010 denies it.
        public const int LICENSESEXCEEDEDALLOWED = 24009;
        public const int ALLOWEDLICENSESEXCEEDED = 24010;
        public const int LOGIN_NO_DEFAULT_CONN = 24011;
        public const int LOGIN_PWD_WILL_EXPIRE = 24012;
        public const int LOGIN_CLIENTTOOOLD = 24022;
        public const int LOGIN_PWD_EXPIRED = 24027;
    }
}
