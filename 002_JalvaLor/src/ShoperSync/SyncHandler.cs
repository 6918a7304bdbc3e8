using System;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Net;

using Microsoft.Web.Services3.Design;
using Microsoft.Web.Services3;
using System.IO;
using System.IO.Compression;

using JalvaLor.Lib.ShoperWebService;

namespace ShoperSync
{
    /// <summary>
    /// Provides Web Service features and synchronize handling to perform sync operations 
    /// with server.
    /// </summary>
    public class SyncHandler
    {
        /// <summary>
        /// Member variable to hold reference of WS type
        /// </summary>
        IntegrationServiceWse _webService;

        /// <summary>
        /// Initialize a new instance of the SyncHandler class that will use the specified URI.
        /// </summary>
        /// <param name="uri">URI of Web Service</param>
        /// <param name="userName">User Name</param>
        /// <param name="password">Password</param>
        /// <param name="proxyUri">Proxy Uri</param> 
        public SyncHandler(string uri, string userName, string password, string proxyUri)
        {
            //set Service Point Manager handle certificate validations
            ServicePointManager.Expect100Continue = false;
            // This callback is process-wide on ServicePointManager. It replaces any earlier
            // callback for every HTTPS request in the AppDomain, and WebExtensionHandler assigns
            // it again when it is created.
            ServicePointManager.ServerCertificateValidationCallback =
            new RemoteCertificateValidationCallback(ValidateServerCertificate);
            
            // Create Web Service 
            _webService = new IntegrationServiceWse(uri);

            // Create Assertion with User Name and password
            UsernameClientAssertion token = new UsernameClientAssertion(userName, password, "SyncHandler", false);
            
            // The policy starts with no assertions, so the username token is the only security
            // assertion applied to the service calls.
            Policy policy = new Policy(new PolicyAssertion[] { });
            policy.Assertions.Add(token);

            // A proxy is set only when a non-empty URI is given; otherwise the client keeps its
            // default proxy settings.
            if (!string.IsNullOrEmpty(proxyUri))
            {
                _webService.Proxy = new WebProxy(proxyUri);
            }
            //set policy to web service for authentication
            _webService.SetPolicy(policy);
        }

        /// <summary>
        /// Checks service availability
        /// </summary>
        /// <returns>Boolean value </returns>
        public bool Ping()
        {
            // The reply must match this text exactly, including case and spacing. Any other text
            // counts as the service being down, while a failed call throws an exception instead of
            // returning false.
            if (_webService.Ping() != "ShoperWebService is running")
                return false;
            return true;
        }

        /// <summary>
        /// Make available maximum data to transfer 
        /// </summary>
        /// <returns> Returns maximum file size limit in integer.</returns>
        public long GetMaxRequestLength()
        {
            // This is the server's upload limit, so callers can size the buffers they pass to
            // UploadFile.
            return _webService.GetMaxRequestLength();
        }

        /// <summary>
        /// Upload file to server
        /// </summary>
        /// <param name="fileName">Destination file path</param>
        /// <param name="buffer">Byte array represent data to upload</param>
        /// <param name="fileHashValue">Hash value of source file</param>
        /// <returns>Return Boolean - success or failure.</returns>
        public bool UploadFile(string fileName, byte[] buffer, string fileHashValue)
        {
            return _webService.UploadFile(fileName, buffer, fileHashValue);
        }

        /// <summary>
        /// Delete a file from web service
        /// </summary>
        /// <param name="fileName">File name</param>
        /// <returns>Returns boolean</returns>
        public bool DeleteFile(string fileName)
        {
            return _webService.DeleteFile(fileName);
        }
        
        /// <summary>
        /// Download file from server.
        /// </summary>
        /// <param name="fileName">File name including relative path</param>
        /// <param name="serverFileHash">Hash value of file - used to compare both file</param>
        /// <returns>Returns file data in byte array.</returns>
        public byte[] DownloadFile(string fileName, ref string serverFileHash)
        {
            // serverFileHash is filled in by the service, so callers can compare it with a hash of
            // the returned bytes.
            return _webService.DownloadFile(fileName, ref serverFileHash);
        }

        /// <summary>
        /// Returns list of file names exist in web service
        /// </summary>
        /// <param name="pattern">File search value</param>
        /// <returns>Returns list of file names</returns>
        public string[] GetFileNames(string pattern)
        {
            return _webService.GetFileNames(pattern);
        }

        /// <summary>
        /// Callback method to set certificate validation
        /// </summary>
        /// <param name="sender">Request sending object</param>
        /// <param name="cert">X509 certificate</param>
        /// <param name="chain">X509 chain</param>
        /// <param name="errors">Certificate errors</param>
        /// <returns>Returns true when the certificate has no policy errors</returns>
        public static bool ValidateServerCertificate(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors errors)
        {
            // A certificate is accepted only when SslPolicyErrors is None, so name mismatches and
            // chain errors are rejected.
            return errors == SslPolicyErrors.None;
        }
    }
}
