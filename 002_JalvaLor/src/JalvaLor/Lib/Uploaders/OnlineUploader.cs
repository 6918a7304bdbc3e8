/*
 * Sends one local file to a remote server through SyncHandler, using the server address,
 * credentials and proxy from the OnlineConfig assigned to Settings. UploadFile checks its input,
 * validates the settings, asks the server for its largest allowed request, reads the whole file
 * into memory and uploads it with an MD5 hash of the file on disk. Failures surface as exceptions,
 * so a normal return is always true.
 */
#region Using directives

using System;
using System.IO;
using JalvaLor.Lib.Configuration;
using JalvaLor.Lib.Cryptography;
using ShoperSync;
#endregion

namespace JalvaLor.Lib.Uploaders
{
    /// <summary>
    /// Online Uploader class. This class is used to upload a file to Internet.
    /// </summary>
    public class OnlineUploader
    {
        private OnlineConfig _settings;
        /// <summary>
        /// Gets or sets the settings of type OnlineSettings to upload file.
        /// </summary>
        public OnlineConfig Settings
        {
            get { return _settings; }
            set { _settings = value; }
        }

        /// <summary>
        /// Uploads the file specified to the internet.
        /// </summary>
        /// <param name="fileName">File to Upload.</param>
        /// <returns>Upload status as Boolean.</returns>
        public bool UploadFile(string fileName)
        {
            if (String.IsNullOrEmpty(fileName))
            {
                throw new LibException("Parameter: fileName cannot be null or empty.");
            }

            // Settings must be assigned before uploading; a null here raises a ConfigException,
            // not a LibException.
            if (_settings == null)
            {
                throw new ConfigException("Online settings not provided.");
            }

            ValidateSettings();

            try
            {
                FileInfo fInfo = new FileInfo(fileName);

                SyncHandler handler = new SyncHandler(_settings.ServerUri,
                    _settings.UserName, _settings.Password, _settings.ProxyUri);

                // Gets the server max request length.
                long maxAllowedLength = handler.GetMaxRequestLength();

                // Checked before the file is opened, so an oversized file is never read into
                // memory.
                if (fInfo.Length > maxAllowedLength)
                {
                    throw new LibException("The file size is greater than the maximum "
                        + "allowed request size of the server.");
                }

                using (FileStream fs = fInfo.OpenRead())
                {
                    // The whole file is held in memory as one array sized from the earlier
                    // FileInfo length.
                    byte[] fileBytes = new byte[fInfo.Length];
                    fs.Read(fileBytes, 0, fileBytes.Length);

                    // The server gets the hash to check the bytes it received; a false answer
                    // becomes a LibException.
                    if (!handler.UploadFile(fInfo.Name, fileBytes,
                        HashCompute.GetMD5Hash(fInfo.FullName)))
                    {
                        throw new LibException("Uploading failed or The archive "
                            + "file uploaded to server might be corrupted (Checksum mismatch).");
                    }
                }
            }
            catch (NotSupportedException notSupExp)
            {
                // The listed file and access errors are rewrapped as LibException; a LibException
                // thrown above passes through unchanged, and other exception types are not caught.
                throw new LibException(notSupExp.Message, notSupExp);
            }
            catch (FileNotFoundException fileNotFoundExp)
            {
                throw new LibException(fileNotFoundExp.Message, fileNotFoundExp);
            }
            catch (DirectoryNotFoundException dirNotFoundExp)
            {
                throw new LibException(dirNotFoundExp.Message, dirNotFoundExp);
            }
            catch (UnauthorizedAccessException unAuthAccessExp)
            {
                throw new LibException(unAuthAccessExp.Message, unAuthAccessExp);
            }

            return true;
        }

        private bool ValidateSettings()
        {
            // Validate runs first and may throw. A non-positive BufferSize is then set to 8 on the
            // caller's own settings object.
            _settings.Validate();

            if (_settings.BufferSize <= 0)
            {
                _settings.BufferSize = 8;
            }

            return true;
        }
    }
}
