// Stand-in for the single sign-on client. It opens no browser: it signs in the one account named
// in the environment variable ACE_SSO_USER, whose name is the sign-in code that the report server
// stand-in takes. With none set, the sign-in is cancelled. It answers asynchronously, after the
// caller has gone on, as a sign-in in a browser does.
using System;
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
        public async Task<SignInResult> SignInAsync(string authorityEndpoint, string companyName, string codeChallenge,
            int timeoutMilliSec, int loopbackPort, int loopbackPortSpan, int attempts)
        {
            await Task.Yield();
            string account = Environment.GetEnvironmentVariable("ACE_SSO_USER");
            if (string.IsNullOrEmpty(account))
                throw new OperationCanceledException("The sign-in was cancelled");
            return new SignInResult
            {
                AuthenticationCodes = new List<string> { account },
                RedirectUrl = "http://127.0.0.1:" + loopbackPort + "/"
            };
        }
    }
}
