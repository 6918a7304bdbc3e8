/*
 * Round-trips text through the three Shoper algorithms and TripleDESAlgorithm and pins their edge
 * cases: Type 1 reads back in upper case, Type 3 keeps case and marks its output with a leading
 * "#$3#", and a marker at the very start of the input is dropped before encoding. It also checks
 * that SQLConnection.GetConnectionString turns a Type 3 password back into plain text, and that
 * TripleDES refuses odd-length hex and a wrong key.
 */
using System;
using JalvaLor.Lib;
using JalvaLor.Lib.Cryptography;
using Xunit;

namespace Tests
{
    public class CryptographyTests
    {
        const string Key24 = "0123456789abcdefghijklmn"; // Mono rejects TripleDES keys of 16 characters or fewer

        [Fact]
        public void EachAlgorithmReadsBackWhatItWritesAndTheSettingsPasswordDecodesToPlainText()
        {
            // Type 1 reads back in upper case, so "secret pass" returns as "SECRET PASS".
            Assert.Equal("SECRET PASS", ShoperType1Algorithm.Decrypt(ShoperType1Algorithm.Encrypt("secret pass")));
            Assert.Equal("Secret pass", ShoperType3Algorithm.Decrypt(ShoperType3Algorithm.Encrypt("Secret pass")));
            // Type E needs the same key, here "KeyZ", on both sides.
            Assert.Equal("Hello World 42", ShoperTypeEAlgorithm.Decrypt(ShoperTypeEAlgorithm.Encrypt("Hello World 42", "KeyZ"), "KeyZ"));
            Assert.Equal("Secret pass", TripleDESAlgorithm.Decrypt(TripleDESAlgorithm.Encrypt("Secret pass", Key24), Key24));

            // The password goes into the connection string still encoded with its "#$3#" marker,
            // and the built string carries the decoded "Secr3t" plus a fixed Application Name.
            string encoded = ShoperType3Algorithm.Encrypt("Secr3t");
            Assert.StartsWith("#$3#", encoded);
            Assert.Equal("Data Source=srv;Initial Catalog=db;User ID=sa;Password=Secr3t;Application Name=ShoperLib",
                SQLConnection.GetConnectionString("srv", "db", "sa", encoded, false, ""));
        }

        [Theory]
        [InlineData(1, "ab#$1#cd", "AB#$1#CD")]
        [InlineData(1, "#$1#abc", "ABC")]
        [InlineData(3, "ab#$3#cd", "ab#$3#cd")]
        [InlineData(3, "#$3#abc", "abc")]
        public void EncryptDropsOnlyALeadingMarker(int type, string text, string readBack)
        {
            // Only a marker at position 0 is removed: "#$1#abc" reads back as "ABC", while
            // "ab#$1#cd" keeps its inner marker, upper-cased by Type 1.
            Assert.Equal(readBack, type == 1 ? ShoperType1Algorithm.Decrypt(ShoperType1Algorithm.Encrypt(text))
                : ShoperType3Algorithm.Decrypt(ShoperType3Algorithm.Encrypt(text)));
        }

        [Fact]
        public void EmptyTextStaysEmptyAndUnmarkedTextDecryptsToItself()
        {
            // Empty input encrypts to empty, Type E decrypts to empty when the key is empty, and
            // text without a marker passes through Decrypt of Types 1 and 3 unchanged.
            Assert.Equal(new[] { "", "", "", "", "plain", "plain" }, new[] { ShoperType1Algorithm.Encrypt(""), ShoperType3Algorithm.Encrypt(""),
                ShoperTypeEAlgorithm.Encrypt("", "KeyZ"), ShoperTypeEAlgorithm.Decrypt("abc", ""),
                ShoperType1Algorithm.Decrypt("plain"), ShoperType3Algorithm.Decrypt("plain") });
        }

        [Theory]
        [InlineData("ABC", Key24, "The binary key cannot have an odd number of digits: ABC")]
        [InlineData("D0745C75A1FF850B0688CE5585219B13", "0123456789abcdefghijklmX", null)]
        public void TripleDesRejectsOddHexAndTheWrongKey(string data, string key, string message)
        {
            // Both failures surface as a plain Exception; the wrong key differs from Key24 only in
            // its last character, and its message is not pinned, so null skips the message check.
            Exception ex = Assert.Throws<Exception>(() => TripleDESAlgorithm.Decrypt(data, key));
            if (message != null)
                Assert.Equal(message, ex.Message);
        }
    }
}
