/*
 * Applies a letter shift keyed by a repeating passphrase, C = (P + K) mod 26, together with a
 * reversible reordering of the characters. Encrypt first reorders the text with Shuffle and then
 * shifts each letter by the matching key letter. Decrypt shifts the letters back and only then
 * restores the order with Arrange, so each step is undone in the opposite order. Letters keep
 * their case, and other characters pass through unchanged but still use up a key position.
 */
using System;

namespace JalvaLor.Lib.Cryptography
{
    public class ShoperTypeEAlgorithm
    {
        public static string Encrypt(string plainText, string key)
        {
            /*
             The encryption algorithm
             C = (P + K) mod 26 where 
             P = a plain letter of the plain text, 
             K = a key
             C = Cipher letter           
            */

            int index = 0;
            int nChrText;
            int nChrKey;
            // the cipher text
            char[] cipherChrText = new char[plainText.Length];

            // Shuffle keeps the length, so the array sized from the original text still fits. Key
            // letters are matched to the shuffled positions.
            plainText = Shuffle(plainText);

            if ((plainText == System.String.Empty) || (key == System.String.Empty))
            {
                return "";
            }

            index = 0;

            int nKeyindex = 0;

            // encrypts each letter
            while (index < plainText.Length)
            {
                //nKeyindex keeps a check that the length of a passkey does not misses at run time
                if (nKeyindex >= key.Length)
                    nKeyindex = 0;

                // The key index advances for every character, including spaces and punctuation, so
                // which key letter applies to a letter depends on its absolute position.
                if (Char.IsLetter(plainText[index]))
                {
                    // upper letters case
                    if (Char.IsUpper(plainText[index]))
                    {
                        nChrText = Char.ToUpper(plainText[index]) - Convert.ToChar(65);
                        // Key case is ignored: the key letter is folded to the text letter's case
                        // and counted from 0. For example, 'H' with key 'k' gives (7+10)%26=17,
                        // which is 'R'.
                        nChrKey = Char.ToUpper(key[nKeyindex]) - Convert.ToChar(65);
                        nChrText = 65 + (nChrText + nChrKey) % 26;
                    }
                    else // lower case
                    {
                        nChrText = Char.ToLower(plainText[index]) - Convert.ToChar(97);
                        nChrKey = Char.ToLower(key[nKeyindex]) - Convert.ToChar(97);
                        nChrText = 97 + (nChrText + nChrKey) % 26;
                    }

                    cipherChrText[index] = Convert.ToChar(nChrText);
                }
                else
                {
                    cipherChrText[index] = plainText[index];
                }
                index++;
                nKeyindex++;
            }
            return (new string(cipherChrText));
        }

        public static string Decrypt(string CipherText, string key)
        {
            /*
            The decryption algorithm
            P = (C - K) mod 26
            */
            int index = 0;
            int nChrText;
            int nChrKey;
            // the plain text
            char[] plainChrText = new char[CipherText.Length];

            if ((CipherText == System.String.Empty) || (key == System.String.Empty))
            {
                return "";
            }
            index = 0;
            int nKeyindex = 0;


            while (index < plainChrText.Length)
            {
                //nKeyindex keeps a check that the length of a passkey does not misses at run time
                if (nKeyindex >= key.Length)
                    nKeyindex = 0;

                if (Char.IsLetter(CipherText[index]))
                {
                    // upper letter cases
                    if (Char.IsUpper(CipherText[index]))
                    {
                        // Counting from 64 instead of 65 raises both values by one, which cancels
                        // in the subtraction. For 'R' with key 'K', 18-11=7, which gives 'H'.
                        nChrText = Char.ToUpper(CipherText[index]) - Convert.ToChar(64);
                        nChrKey = Char.ToUpper(key[nKeyindex]) - Convert.ToChar(64);
                        nChrText = nChrText - nChrKey;
                        // A negative difference wraps around the alphabet: 'C' with key 'Z' gives
                        // 3-26=-23, and adding 26 makes 3, producing 'D'.
                        if (nChrText < 0)
                        {
                            nChrText += 26;
                        }
                        nChrText = 65 + nChrText % 26;
                    }
                    else // lower letter cases
                    {
                        nChrText = Char.ToLower(CipherText[index]) - Convert.ToChar(96);
                        nChrKey = Char.ToLower(key[nKeyindex]) - Convert.ToChar(96);
                        nChrText = nChrText - nChrKey;
                        if (nChrText < 0)
                        {
                            nChrText += 26;
                        }
                        nChrText = 97 + nChrText % 26;
                    }

                    plainChrText[index] = Convert.ToChar(nChrText);

                }
                else
                {
                    plainChrText[index] = CipherText[index];
                }
                index++;
                nKeyindex++;
            }

            string strText = new string(plainChrText);

            // Arrange runs last because during encryption the key positions matched the shuffled
            // order, not the original one.
            return (Arrange(strText));

        }

        private static string Shuffle(string strText)
        {
            int pos = 0;
            char tmpchar;
            char[] templist = strText.ToCharArray();

            // Each step swaps a character with the one two places ahead, and strings of two or
            // fewer characters are left as they are. 'ABCDE' becomes 'CBADE', then 'CDABE', then
            // 'CDEBA'.
            for (pos = 0; pos < strText.Length - 2; pos += 1)
            {
                tmpchar = templist[pos];
                templist[pos] = templist[pos + 2];
                templist[pos + 2] = tmpchar;
            }

            return new string(templist);
        }

        private static string Arrange(string strText)
        {
            int pos = 0;
            char tmpchar;
            char[] templist = strText.ToCharArray();

            // Arrange performs Shuffle's swaps in reverse order and so undoes them: 'CDEBA' passes
            // through 'CDABE' and 'CBADE' back to 'ABCDE'.
            for (pos = strText.Length - 1; pos >= 2; pos -= 1)
            {
                tmpchar = templist[pos];
                templist[pos] = templist[pos - 2];
                templist[pos - 2] = tmpchar;
            }
            return (new string(templist));
        }
    }
}
