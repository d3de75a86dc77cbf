using System.Collections.Generic;
using System.Linq;
using System.Text;
using ACE.InformantAPI;
using ACE.ReportProtocol;
using Xunit;

namespace ACE.Tests
{
  /// <summary>
  /// The wire codec: a message written with ToString and fed to InformantProtocol in pieces
  /// reads back equal; a malformed frame reaches IncompleteRequest.
  /// </summary>
  public class InformantProtocolTests
  {
    private const string Text = "say \"hi\" ~ a;b\\c {x} åäö €";

    private readonly List<InformantMsg> received = new List<InformantMsg>();
    private readonly List<string> rejected = new List<string>();

    /// <summary>
    /// Built as the client builds a stored procedure call, plus empty lists of each kind and a
    /// flat data set.
    /// </summary>
    private static InformantMsg BuildMessage()
    {
      CallSpMsg msg = new CallSpMsg("RptSrvJobSave");
      msg.AddInParam(new Num(12));
      msg.AddInParam(new Literal(Text));
      msg.AddInParam(new Identifier("keyValueList"));
      msg.AddInParam(new ValueList { new Literal("a"), new Num(-1) }, CallSpMsg.ParamFormat.tildeList);
      msg.AddOutParam("Id", DbType.INT);
      msg.Data.Add(new MetaList());
      msg.Data.Add(new KeyValueList());
      msg.Data.Add(new ValueList());
      msg.Data.Add(new MetaList("flat") { new ValueList { new Literal("col1") }, new ValueList { new Num(2.5) } });
      return msg;
    }

    private void Feed(IEnumerable<byte[]> chunks)
    {
      InformantProtocol parser = new InformantProtocol();
      parser.CompleteMessage = received.Add;
      parser.IncompleteRequest = rejected.Add;
      foreach (byte[] chunk in chunks)
        parser.Parse(chunk);
    }

    private void AssertReadBack(params InformantMsg[] sent)
    {
      Assert.Empty(rejected);
      Assert.Equal(sent.Select(m => m.ToString()), received.Select(m => m.ToString()));
      for (int i = 0; i < sent.Length; i++)
        Assert.Equal(sent[i].Data.Select(item => item.GetType()), received[i].Data.Select(item => item.GetType()));
    }

    /// <summary>
    /// One byte a read also splits each multi-byte UTF-8 character of Text between reads.
    /// </summary>
    [Fact]
    public void MessageFedOneByteAtATimeReadsBackEqual()
    {
      InformantMsg msg = BuildMessage();
      Feed(Encoding.UTF8.GetBytes(msg.ToString()).Select(b => new[] { b }));
      AssertReadBack(msg);
      Assert.Equal(Text, ((MetaList)received[0].Data[1])[1].ToString());
    }

    [Fact]
    public void TwoMessagesInOneReadBothReadBack()
    {
      InformantMsg first = BuildMessage();
      InformantMsg second = new InvalidFormatInRequestReply("");
      Feed(new[] { Encoding.UTF8.GetBytes(first + "\r\n" + second) });
      AssertReadBack(first, second);
    }

    [Fact]
    public void MalformedFramesReachIncompleteRequest()
    {
      string badValue = "{[reply~ok]~x{(a=)}}";
      string badType = "{[answer~ok]~x{}}";
      Feed(new[] { Encoding.UTF8.GetBytes(badValue + badType + "{[reply~ok]~y{}}") });
      Assert.Equal(new[] { badValue, badType }, rejected);
      Assert.Equal("y", Assert.Single(received).Data.Name);
    }
  }
}
