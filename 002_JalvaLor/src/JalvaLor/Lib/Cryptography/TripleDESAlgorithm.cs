/*
 * Encrypts text with TripleDES into an upper-case hex string and reverses the process, using a key
 * built from a caller string and a fixed IV. Text and keys are converted one character per byte,
 * and the key is zero-padded to 24 bytes. Each output byte is written as two hex digits, and
 * Decrypt parses that hex back before decrypting. Any exception is rewrapped in a plain Exception
 * with the same message and the original as its inner exception.
 */
using System;
using System.Security.Cryptography;
using System.IO;
using System.Text;
using System.Globalization;

namespace JalvaLor.Lib.Cryptography
{
    public class TripleDESAlgorithm
    {
        /// <summary>
        /// Decrypts the given string using the TripleDESCryptoServiceProvider.
        /// Cipher mode: CBC 
        /// padding mode : PKCS 7
        /// </summary>
        /// <param name="data">String to be decrypted.</param>
        /// <returns>Decrypted string</returns>
        public static string Decrypt(string data, string datakey)
        {
            string decryptedstr = null;

            try
            {
                TripleDES tdes = new TripleDESCryptoServiceProvider();

                // The key is padded with zero bytes up to 24. A key longer than 24 characters
                // throws, and so does any character above 255.
                tdes.Key = StringToByteArray(datakey, 24);
                // The IV comes from the same fixed literal in Encrypt and Decrypt, so equal data
                // and key always give equal ciphertext.
                tdes.IV = StringToByteArray("12345678");

                // The input must be the hex form that Encrypt produces: an even number of hex
                // digits.
                byte[] encryptedBytes = HexaStringToByteArray(data);

                using (ICryptoTransform decryptor = tdes.CreateDecryptor(tdes.Key, tdes.IV))
                {
                    using (MemoryStream msDecrypt = new MemoryStream(encryptedBytes))
                    {
                        using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                        {
                            // Each decrypted byte becomes one char, mirroring how Encrypt turned
                            // chars into bytes.
                            decryptedstr = ByteArrayToString(csDecrypt);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }

            return decryptedstr;
        }

        /// <summary>
        /// Encrypts the given string using the TripleDESCryptoServiceProvider.
        /// Cipher mode: CBC 
        /// padding mode : PKCS 7
        /// </summary>
        /// <param name="data">String to be encrypted.</param>
        /// <returns>Encrypted string</returns>
        public static string Encrypt(string data, string datakey)
        {
            string encryptedString = null;
            try
            {
                TripleDES tdes = new TripleDESCryptoServiceProvider();

                tdes.Key = StringToByteArray(datakey, 24);
                tdes.IV = StringToByteArray("12345678");

                // One byte per character, with no text encoding applied.
                byte[] unencryptedbytes = StringToByteArray(data);

                using (ICryptoTransform encryptor = tdes.CreateEncryptor(tdes.Key, tdes.IV))
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        using (CryptoStream cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                        {
                            cs.Write(unencryptedbytes, 0, unencryptedbytes.Length);
                            // FlushFinalBlock writes the last padded block; without it the
                            // ciphertext is cut short. For example, 5 input bytes become 8 output
                            // bytes, or 16 hex digits.
                            cs.FlushFinalBlock();
                        }

                        // ToArray is called after the CryptoStream has closed the MemoryStream;
                        // MemoryStream.ToArray still returns the written bytes after it is closed.
                        encryptedString = ByteArrayToString(ms.ToArray());
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
            return encryptedString;
        }

        /// <summary>
        /// Parses pairs of hex digits, so "0AFF" gives {10, 255}. An odd length throws
        /// ArgumentException, and a non-hex pair throws FormatException.
        /// </summary>
        private static byte[] HexaStringToByteArray(string hexaString)
        {
            if (hexaString.Length % 2 != 0)
            {
                throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "The binary key cannot have an odd number of digits: {0}", hexaString));
            }

            byte[] HexaAsBytes = new byte[hexaString.Length / 2];
            for (int index = 0; index < HexaAsBytes.Length; index++)
            {
                string byteValue = hexaString.Substring(index * 2, 2);
                HexaAsBytes[index] = byte.Parse(byteValue, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }

            return HexaAsBytes;
        }

        static byte[] StringToByteArray(string stringData)
        {
            return StringToByteArray(stringData, stringData.Length);
        }

        /// <summary>
        /// The array has the requested length, so shorter input leaves trailing zero bytes and
        /// longer input throws IndexOutOfRangeException.
        /// </summary>
        static byte[] StringToByteArray(string stringData, int length)
        {
            char[] chararray = stringData.ToCharArray();
            byte[] bytearray = new byte[length];

            for (int loop = 0; loop < chararray.Length; loop++)
            {
                bytearray[loop] = Convert.ToByte(chararray[loop]);
            }
            return bytearray;
        }

        /// <summary>
        /// Writes each byte as two upper-case hex digits, so {10, 255} gives "0AFF".
        /// </summary>
        static string ByteArrayToString(byte[] byteArray)
        {
            StringBuilder sb = new StringBuilder();
            for (int loop = 0; loop < byteArray.Length; loop++)
            {
                sb.Append(byteArray[loop].ToString("X2"));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Reads until ReadByte returns -1. By then the CryptoStream has checked and removed the
        /// padding.
        /// </summary>
        static string ByteArrayToString(CryptoStream cryptoStream)
        {
            string str = "";
            int val;
            do
            {
                val = cryptoStream.ReadByte();

                if (val != -1)
                {
                    str += (char)val;
                }
            }
            while (val != -1);
            return str;
        }
    }
}
