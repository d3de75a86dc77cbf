using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ACE.CGCommon;
using ACE.Crypto;
using ACE.InformantAPI;
using Xunit;

namespace ACE.Tests
{
  /// <summary>
  /// Message handling: a request nobody answers times out with an exception.
  /// </summary>
  public class MsgHandlerTests
  {
    [Fact]
    public void UnansweredRequestThrowsAfterTimeout()
    {
      CGThread thread = new CGThread(null, true, 1000);
      CGMsgHandler.Request<string> request = new CGMsgHandler.Request<string>(null, 300);
      thread.Post(request);

      Stopwatch watch = Stopwatch.StartNew();
      Assert.Throws<TimeoutException>(() => request.GetResult());
      Assert.True(watch.ElapsedMilliseconds >= 250, "returned after " + watch.ElapsedMilliseconds + " ms");
    }
  }

  /// <summary>
  /// The login hash.
  /// </summary>
  public class CryptoTests
  {
    [Fact]
    public void Md5IsLowerHexOfPasswordAndTimestamp()
    {
      // md5("secret20240101120000"), computed with md5sum.
      Assert.Equal("59cc3fc78a3c0fc7c1dc2d58a8c732d0",
        CGMD5Crypto.Encrypt("secret", "20240101120000", Encoding.GetEncoding(28591)));
    }
  }

  /// <summary>
  /// The port: a chunk of the old link still waiting to be parsed when the port connects again
  /// starts no second read, so the next message on the new link arrives.
  /// </summary>
  public class PortTests
  {
    private class TestPort : CGPort
    {
      public readonly BlockingCollection<InformantMsg> Received = new BlockingCollection<InformantMsg>();

      public TestPort() : base(null, true) { }

      protected override void handleMsgFromSrv(InformantMsg apiMsg) { Received.Add(apiMsg); }

      protected override void handleIncompleteRequestFromSrv(string faultyRequest) { }
    }

    [Fact]
    public void ChunkQueuedWhileReconnectingLosesNoLaterMessage()
    {
      TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
      listener.Start();
      int port = ((IPEndPoint)listener.LocalEndpoint).Port;
      byte[] message = Encoding.UTF8.GetBytes("{[reply~ok]~y{}}");
      TestPort testPort = new TestPort();
      Assert.True(testPort.Connect("127.0.0.1", port));

      // The port thread waits while a message comes in on the first link and a reconnect is
      // queued behind it.
      ManualResetEventSlim gate = new ManualResetEventSlim();
      testPort.Post(new CGMsgHandler.EventMsg(() => gate.Wait()));
      listener.AcceptTcpClient().GetStream().Write(message, 0, message.Length);
      Thread.Sleep(1000);
      testPort.Disconnect();
      bool reconnected = false;
      Thread reconnect = new Thread(() => reconnected = testPort.Connect("127.0.0.1", port));
      reconnect.Start();
      Thread.Sleep(300);
      gate.Set();

      reconnect.Join();
      Assert.True(reconnected);
      // The old link's message, unless its read's callback came only after the disconnect.
      InformantMsg received;
      testPort.Received.TryTake(out received, 2000);
      listener.AcceptTcpClient().GetStream().Write(message, 0, message.Length);
      Assert.True(testPort.Received.TryTake(out received, 5000));
      listener.Stop();
    }
  }
}
