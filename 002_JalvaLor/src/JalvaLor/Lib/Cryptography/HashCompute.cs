/*
 * Computes MD5 digests of a file's bytes or of UTF-8 text, both formatted by ToHex.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace JalvaLor.Lib.Cryptography
{
    /// <summary>
    /// MD5 hashes of files and text, as upper-case hex without separators.
    /// </summary>
    public static class HashCompute
    {
        public static string GetMD5Hash(string filePath)
        {
            using (MD5 md5 = MD5.Create())
            using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return ToHex(md5.ComputeHash(stream));
            }
        }

        public static string GetMD5HashValue(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                // Null text hashes as empty, giving the zero-byte digest instead of throwing.
                return ToHex(md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty)));
            }
        }

        private static string ToHex(byte[] hash)
        {
            // BitConverter yields "0A-1F-..."; dropping dashes leaves 32 upper-case hex characters
            // for MD5's 16 bytes.
            return BitConverter.ToString(hash).Replace("-", string.Empty);
        }
    }
}
