/*
 * Builds a signed multipass login URL. A JSON payload with expiry, identity and return address is
 * AES-CBC encrypted with a 128-bit key cut from the SHA-1 hash of the secret and a random IV. The
 * IV is prepended to the ciphertext and the result is Base64-encoded. An HMAC-SHA1 over that
 * Base64 text, keyed with the same secret, forms the signature. EncryptText hands off to
 * EncryptStringToBytes, while CombineArrays and AppendSlashAtTheEndIfNeeded assemble the output.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace RalreLin.Common.Sugester
{
    public class SugesterProvider
    {
        public string GenerateMultipassUrl(string sugesterUrl, string secret, string email, string urlAfterLogin, DateTime expirationDate)
        {
            // The format string writes a literal Z but does not convert the value, so
            // expirationDate must already be UTC for the stamp to be accurate.
            string sEmailJson = JsonConvert.SerializeObject(new
            {
                expires_at = expirationDate.ToString("yyyy-MM-ddTHH:mm:ssZ"),
                uid = email,
                email = email,
                return_url = urlAfterLogin
            });
            var sha1Hasher = SHA1.Create();
            byte[] hash = sha1Hasher.ComputeHash(Encoding.UTF8.GetBytes(secret));
            // Only the first 16 of the 20 SHA-1 bytes are kept, which gives a 128-bit AES key.
            ArraySegment<byte> encryptionKey = new ArraySegment<byte>(hash, 0, 16);
            byte[] initializationVector = new byte[16];
            // A fresh random IV on each call makes the same payload produce a different URL every
            // time; the receiver reads it back from the 16-byte prefix added below.
            new RNGCryptoServiceProvider().GetBytes(initializationVector);
            byte[] encryptedEmail = EncryptText(sEmailJson, encryptionKey.ToArray(), initializationVector);
            byte[] cipherText = CombineArrays(initializationVector, encryptedEmail);
            // The HMAC covers the UTF-8 bytes of the Base64 text, not the raw ciphertext, so it
            // matches the multipass value as it reads after URL decoding.
            byte[] emailBase64 = Encoding.UTF8.GetBytes(Convert.ToBase64String(cipherText));
            var hmac = new System.Security.Cryptography.HMACSHA1(Encoding.UTF8.GetBytes(secret));
            byte[] signature = hmac.ComputeHash(emailBase64);
            // URL encoding escapes the Base64 characters '+', '/' and '=' so they survive in the
            // query string.
            string encodedEmail = HttpUtility.UrlEncode(Convert.ToBase64String(cipherText), Encoding.UTF8);
            string encodedSignature = HttpUtility.UrlEncode(Convert.ToBase64String(signature), Encoding.UTF8);
            // A base URL without a trailing slash gets one, giving
            // base/login?multipass=…&signature=….
            return string.Format("{0}login?multipass={1}&signature={2}", AppendSlashAtTheEndIfNeeded(sugesterUrl), encodedEmail, encodedSignature);
        }

        public byte[] EncryptText(string plainText, byte[] encryptionKey, byte[] initializationVector)
        {
            using (var aesProvider = new RijndaelManaged())
            {
                aesProvider.Key = encryptionKey;
                aesProvider.IV = initializationVector;
                aesProvider.Mode = CipherMode.CBC;
                aesProvider.Padding = PaddingMode.PKCS7;
                return EncryptStringToBytes(plainText, aesProvider.Key, aesProvider.IV);
            }
        }

        protected byte[] EncryptStringToBytes(string plainText, byte[] Key, byte[] IV)
        {
            if (plainText == null || plainText.Length <= 0)
                throw new ArgumentNullException("plainText");
            if (Key == null || Key.Length == 0)
                throw new ArgumentNullException("Key");
            if (IV == null || IV.Length == 0)
                throw new ArgumentNullException("Key");
            byte[] encrypted;

            // Create an RijndaelManaged object
            // with the specified key and IV.
            using (RijndaelManaged rijAlg = new RijndaelManaged())
            {
                rijAlg.Key = Key;
                rijAlg.IV = IV;

                // Create an encryptor to perform the stream transform.
                ICryptoTransform encryptor = rijAlg.CreateEncryptor(rijAlg.Key, rijAlg.IV);

                // Create the streams used for encryption.
                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        // StreamWriter writes UTF-8 without a byte order mark.
                        using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                        {

                            //Write all data to the stream.
                            swEncrypt.Write(plainText);
                        }
                        // ToArray runs after the writer's using block so that closing the
                        // CryptoStream has already flushed the final PKCS7-padded block;
                        // MemoryStream.ToArray still works on a closed stream.
                        encrypted = msEncrypt.ToArray();
                    }
                }
            }


            // Return the encrypted bytes from the memory stream.
            return encrypted;
        }

        /// <summary>
        /// For example, 16 IV bytes plus 32 ciphertext bytes give a 48-byte array with the IV
        /// first.
        /// </summary>
        private byte[] CombineArrays(byte[] first, byte[] second)
        {
            byte[] combined = new byte[first.Length + second.Length];
            Array.Copy(first, 0, combined, 0, first.Length);
            Array.Copy(second, 0, combined, first.Length, second.Length);
            return combined;
        }

        private string AppendSlashAtTheEndIfNeeded(string sugesterUrl)
        {
            // At most one slash is added; a URL that already ends in '/' is returned unchanged.
            return sugesterUrl + (sugesterUrl.EndsWith("/") ? "" : "/");
        }
    }
}
