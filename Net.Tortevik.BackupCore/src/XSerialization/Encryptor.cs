/*
 * Turns strings into Base64 ciphertext and back with the Rijndael cipher, using one fixed key and
 * IV shared by every call. Protect encodes the text as UTF-8, encrypts it and Base64-encodes the
 * bytes; Unprotect undoes the same three steps in reverse order. Encrypt and Decrypt differ only
 * in which transform they create. Both pass zero-length input back unchanged, so an empty string
 * round-trips to an empty string.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Net.Tortevik.BackupCore.XSerialization
{
    internal static class Encryptor
    {
        // placeholder: supply the real 24-byte key
        private static readonly byte[] Key = new byte[24];

        // placeholder: supply the real 16-byte IV
        private static readonly byte[] Iv = new byte[16];

        public static string Protect(string text)
        {
            byte[] inputBytes = Encoding.UTF8.GetBytes(text);
            byte[] encrypted = Encrypt(inputBytes);
            return Convert.ToBase64String(encrypted);
        }

        /// <summary>
        /// Text that is not valid Base64 throws here before any decryption; decryption failures
        /// surface as exceptions from Decrypt, which PropertyProtector wraps.
        /// </summary>
        public static string Unprotect(string text)
        {
            byte[] inputBytes = Convert.FromBase64String(text);
            byte[] decrypted = Decrypt(inputBytes);
            return Encoding.UTF8.GetString(decrypted);
        }

        private static byte[] Encrypt(byte[] input)
        {
            byte[] result;
            // Zero-length input skips the cipher entirely; otherwise the padding would turn it
            // into a full 16-byte block.
            if (input.Length > 0)
            {
                MemoryStream stream = null;
                RijndaelManaged provider = null;
                ICryptoTransform encryptor = null;
                try
                {
                    stream = new MemoryStream();
                    // A fresh provider is created for each call, and the key and IV are assigned
                    // before CreateEncryptor so that the transform uses them.
                    provider = new RijndaelManaged {Key = Key, IV = Iv};
                    encryptor = provider.CreateEncryptor();
                    var cryptoStream = new CryptoStream(stream, encryptor, CryptoStreamMode.Write);
                    cryptoStream.Write(input, 0, input.Length);
                    // FlushFinalBlock writes the padded last block, so the buffer is read only
                    // after it. For example, 5 input bytes give 16 output bytes and 16 input bytes
                    // give 32, because a full block of padding is added.
                    cryptoStream.FlushFinalBlock();
                    result = stream.ToArray();
                }
                finally
                {
                    // Clear, Dispose and Close run in finally so they happen even when the write
                    // throws.
                    if (provider != null)
                        provider.Clear();
                    if (encryptor != null)
                        encryptor.Dispose();
                    if (stream != null)
                        stream.Close();
                }
            }
            else
                return input;
            return result;
        }

        private static byte[] Decrypt(byte[] input)
        {
            byte[] result;
            // Mirrors Encrypt: empty input is returned as is, and anything else must be a whole
            // number of 16-byte blocks produced with the same key and IV.
            if (input.Length > 0)
            {
                MemoryStream stream = null;
                RijndaelManaged provider = null;
                ICryptoTransform decryptor = null;
                try
                {
                    stream = new MemoryStream();
                    provider = new RijndaelManaged {Key = Key, IV = Iv};
                    decryptor = provider.CreateDecryptor();
                    var cryptoStream = new CryptoStream(stream, decryptor, CryptoStreamMode.Write);
                    cryptoStream.Write(input, 0, input.Length);
                    // For decryption, FlushFinalBlock checks and strips the padding; a padding
                    // mismatch from a wrong key or damaged data throws here.
                    cryptoStream.FlushFinalBlock();
                    result = stream.ToArray();
                }
                finally
                {
                    if (provider != null)
                        provider.Clear();
                    if (decryptor != null)
                        decryptor.Dispose();
                    if (stream != null)
                        stream.Close();
                }
            }
            else
                return input;
            return result;
        }
    }
}
