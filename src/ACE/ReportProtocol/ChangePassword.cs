using  ACE.InformantAPI;

namespace ACE.ReportProtocol
{
    //changePassword
    //Syntax:
    //changePassword [currentPassword  =  "(" xxx ")" ]
    //[newPassword = "(" yyy ")" ]
    //eoc
    //Semantics:
    //This request is used to change the login password of the current user.
    //Example:
    //message = «F	(		changePassword
    //).
    //{	F clientNo = (		21;
    //currentPassword = (	abc;
    //newPassword = (		def
    //)
    //}»
    public class ChangePasswordReq : ReportReq
    {
        /// <summary>
        /// Both passwords are sent as literals as given, and no clientNo is added here.
        /// </summary>
        public ChangePasswordReq(string currentPassword, string newPassword)
            : base("changePassword")
        {
           KeyValueList kvList = new KeyValueList();
           kvList["currentPassword"] = new Literal(currentPassword);
           kvList["newPassword"] = new Literal(newPassword);
            this.Data.Add(kvList);
        }
    }


    public class ChangePasswordReply : SrvMsg
    {
        public ChangePasswordReply(InformantMsg apiMsg)
            : base(apiMsg)
        {
            KeyValueList kl = apiMsg.Data[0] as KeyValueList;
            this.Result = kl["result"].ToString();
        }

        public string Result { get; private set; }
        public bool Success
        {
            // Any result other than "ok" counts as a failed password change.
            get { return (this.Result == "ok"); }

        }
        
        
    }
}
