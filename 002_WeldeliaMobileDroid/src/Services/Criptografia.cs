/*
 * Encrypts and decrypts strings with DES, using a key made from the UTF-8 bytes of a string and a
 * fixed IV, and exchanges ciphertext as Base64. Both sides must use the same key string for
 * Decriptografar to reverse Criptografar.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Weldelia.Mobile.Droid.Services
{
    public class Criptografia
    {
        /// <summary>
        /// DES needs exactly 8 key bytes, so a key string whose UTF-8 form has any other length
        /// makes CreateEncryptor and CreateDecryptor throw.
        /// </summary>
        private byte[] key;
        /// <summary>
        /// Eight bytes, one DES block, shared by both directions.
        /// </summary>
        private readonly byte[] IV = { 0x12, 0x34, 0x56, 0x78, 0x90, 0xAB, 0xCD, 0xEF };

        public Criptografia()
        {
            key = Encoding.UTF8.GetBytes("CHANGEME");
        }

        public Criptografia(string key)
        {
            this.key = Encoding.UTF8.GetBytes(key);
        }

        /// <summary>
        /// Uses the DES defaults, CBC mode with PKCS7 padding. FlushFinalBlock writes the padded
        /// last block before the buffer is read. For example, a 5-byte input becomes one 8-byte
        /// block, which is 12 Base64 characters.
        /// </summary>
        public virtual string Criptografar(string msg)
        {
            try
            {
                ICryptoTransform encryptor = new DESCryptoServiceProvider().CreateEncryptor(key, IV);
                byte[] buffer = Encoding.UTF8.GetBytes(msg);

                MemoryStream memoryStream = new MemoryStream();
                CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write);
                cryptoStream.Write(buffer, 0, buffer.Length);
                cryptoStream.FlushFinalBlock();
                cryptoStream.Close();

                return Convert.ToBase64String(memoryStream.ToArray());
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Throws FormatException for input that is not Base64, and usually CryptographicException
        /// when the key differs or the data is corrupt, because the padding check fails.
        /// </summary>
        public virtual string Decriptografar(string msg)
        {
            try
            {
                DESCryptoServiceProvider encryptor = new DESCryptoServiceProvider();
                byte[] buffer = Convert.FromBase64String(msg);

                MemoryStream memoryStream = new MemoryStream();
                CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor.CreateDecryptor(key, IV), CryptoStreamMode.Write);
                cryptoStream.Write(buffer, 0, buffer.Length);
                cryptoStream.FlushFinalBlock();
                cryptoStream.Close();

                return Encoding.UTF8.GetString(memoryStream.ToArray());
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
