/*
 * Fetches a file through a ShoperSync SyncHandler, writes it into a local folder and compares its
 * MD5 hash with the checksum the handler returns. The four-argument overload runs the same
 * download, then can check that a .zip archive is intact and ask the server to delete its copy.
 * Settings must be assigned first, and ValidateSettings also fills in a default buffer size.
 */
using System;
using ShoperSync;
using System.IO;
using JalvaLor.Lib.Zip;
using JalvaLor.Lib.Cryptography;
using JalvaLor.Lib.Configuration;

namespace JalvaLor.Lib.Downloaders
{
    public class OnlineDownloader
    {
        private OnlineConfig _settings;
        public OnlineConfig Settings
        {
            get { return _settings; }
            set { _settings = value; }
        }

        public bool DownloadFile(string targetPath, string fileName)
        {
            if (string.IsNullOrEmpty(targetPath))
                throw new LibException("Parameter: targetPath cannot be null or empty.");
            if (string.IsNullOrEmpty(fileName))
                throw new LibException("Parameter: fileName cannot be null or empty.");

            if (_settings == null)
                throw new ConfigException("FTP settings not provided.");

            ValidateSettings();

            targetPath = IOFunction.ResolvePath(targetPath) + @"\" + fileName;

            SyncHandler handler = new SyncHandler(_settings.ServerUri, _settings.UserName, _settings.Password, _settings.ProxyUri);

            // Filled by handler.DownloadFile through the ref argument and compared with the saved
            // file's hash below.
            string checksum = null;

            // FileMode.Create overwrites any existing file with the same name, once the download
            // has succeeded.
            byte[] bufContent = handler.DownloadFile(fileName, ref checksum);
            using (System.IO.FileStream file = new System.IO.FileStream(targetPath, System.IO.FileMode.Create))
            {
                file.Write(bufContent, 0, bufContent.Length);
            }

            // The hash is taken from the file on disk, so a mismatch is raised after the file has
            // already been written.
            if (checksum != HashCompute.GetMD5Hash(targetPath))
                throw new LibException("The archive file downloaded from server was found corrupted (Checksum mismatch).");

            return true;
        }

        public bool DownloadFile(string targetPath, string fileName, bool zipVerify, bool sourceDelete)
        {
            // Argument, settings and checksum failures from the basic download throw before the
            // try block is reached.
            bool result = this.DownloadFile(targetPath, fileName);

            try
            {
                string downloadedFile = targetPath + @"\" + fileName;

                // Zip verification runs only when asked for and the extension is .zip in any
                // letter case.
                if (zipVerify && string.Equals(Path.GetExtension(fileName), ".ZIP", StringComparison.InvariantCultureIgnoreCase))
                    if (!Zipper.VerifyZip(downloadedFile)) // corrupted, integrity check fails
                        throw new LibException("The archive file downloaded was corrupted.");

                // Deletion happens only after the download and any zip check have succeeded. Its
                // failures are swallowed, so the method still returns true when the server copy
                // remains.
                if (sourceDelete)
                    try
                    {
                        SyncHandler handler = new SyncHandler(_settings.ServerUri, _settings.UserName, _settings.Password, _settings.ProxyUri);
                        handler.DeleteFile(fileName);
                    }
                    catch
                    {
                        // No error need to be thrown back for this exception
                    }
            }
            catch (NotSupportedException NSE)
            {
                throw new LibException(NSE.Message, NSE);
            }
            catch (DirectoryNotFoundException DNE)
            {
                throw new LibException(DNE.Message, DNE);
            }
            catch (UnauthorizedAccessException UAE)
            {
                throw new LibException(UAE.Message, UAE);
            }
            catch (IOException IOE)
            {
                throw new LibException(IOE.Message, IOE);
            }
            return result;
        }

        private bool ValidateSettings()
        {
            _settings.Validate();
            // A zero or negative BufferSize is replaced with 8 on the shared settings object
            // itself.
            if (_settings.BufferSize <= 0)
                _settings.BufferSize = 8;

            return true;
        }
    }
}
