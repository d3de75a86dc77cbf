using System;
using System.Security.Cryptography;

namespace ACE.Crypto
{
    /// <summary>
    /// Encrypts with the server's public key (RSA key in XML form), PKCS#1 v1.5, Base64 output.
    /// </summary>
    public class RSACrypto
    {
        private readonly string publicKey;

        public RSACrypto(string publicKey)
        {
            this.publicKey = publicKey;
        }

        public string Encrypt(byte[] data)
        {
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(publicKey);
                return Convert.ToBase64String(rsa.Encrypt(data, false));
            }
        }
    }
}
