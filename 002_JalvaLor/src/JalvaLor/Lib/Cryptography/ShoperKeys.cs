/*
 * Turns a password into a key string and later checks such keys, using a secret looked up by name
 * in an embedded text resource. GetStrongKey encrypts the secret joined with the password, using
 * the password itself as the TripleDES key. ValidateKey decrypts with the same password and
 * compares the result with the same joined text.
 */
using System;
using System.IO;
using System.Reflection;

namespace JalvaLor.Lib.Cryptography
{
    public class ShoperKeys
    {
        #region Members

        /// <summary>
        /// Static, so every instance shares the value set by the most recent constructor that found
        /// a matching line.
        /// </summary>
        private static string _shoperkey;
        #endregion


        #region Constructors
        public ShoperKeys(KeysCode code)
        {
            using (StreamReader reader = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("JalvaLor.Lib.Cryptography.Shoper.txt")))
            {
                while (!reader.EndOfStream)
                {
                    string keylinetext = reader.ReadLine();
                    // Each resource line has the form name=value. Only the text between the first
                    // and second "=" is kept as the value.
                    string[] keyvalue = keylinetext.Split('=');

                    if (keyvalue[0].Trim() == code.ToString())
                    {
                        _shoperkey = keyvalue[1];
                        break;
                    }
                }
            }
        }
        #endregion

        #region Public Members
        public string GetStrongKey(string password)
        {
            return TripleDESAlgorithm.Encrypt(_shoperkey + password, password);
        }

        /// <summary>
        /// Returns false for empty input. Decrypt errors, such as a malformed hex string, propagate
        /// as exceptions instead of giving false.
        /// </summary>
        public bool ValidateKey(string cipherKey, string password)
        {
            if (string.IsNullOrEmpty(cipherKey))
            {
                return false;
            }

            string decryted = TripleDESAlgorithm.Decrypt(cipherKey, password);
            if (decryted == _shoperkey + password)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion
    }
}
