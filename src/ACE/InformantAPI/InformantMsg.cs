/*
 * Holds a message's type, status, variable values and data list, and renders them as one text
 * string. A new message starts as an event with status ok and empty values and data. Callers set
 * the type and status through string properties and append values before calling ToString.
 * InvalidFormatInRequestReply presets a reply whose status marks a badly formatted request.
 */
using System.Collections.Generic;
using System;

namespace ACE.InformantAPI
{
  public class InformantMsg
  {
    public class BadArg : Exception
    {
    }

    public enum MsgType
    {
      requestMsg, replyMsg, eventMsg
    }

    public InformantMsg()
    {
      fValues = new List<VarValue>();
      Data = new MetaList();
      fMsgStatus = new Identifier("ok");
      fMsgType = MsgType.eventMsg;
    }

    public override string ToString()
    {
      // Wire form: {[type~status~value...]~data}, for example "{[event~ok]~" + Data.Build() + "}".
      string StrResult = "{[" + MessageType + '~' + fMsgStatus.Build();
      // Values are written in the order AddVarValue added them, each after a '~'.
      fValues.ForEach(delegate(VarValue Item)
                      {
                        StrResult += ('~' + Item.Build());
                      });
      return StrResult + "]~" + Data.Build() + "}";
    }

    public string MessageType
    {
      get
      {
        return MsgTypeAsString();
      }

      set
      {
        SetMsgType(value);
      }
    }

    private void SetMsgType(String data)
    {
      // Only "request", "reply" and "event" are accepted. Anything else throws BadArg.
      if        (data == "request") fMsgType = MsgType.requestMsg;
      else if   (data == "reply")   fMsgType = MsgType.replyMsg;
      else if   (data == "event")   fMsgType = MsgType.eventMsg;
      else      throw new BadArg();
    }
    
    private string MsgTypeAsString()
    {
    switch(fMsgType)
    {
      case MsgType.requestMsg: return "request";
      case MsgType.replyMsg: return "reply";
      case MsgType.eventMsg: return "event";
      // Reached only if fMsgType holds a value outside the enum, which the shown setters never
      // assign.
      default: return "Unknown message type";
    }
  }

    public string MessageStatus
    {
      get
      {
          // Returns the Identifier's Value, while ToString writes its Build form.
          return fMsgStatus.Value;
      }

      set
      {
        SetMsgStatus(value);
      }
    }

    private void SetMsgStatus(String data)
    {
      // Any string is accepted here, unlike the type setter.
      fMsgStatus = new Identifier(data);
    }

    public void AddVarValue(VarValue data)
    {
      fValues.Add(data);
    }

    public MetaList Data { get; set; }

    private MsgType fMsgType;
    private Identifier fMsgStatus;
    private List<VarValue> fValues;

    }

  public class InvalidFormatInRequestReply : InformantMsg
  {
    /// <summary>
    /// The faulty request text is not used. The reply carries only the type and status.
    /// </summary>
    public InvalidFormatInRequestReply(String faultyRequest)
    {
      MessageType = "reply";
      MessageStatus = "invalidDataFormatInRequest";
    }
  }
}
