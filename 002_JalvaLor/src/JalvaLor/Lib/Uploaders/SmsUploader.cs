/*
 * Sends the Message text from an SMS configuration as ASCII bytes in an HTTP upload to the
 * configured Uri. It returns the server's response decoded as ASCII. Settings must be assigned
 * before PostMessage is called. The settings are validated first, then a WebClient is built with
 * an optional proxy. URI, support, directory, access and I/O exceptions are wrapped in
 * LibException, and any others pass through unchanged.
 */
#region Using Directives

using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using JalvaLor.Lib.Configuration;

#endregion Using Directives

namespace JalvaLor.Lib.Uploaders
{
    public class SmsUploader
    {

        SmsConfig _settings;

        public SmsConfig Settings
        {
            get { return _settings; }
            set { _settings = value; }
        }

        public string PostMessage()
        {
            // Runs outside the try, so any exception from Validate reaches the caller unwrapped.
            // If Settings is null, this call fails before any request is made.
            ValidateSettings();
            try
            {
                using (WebClient client = GetWebRequest())
                {
                    // Encoding.ASCII turns characters outside ASCII into '?'. For example, "café"
                    // is sent as "caf?".
                    byte[] data = Encoding.ASCII.GetBytes(_settings.Message);
                    byte[] resp;
                    // UploadData with no method argument sends the bytes as a POST.
                    resp = client.UploadData(_settings.Uri, data);
                    return Encoding.ASCII.GetString(resp);
                }
            }
            catch (UriFormatException uex)
            {
                string msg = "The HTTP host details is incorrect : " + _settings.Uri;
                throw new LibException(msg, uex );
            }
            catch (NotSupportedException nsex)
            {
                throw new LibException(nsex.Message, nsex);
            }
            catch (DirectoryNotFoundException dirEx)
            {
                throw new LibException(dirEx.Message, dirEx);
            }
            catch (UnauthorizedAccessException uaex)
            {
                throw new LibException(uaex.Message, uaex);
            }
            catch (IOException ioex)
            {
                throw new LibException(ioex.Message, ioex);
            }
        }

        private WebClient GetWebRequest()
        {
            WebClient client = new WebClient();
            // This is a process-wide static setting, so it changes every later request in the
            // process, not just this client's.
            System.Net.ServicePointManager.Expect100Continue = false;
                if (!string.IsNullOrEmpty(_settings.ProxyUri))
                {
                    // The true argument makes the proxy be bypassed for local addresses.
                    WebProxy proxyObject = new WebProxy(_settings.ProxyUri, true);
                    client.Proxy = proxyObject;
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
