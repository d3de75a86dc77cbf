using System;
using System.Diagnostics;
using System.Text;
using ACE.CGCommon;
using ACE.Crypto;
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
}
