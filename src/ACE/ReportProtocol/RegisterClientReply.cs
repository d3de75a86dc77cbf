using System.Linq;

using ACE.InformantAPI;

namespace ACE.ReportProtocol
{
    public class RegisterClientReply : SrvMsg
    {
       
        /// <summary>
        /// Result
        /// string: The value “ok” indicates success. Other possible strings are documented in RegisterClient function.
        //The rest of the arguments in the reply message provide information about the database server. They can be used by the client to process the results from stored procedures.
        //IntegerDateStorage
        //The string “alwaysLocalTime” indicates that the server performs UTC to local time conversion of dates and times. The string “alwaysUTC” indicates that the server does not do any
        //conversion on dates and times. In the later case, the client is responsible for that. Conversion is needed when the time zone differs between server and client. When not specified, the founds are treated as if were given the string “alwaysLocalTime”.
        //The client
        //cannot change this storage method.
        //Isolevel
        //Returns the SQL isolation level as a string.
        //Transactions
        //The string “true” indicates that the database server supports transactions. When not specified, the value is “false.”
        //KeyOffset
        //Specifies the offset for created record numbers. When not given, the value is 0. This may be useful for the client when it to some extent creates record numbers itself.
        //MaxVarStringSize
        //The max value for the size of varying strings accepted by the server. When not
        //specified, the size of a varying string cannot be determined. Typically, when the
        //MaxVarStringSize has been determined, it is longer than 250 characters.
        //MaxDisplayStringSize
        //The max value for the size of display strings accepted by the server. When not
        //specified, the size of a display string cannot be determined. Typically, when the
        //MaxVarStringSize has been determined, it is less than 256 characters.
        /// </summary>
        public RegisterClientReply(InformantMsg apiMsg)
            : base(apiMsg)
        {
            // Only result and userName are required. The password expiry fields are optional.
            KeyValueList kl = apiMsg.Data[0] as KeyValueList;
            this.Result = kl["result"].ToString();
            this.UserName = kl["userName"].ToString();
            // The key's presence alone sets the flag, so PwdValidDays is left at 0 whenever the
            // flag is false.
            AllertPwdEnds = kl.ContainsKey("pwdValidDays");
            if(AllertPwdEnds)
            {
                PwdValidDays = kl["pwdValidDays"].ToInt();
            }
            
        }
        public string Result { get; private set; }
        public bool Success
        {
            // Any result other than "ok" is treated as a failed registration.
            get { return this.Result == "ok"; }

        }
        public string UserName { get; private set; }

        /// <summary>
        /// If True, Password for user will expire
        /// </summary>
        public bool AllertPwdEnds { get; private set; }
        /// <summary>
        /// How many days until password expire for user
        /// </summary>
        public int PwdValidDays { get; private set; }
        
    }
}
