/*
 * Scrambles text reversibly and marks the result with the "#$1#" prefix. Encrypt upper-cases the
 * text, reverses it, then adds to each character code a shift that depends on its position and on
 * the text length. Decrypt strips the prefix, subtracts the same shift position by position, then
 * reverses the result back.
 */
using System;
using System.Collections.Generic;

namespace JalvaLor.Lib.Cryptography
{
    public class ShoperType1Algorithm
    {

        public static string Decrypt(string cipherText)
        {
            // Text without the prefix is returned unchanged, and a null argument throws here.
            if (cipherText.StartsWith("#$1#"))
            {
                cipherText = cipherText.Substring(4);
                var shift = 0;
                var nLen = cipherText.Length;
                List<char> oChars = new List<char>();
                for (int nCount = 1; nCount <= nLen; nCount++)
                {
                    string cText = cipherText.Substring(nCount - 1, 1);
                    if ((nCount % 2) == 0)
                    {
                        // Odd and even positions use different offsets. For "JD" (length 2),
                        // position 1 subtracts 8 and position 2 subtracts 3, giving "BA", which
                        // the reversal turns into "AB".
                        shift = nLen - nCount + 3;
                    }
                    else
                    {
                        shift = nLen - nCount + 7;
                    }                 
                    oChars.Add(Convert.ToChar(Convert.ToChar(cText) - shift));                       
                }
                oChars.Reverse();
                cipherText = new string(oChars.ToArray());
            }
            return cipherText;
        }

        public static string Encrypt(string plainText)
        {
            if (!string.IsNullOrEmpty(plainText))
            {
                if (plainText.IndexOf("#$1#", 0) == 0)
                    plainText = plainText.Substring(4);

                // Upper-casing cannot be undone, so decrypting always yields capitals. "AB" is
                // reversed to "BA", then B+8 and A+3 give "#$1#JD".
                char[] plainTextArray = plainText.ToUpper().ToCharArray();
                Array.Reverse(plainTextArray);
                int shift = 0;
                var len = plainTextArray.Length;
                List<char> lstEncrypted = new List<char>();
                for (int index = 1; index <= len; index++)
                {
                    if ((index % 2) == 0)
                    {
                        shift = len - index + 3;
                    }
                    else
                    {
                        shift = len - index + 7;
                    }
                    lstEncrypted.Add(Convert.ToChar(plainTextArray[index - 1] + shift));
                }

                plainText = "#$1#" + new string(lstEncrypted.ToArray());
            }
            return plainText;
        }                
    }
}
