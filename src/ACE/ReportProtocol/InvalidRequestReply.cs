/*
 * Builds an unnamed reply with status invalidDataFormatInRequest, carrying the given text as a
 * literal.
 */
using ACE.InformantAPI;


namespace ACE.ReportProtocol
{
    /// <summary>
    /// An invalid request was sent
    /// </summary>
    public class InvalidRequestReply : ReportMsg
    {

        public InvalidRequestReply(string msg)
            : base("")
        {
            this.MessageStatus = "invalidDataFormatInRequest";
            MessageType = "reply";
            Data.Add(new Literal(msg));
        }
    }
}
