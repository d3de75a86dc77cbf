using System.Linq;

using ACE.InformantAPI;


namespace ACE.ReportProtocol
{
    //registerClient[userName = "(" user ")"] [password = "(" pwd ")"] eoc
    //Semantics:
    //Sent by the client after an initRequest. The client must specify username and password or a encrypted username and password.
    //If encrypted userName and password, the username and password must be encrypted using the RSA public key that the client has received from the manager in the initRequest.
    //The name-value construct “userName” will then be “userName#”, the value will be the encrypted username and not username in plain text format. By adding the trailing “#” it is possible for the manager to determine if an encrypted username or password should be expected.
    //Example:
    //Encrypted login:
    //register_msg = F (
    //registerClient
    //).
    //{ F atUserName# = (
    //xQE3…
    //);
    //atPassword# = (
    //7yD8…
    //);
    //version = (
    //1.1
    //)
    //}

    /// <summary>
    /// Register a client after a 'initRequest'
    /// </summary>
    public class registerReq : ReportReq
    {
        public registerReq(string username, string pwd, string ssoCode, string ssoLandingPage )
            : base("registerClient")
        {
            // All four fields are always sent, including the SSO fields for a password login and
            // the password for an SSO login. The keys are the plain names, not the "#" encrypted
            // form.
            KeyValueList kvList = new KeyValueList();
            kvList["userName"] = new Literal(username);
            kvList["password"] = new Literal(pwd);
            kvList["ssoCode"] = new Literal(ssoCode);
            kvList["ssoLandingPage"] = new Literal(ssoLandingPage);
            this.Data.Add(kvList);

        }

    }
}
