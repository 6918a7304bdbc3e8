/*
 * Copies one file, which may be on a network share, into a local target directory using the UNC
 * settings assigned to Settings beforehand. DownloadFile checks its arguments and settings, then
 * calls ValidateSettings, which may change BufferSize in place. It then resolves and creates the
 * target directory and, when the server is not local and credentials are given, impersonates the
 * configured account. Next it streams the source into the target in chunks of BufferSize
 * kilobytes. The listed file-system exceptions are rethrown as LibException, and any impersonation
 * is disposed in the finally block whether the copy succeeds or fails.
 */
using System;
using System.IO;
using JalvaLor.Lib.Configuration;

namespace JalvaLor.Lib.Downloaders
{
    /// <summary>
    /// Provides Unc file downloading mechanism.
    /// </summary>
    public class UncDownloader
    {
        private UncConfig _settings;

        /// <summary>
        /// Gets or sets Unc configurations.
        /// </summary>
        public UncConfig Settings 
        {
            get { return _settings; }
            set { _settings = value; }
        }

        /// <summary>
        /// Download file.
        /// </summary>
        /// <param name="targetPath">Target directory path.</param>
        /// <param name="fileName">FileName.</param>
        /// <returns>Returns true if success otherwise false.</returns>
        /// <exception cref="JalvaLor.Lib.Configuration.ConfigException">When there is no configuration data provided.</exception>
        /// <exception cref="JalvaLor.Lib.LibException">When there is a error</exception>
        public bool DownloadFile(string targetPath, string fileName)
        {
            if (string.IsNullOrEmpty(targetPath))
            {
                throw new LibException("Parameter: targetPath cannot be null or empty.");
            }
            if (string.IsNullOrEmpty(fileName))
            {
                throw new LibException("Parameter: fileName cannot be null or empty.");
            }
            if (_settings == null)
            {
                throw new ConfigException("UNC settings not provided.");
            }
            // This must run before the copy buffer is allocated, so a non-positive BufferSize has
            // already become 4 when the array size is computed.
            ValidateSettings();

            targetPath = IOFunction.ResolvePath(targetPath);
            // Only the name part of the source is kept, so a source ending in "\a.txt" is written
            // as "a.txt" inside the resolved target directory.
            string sourceFileName = Path.GetFileName(fileName);
            IOFunction.DirectoryCreate(targetPath);
            targetPath += @"\" + sourceFileName;

            // imp stays null when no impersonation is needed, which is why the finally block
            // checks it.
            Impersonation imp = null;
            try
            {

                //impersonate to get access over network
                if (!LibFunction.IsLocalHost(_settings.Server) && _settings.IsCredentialGiven)
                {
                    imp = new Impersonation();
                    imp.StartImpersonate(_settings.UserName, _settings.Password, _settings.Domain);
                }

                //copy data from source to target
                byte[] contents = new byte[Settings.BufferSize * 1024];

                using (FileStream rFile = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    // FileMode.Create overwrites any existing file of the same name in the target
                    // directory.
                    using (FileStream wFile = new FileStream(targetPath, FileMode.Create))
                    {
                        int bytesRead = 0;
                        while ((bytesRead = rFile.Read(contents, 0, contents.Length)) > 0)
                        {
                            // Only bytesRead bytes are written, so a short final chunk does not
                            // carry stale bytes from the previous read.
                            wFile.Write(contents, 0, bytesRead);
                        }
                    }
                }
            }
            catch (NotSupportedException ex)
            {
                throw new LibException(ex.Message, ex);
            }
            catch (FileNotFoundException ex)
            {
                throw new LibException(ex.Message, ex);
            }
            catch (DirectoryNotFoundException ex)
            {
                throw new LibException(ex.Message, ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new LibException(ex.Message, ex);
            }
            catch (IOException ex)
            {
                // FileNotFoundException and DirectoryNotFoundException derive from IOException, so
                // their handlers must stay above this one.
                throw new LibException(ex.Message, ex);
            }
            finally
            {
                if (imp != null)
                {
                    imp.Dispose();
                }
            }
            return true;
        }

        private bool ValidateSettings()
        {
            _settings.Validate();

            if (_settings.BufferSize <= 0)
            {
                // A BufferSize of zero or below becomes 4, giving a 4 * 1024 = 4096-byte copy
                // buffer.
                _settings.BufferSize = 4;
            }
            return true;
        }
    }
}
