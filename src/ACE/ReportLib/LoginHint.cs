/*
 * Carries a login error code, with a subclass that also carries how many days the user's password
 * stays valid.
 */
using ACE.ReportProtocol;


namespace ACE.ReportLib
{
    public class LoginHint
    {
        public int ErrorCode { get; private set; }
        public LoginHint(int code)
        {
            this.ErrorCode = code;
        }
        
    }

    public class PasswordLoginHint: LoginHint
    {
        public int PwdValidDays { get; private set; }

        public PasswordLoginHint(int code, int days) : base(code)
        {
            PwdValidDays = days;
        }
        
    }
}
