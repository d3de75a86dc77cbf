using System.Security.Cryptography;
using System.Text;

namespace ACE.Crypto
{
    /// <summary>
    /// Login challenge hash: lower-case hex MD5 of the encoded password + timestamp.
    /// </summary>
    public static class CGMD5Crypto
    {
        public static string Encrypt(string password, string timestamp, Encoding enc)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(enc.GetBytes(password + timestamp));
                StringBuilder hex = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash)
                    hex.Append(b.ToString("x2"));
                return hex.ToString();
            }
        }
    }
}
