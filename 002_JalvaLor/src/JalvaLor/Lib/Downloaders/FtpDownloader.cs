using System;
using System.Net;
using System.IO;

using JalvaLor.Lib.Configuration;

namespace JalvaLor.Lib.Downloaders
{
    public class FtpDownloader
    {
        private FtpConfig _settings;
        /// <summary>
        /// Holds the last URI built; each method overwrites it before use.
        /// </summary>
        private string _uri;

        public FtpConfig Settings { get => _settings; set => _settings = value; }

        //Main Function///////////////////////////////////////////////////////////////////////////////////////////////////
        public bool DeleteFile(string fileName)
        {
            // A failure reported as WebException returns false instead of throwing; other
            // exceptions propagate.
            _uri = "ftp://" + Settings.Server + ":" + Settings.PortNumber + "/" + fileName;
            FtpWebRequest request = FtpConfig.GetFtpRequest(_settings, _uri);
            request.Method = WebRequestMethods.Ftp.DeleteFile;
            try
            {
                using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
                { response.Close(); }
                return true;
            }
            catch (WebException)
            {
                //Ignore Exception
                return false;
            }
        }

        public bool DownloadFile(string targetPath, string fileName)
        {
            // Arguments and settings are checked before anything touches the network.
            if (string.IsNullOrEmpty(targetPath)) { throw new LibException("Parameter: targetPath cannot be null or empty."); }
            if (string.IsNullOrEmpty(fileName)) { throw new LibException("Parameter: fileName cannot be null or empty."); }
            if (_settings == null) { throw new ConfigException("FTP settings not provided."); }

            // Validation supplies a default buffer size before the buffer below is sized from it.
            ValidateSettings();

            _uri = "ftp://" + Settings.Server + ":" + Settings.PortNumber + "/" + fileName;

            targetPath = IOFunction.ResolvePath(targetPath);
            fileName = IOFunction.ResolvePath(fileName);
            // Path.GetFileName keeps only the last segment of the remote name, so the file is
            // written directly in targetPath.
            fileName = Path.GetFileName(fileName);

            // The target directory is passed to DirectoryCreate before writing. FileMode.Create
            // overwrites any local file with the same name.
            IOFunction.DirectoryCreate(targetPath);
            targetPath = targetPath + "\\" + fileName;

            FtpWebRequest request = FtpConfig.GetFtpRequest(_settings, _uri);
            request.Method = WebRequestMethods.Ftp.DownloadFile;
            try
            {
                // BufferSize is in kilobytes, so the default 4 gives a 4096-byte buffer. The loop
                // copies until Read returns 0; a WebException from GetResponse is not among the
                // caught types and reaches the caller unchanged.
                Byte[] buffer = new Byte[Settings.BufferSize * 1024];
                using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
                {
                    using (Stream reader = response.GetResponseStream())
                    {
                        using (FileStream fileStream = new FileStream(targetPath, FileMode.Create))
                        {
                            Int32 bytesRead = 0;
                            while ((bytesRead = reader.Read(buffer, 0, buffer.Length)) > 0)
                            { fileStream.Write(buffer, 0, bytesRead); }
                        }
                    }
                    response.Close();
                }
            }
            catch (NotSupportedException ex)
            { throw new LibException(ex.Message, ex); }
            catch (DirectoryNotFoundException ex)
            { throw new LibException(ex.Message, ex); }
            catch (UnauthorizedAccessException ex)
            { throw new LibException(ex.Message, ex); }
            catch (IOException ex)
            { throw new LibException(ex.Message, ex); }

            return true;
        }

        /// <summary>
        /// The plain download runs first and throws on failure, so verification and deletion happen
        /// only after a local copy is written.
        /// </summary>
        public bool DownloadFile(string targetPath, string fileName, bool zipVerify, bool sourceDelete)
        {
            DownloadFile(targetPath, fileName);

            try
            {
                if (zipVerify)
                {
                    string localCopy = targetPath + "\\" + Path.GetFileName(fileName);
                    FileInfo file = new FileInfo(localCopy);
                    // Only files with a .zip extension, in any letter case, are verified. A failed
                    // check throws before the source is deleted.
                    if (String.Equals(Path.GetExtension(file.Name), ".ZIP", StringComparison.InvariantCultureIgnoreCase))
                    { if (!Zip.Zipper.VerifyZip(localCopy)) { throw new LibException("The archive file downloaded was corrupted."); } }
                }

                // The result of DeleteFile is discarded, so a failed remote delete still returns
                // true.
                if (sourceDelete) { DeleteFile(fileName); }
            }
            catch (NotSupportedException ex)
            { throw new LibException(ex.Message, ex); }
            catch (DirectoryNotFoundException ex)
            { throw new LibException(ex.Message, ex); }
            catch (UnauthorizedAccessException ex)
            { throw new LibException(ex.Message, ex); }
            catch (IOException ex)
            { throw new LibException(ex.Message, ex); }

            return true;
        }

        /// <summary>
        /// Returns the ContentLength of the size response; exceptions from GetResponse are not
        /// caught here.
        /// </summary>
        public long GetFileSize(string fileName)
        {
            long size = 0;
            _uri = "ftp://" + Settings.Server + ":" + Settings.PortNumber + "/" + fileName;

            FtpWebRequest request = FtpConfig.GetFtpRequest(_settings, _uri);
            request.Method = WebRequestMethods.Ftp.GetFileSize;
            using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
            { size = response.ContentLength; }

            return size;
        }

        //Helper Function/////////////////////////////////////////////////////////////////////////////////////////////////
        private bool ValidateSettings()
        {
            _settings.Validate();
            // A buffer size of zero or less becomes 4, which is 4 KB in DownloadFile.
            if (_settings.BufferSize <= 0) { _settings.BufferSize = 4; }
            return true;
        }
    }
}
