/*
 * Downloads one file over plain HTTP from the server and port in Settings into a local folder.
 * DownloadFile checks its arguments and settings, builds the URL and makes sure the target folder
 * exists. A WebClient from GetWebRequest then fetches the file, and file-system and URL errors
 * come back wrapped in LibException.
 */
using System;
using System.Net;
using System.IO;
using JalvaLor.Lib.Cryptography;
using JalvaLor.Lib.Configuration;

namespace JalvaLor.Lib.Downloaders
{
    public class HttpDownloader
    {
        private HttpConfig _settings;
        public HttpConfig Settings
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

            if(_settings == null)
                throw new ConfigException("HTTP settings not provided.");

            ValidateSettings();
            if (!fileName.StartsWith("/"))
                fileName = "/" + fileName;

            string filePath = "http://" + _settings.Server + ":" + _settings.PortNumber + fileName;

            targetPath = IOFunction.ResolvePath(targetPath);
            // Only the last segment names the local file, so "data/a.zip" is saved as "a.zip"
            // under the resolved folder.
            fileName = Path.GetFileName(fileName);

            IOFunction.DirectoryCreate(targetPath);

            targetPath = targetPath + @"\" + fileName;
            try
            {
                using (WebClient client = GetWebRequest())
                {
                    // Other failures, such as a WebException for an HTTP error, are not caught
                    // below and reach the caller unwrapped.
                    client.DownloadFile(filePath, targetPath);
                }
            }
            catch (UriFormatException UE)
            {
                string str = "The HTTP host details is incorrect : " + filePath;
                throw new LibException(str, UE);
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
            // Failures throw, so the method returns only true.
            return true;
        }

        private WebClient GetWebRequest()
        {
            WebClient client = new WebClient();
            // Credentials are set only when both a user name and a password are present.
            if (!string.IsNullOrEmpty(_settings.UserName) && !string.IsNullOrEmpty(_settings.Password))
                client.Credentials = new NetworkCredential(_settings.UserName, _settings.Password);

            // Get the proxy, if any
            if (!String.IsNullOrEmpty(_settings.ProxyUri))
            {
                // The true argument makes local addresses bypass the proxy.
                WebProxy proxy = new WebProxy(_settings.ProxyUri, true);
                client.Proxy = proxy;
            }
            return client;
        }


        private bool ValidateSettings()
        {
            _settings.Validate();
            return true;
        }
    }
}
