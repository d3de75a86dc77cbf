// Stand-in for the single sign-on client. It signs nobody in: it returns a sign-in result built
// from the arguments it is given, so that the login code's single sign-on branch runs.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ACEOidcClient
{
    public class SignInResult
    {
        public List<string> AuthenticationCodes { get; set; }
        public string RedirectUrl { get; set; }
    }

    public class AceOpenIdConnectClient
    {
        public Task<SignInResult> SignInAsync(string authorityEndpoint, string companyName, string codeChallenge,
            int timeoutMilliSec, int loopbackPort, int loopbackPortSpan, int attempts)
        {
            return Task.FromResult(new SignInResult
            {
                AuthenticationCodes = new List<string> { codeChallenge },
                RedirectUrl = "http://127.0.0.1:" + loopbackPort + "/"
            });
        }
    }
}
