using ACE.InformantAPI;
using ACE.Registry;

namespace ACE.ReportProtocol
{
    public class ConnectClientReply: SrvMsg
    {
        public ConnectClientReply(InformantMsg apiMsg)
            : base(apiMsg)
        {
            // codePage defaults to 28591 when the server sends no usable number.
            KeyValueList kl = apiMsg.Data[0] as KeyValueList;
            this.Result = kl["result"].ToString();
            Timestamp = kl["timeStamp"].ToString();

            // Only the exact string "valid" marks the licence as valid.
            ValidLicense = kl["licenseStatus"].ToString() == "valid";
            PublicKey = kl["publicKey"].ToString();
            codePage = kl["codePage"].ToInt(28591);
            isoCharSet = kl["isoCharSet"].ToString();

        }
        /// <summary>
        /// Public RsaKey
        /// </summary>
        public string PublicKey { get; set; }
        public string Result { get; private set; }
        public bool Success
        {
            // "licensesExceededAllowed" is also accepted, so a connection can succeed even when
            // the licence count is exceeded.
            get { return ((this.Result == "ok") || (this.Result == "licensesExceededAllowed")); }

        }
        public string Timestamp { get; set; }
        /// <summary>
        /// True if license is valid
        /// </summary>
        public bool ValidLicense { get; set; }
        /// <summary>
        /// Used to set encoding property
        /// </summary>

        public int codePage { get; set; }
        /// <summary>
        /// The ISO character set setting as sent by the server
        /// </summary>
        public string isoCharSet { get; set; }
        
    }
}
