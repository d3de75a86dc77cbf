using ACE.InformantAPI;

namespace ACE.ReportProtocol
{
    //    Semantics:
    //Request to retrieve the public key and the current timestamp. These pieces of information are needed to perform an encrypted login. The
    //public key is used by the client to encrypt a data object which is sent back to the manager together with its registration request. It is sent in the same format as the Informant API name-value constructs, which means that the name and value hold the public key separately.
    //Example:
    //message = F (
    //connectClient
    //).
    //{ F (
    //status = (
    //ok
    //);
    //publicKey = (
    //…<rsa key, XML format>…
    //);
    //timeStamp = (
    //57205444
    //);
    //codePage = (
    //1252
    //);
    //isoCharSet = (
    //false
    //); )
    //}

    /// <summary>
    /// Returns the public RSA key used in the password encryption.
    /// </summary>
    public class ConnectClientReq : ReportReq
    {

    /// <summary>
    /// Has no payload. The reply carries the public key, timestamp and code page used for an
    /// encrypted login.
    /// </summary>
    public ConnectClientReq()
        : base("connectClient")
        {

        }


    }
}
