/*
 * Wraps the Ionic.Zip library to test, extract and create ZIP archives. Unzip first calls
 * VerifyZip, then tries extraction with three passwords derived from the archive's file name by
 * GetZipPassword and finally with no password, stopping at the first that succeeds. Failures
 * surface as LibException.
 */
using System;
using System.IO;

using Ionic.Zip;

namespace JalvaLor.Lib.Zip
{
    public static class Zipper
    {        
        public static bool Unzip(string zipFile, string directoryPath)
        {
            if (string.IsNullOrEmpty(directoryPath)) { throw new LibException("Parameter: directoryPath cannot be null or empty."); }
            
            if (VerifyZip(zipFile))
            {
                using(ZipFile zip = new ZipFile(zipFile))
                {
                    string fileName = Path.GetFileNameWithoutExtension(zipFile);

                    // Candidates are tried in order: the password from the name as written, from
                    // its upper-case form, from its lower-case form, then null. TryExtract turns a
                    // ZipException into false, so each failure moves to the next, and only when
                    // all four fail is an exception thrown.
                    if (!TryExtract(zip, directoryPath, GetZipPassword(fileName)) &&
                        !TryExtract(zip, directoryPath, GetZipPassword(fileName.ToUpper())) &&
                        !TryExtract(zip, directoryPath, GetZipPassword(fileName.ToLower())) &&
                        !TryExtract(zip, directoryPath, null))
                    { throw new LibException("Failed to extract the zip file."); }
                }
            }
            else{ throw new LibException("The zip file is corrupted."); }
            return true;
        }
                
        public static bool VerifyZip(string zipFile)
        {
            if (string.IsNullOrEmpty(zipFile)) { throw new LibException("Parameter: zipFile cannot be null or empty."); }

            FileInfo file = new FileInfo(zipFile);
            if (!file.Exists) { throw new LibException("File " + zipFile + " does not exists."); }

            // A zero-length file counts as valid without being opened; otherwise the file is valid
            // when ZipFile loads it without a ZipException. A missing file throws instead of
            // returning false.
            if (file.Length > 0)
            {
                try { using (new ZipFile(zipFile)) { return true; } }
                catch (Ionic.Zip.ZipException) { return false; }
            }
        else { return true; }
        }
                
        public static void ZipDirectory(string directoryPath, string zipFile)
        {
            if (string.IsNullOrEmpty(directoryPath)) { throw new LibException("Parameter: directoryPath cannot be null or empty."); }
            if (string.IsNullOrEmpty(zipFile)) { throw new LibException("Parameter: zipFile cannot be null or empty."); }

            // A trailing separator is trimmed via GetDirectoryName, so "C:\work\out\" becomes
            // "C:\work\out".
            if (directoryPath.EndsWith("\\") || directoryPath.EndsWith("/")) { directoryPath = Path.GetDirectoryName(directoryPath); }

            if (!zipFile.ToUpper().EndsWith(".ZIP")) { zipFile = zipFile + ".zip"; }
            // A bare archive name is placed beside the source folder: directory "C:\work\out" with
            // zipFile "out" becomes "out.zip" and then "C:\work\out.zip".
            if (Path.GetFileName(zipFile) == zipFile)
            {
                string parentDirectory = Path.GetDirectoryName(directoryPath);
                zipFile = Path.Combine(parentDirectory, zipFile);
            }
            
            try
            {
                using (ZipFile zip = new ZipFile(zipFile))
                {
                    zip.AddDirectory(directoryPath);
                    zip.Save();
                }
            }
            catch(Exception ex) { throw new LibException("Failed to archive the directory.", ex); }

        }


        private static bool TryExtract(ZipFile zipFile, string directoryPath, string password)
        {
            try
            {
                // The password is set on the shared ZipFile before each attempt, so each call
                // replaces the previous candidate. ExtractAll overwrites existing files silently.
                zipFile.Password = password;
                zipFile.ExtractAll(directoryPath, ExtractExistingFileAction.OverwriteSilently);
                
                return true;
            }
            catch (ZipException) { return false; }
        }

        /// <summary>
        /// Derives a password from a name. Text from the first dot on is dropped, the characters
        /// are reversed, and each digit d at position i becomes the character with code d + 65 + i
        /// + 1, while other characters are kept. For example, "ab12" reverses to "21ba"; '2' at i 0
        /// gives 68 'D' and '1' at i 1 gives 68 'D', so the result is "DDba". An empty name returns
        /// null.
        /// </summary>
        private static string GetZipPassword(string fileName)
        {
            Int32 intChar = 0;
            string password = null;
            

            if (fileName.Contains(".")) { fileName = fileName.Substring(0, fileName.IndexOf(".")); }

            char[] charArray = fileName.ToCharArray();

            Array.Reverse(charArray);
            for (Int32 i = 0; i < charArray.Length; i++)
            {
                string chars = Convert.ToString(charArray[i]);
                if (Int32.TryParse(chars, out intChar))
                {
                    intChar = intChar + 65 + (i + 1);
                    chars = Convert.ToString(Convert.ToChar(intChar));
                }
                password += chars;
            }
            
            return password;
        }
    }
}
