using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using ACE.CGCommon;
using ACE.Crypto;
using Xunit;

namespace ACE.Tests
{
  /// <summary>
  /// Message handling: a request nobody answers times out with an exception; posted code runs in
  /// order on the handler's own thread.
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

    [Fact]
    public void PostedMessagesRunInOrderOnTheThread()
    {
      CGThread thread = new CGThread(null, false, 5000);
      List<int> seen = new List<int>();
      HashSet<int> threadIds = new HashSet<int>();
      for (int i = 0; i < 200; i++)
      {
        thread.RunCode2<int>(k => { seen.Add(k); threadIds.Add(Thread.CurrentThread.ManagedThreadId); }, i);
      }
      thread.Start();

      CGMsgHandler.Request<object, int> count = new CGMsgHandler.Request<object, int>(o => seen.Count, null, 5000);
      thread.Post(count);

      Assert.Equal(200, count.GetResult());
      for (int i = 0; i < 200; i++)
        Assert.Equal(i, seen[i]);
      Assert.Single(threadIds);
      Assert.DoesNotContain(Thread.CurrentThread.ManagedThreadId, threadIds);
    }
  }

  /// <summary>
  /// Login hash and password encryption.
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

    [Fact]
    public void RsaOutputDecryptsWithPrivateKey()
    {
      using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(1024))
      {
        string base64 = new RSACrypto(rsa.ToXmlString(false)).Encrypt(Encoding.UTF8.GetBytes("new-pässword"));
        byte[] plain = rsa.Decrypt(Convert.FromBase64String(base64), false);
        Assert.Equal("new-pässword", Encoding.UTF8.GetString(plain));
      }
    }
  }
}
