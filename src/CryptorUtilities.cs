/*
 * Wraps DES encryption of strings in two styles. CreateEncryptor and CreateDecryptor derive the
 * DES key from a passphrase with PBKDF2, salted with the shared iv bytes, and hand back a
 * transform for the caller to apply. DESEncrypt and DESDecrypt take the key as Base64 text and
 * convert whole strings to and from Base64 ciphertext. In both styles the decrypting side must use
 * the same passphrase or Base64 key that the encrypting side used.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Autodesk.SmartMonkey.Utility
{
    public class CryptorUtilities
    {
        /// <summary>
        /// Serves as the DES initialization vector on every path and as the PBKDF2 salt in
        /// GenerateKey, so changing it breaks decryption of data produced earlier.
        /// </summary>
        private static byte[] iv = ASCIIEncoding.ASCII.GetBytes("Autodesk.SmartMonkey");

        /// <summary>
        /// Rfc2898DeriveBytes is PBKDF2 with HMAC-SHA1, and this constructor uses 1000 iterations.
        /// The same input and salt always yield the same keySize bytes, so the key can be rebuilt
        /// from the passphrase alone.
        /// </summary>
        private static byte[] GenerateKey(string input, byte[] salt, int keySize)
        {
            Rfc2898DeriveBytes secretKeyGenerator = new Rfc2898DeriveBytes(input, salt);
            return secretKeyGenerator.GetBytes(keySize);
        }

        public static ICryptoTransform CreateEncryptor(string input)
        {
            ICryptoTransform cryptor = null;
            using (DESCryptoServiceProvider desCsp = new DESCryptoServiceProvider())
            {
                // Eight bytes is the DES key length, and because the derivation is deterministic,
                // CreateDecryptor rebuilds exactly this key from the same input.
                desCsp.Key = GenerateKey(input, iv, 8);
                cryptor = desCsp.CreateEncryptor(desCsp.Key, iv);
            }
            return cryptor;
        }

        public static ICryptoTransform CreateDecryptor(string input)
        {
            ICryptoTransform cryptor = null;
            using (DESCryptoServiceProvider desCsp = new DESCryptoServiceProvider())
            {
                desCsp.Key = GenerateKey(input, iv, 8);
                cryptor = desCsp.CreateDecryptor(desCsp.Key, iv);
            }
            return cryptor;
        }

        /// <summary>
        /// With a null or empty privateKey, a random DES key is generated and written back through
        /// the ref parameter as Base64; the caller must keep it, because DESDecrypt needs it.
        /// Otherwise privateKey must be Base64 for an 8-byte key, or setting Key throws.
        /// </summary>
        public static string DESEncrypt(string inputString, ref string privateKey)
        {
            ICryptoTransform cryptor = null;
            using (DESCryptoServiceProvider desCsp = new DESCryptoServiceProvider())
            {
                if (string.IsNullOrEmpty(privateKey))
                {
                    desCsp.GenerateKey();
                    privateKey = Convert.ToBase64String(desCsp.Key);
                }
                else
                {
                    desCsp.Key = Convert.FromBase64String(privateKey);
                }
                cryptor = desCsp.CreateEncryptor(desCsp.Key, iv);
            }
            
            // The writer feeds text through the CryptoStream into memStm. Flush pushes the
            // buffered text in, and FlushFinalBlock adds the padding, so memStm holds the complete
            // ciphertext before it is read.
            using (MemoryStream memStm = new MemoryStream())
            using (CryptoStream crpStm = new CryptoStream(memStm, cryptor, CryptoStreamMode.Write))
            {
                try
                {
                    using (StreamWriter wrt = new StreamWriter(crpStm))
                    {
                        wrt.Write(inputString);
                        wrt.Flush();
                        crpStm.FlushFinalBlock();
                        // GetBuffer returns the whole internal buffer, which can be longer than
                        // the data, so only the first Length bytes are encoded.
                        return Convert.ToBase64String(memStm.GetBuffer(), 0, (int)memStm.Length);
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Reverses DESEncrypt: inputString and privateKey are both Base64, and the decrypted bytes
        /// are read back as text by StreamReader.
        /// </summary>
        public static string DESDecrypt(string inputString, string privateKey)
        {
            using (DESCryptoServiceProvider desCsp = new DESCryptoServiceProvider())
            {
                MemoryStream memStm = null;
                CryptoStream crpStm = null;

                try
                {
                    memStm = new MemoryStream(Convert.FromBase64String(inputString));
                    crpStm = new CryptoStream(memStm, desCsp.CreateDecryptor(Convert.FromBase64String(privateKey), iv), CryptoStreamMode.Read);
                    // Once a stream is handed to the object that wraps it, the local is cleared so
                    // the finally block does not dispose it a second time. Disposing the reader
                    // disposes the whole chain.
                    memStm = null;
                    using (StreamReader rdr = new StreamReader(crpStm))
                    {
                        crpStm = null;
                        return rdr.ReadToEnd();
                    }
                }
                finally
                {
                    if (crpStm != null)
                    {
                        crpStm.Dispose();
                    }

                    if (memStm != null)
                    {
                        memStm.Dispose();
                    }
                }
            }
        }
    }
}
