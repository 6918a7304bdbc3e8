// The web methods of the web-service stand-in (see Host.cs), in the SOAP namespace and with the
// parameter names of the proxy IntegrationServiceWse. Files live in the storage folder given on the
// command line; the users and the extension map are plain files in App_Data.
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Configuration;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Linq;
using JalvaLor.Lib.Cryptography;

namespace WebServiceStandIn
{
    [WebService(Namespace = "http://tempuri.org/")]
    public class IntegrationService : WebService
    {
        private const string Wsse = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
        private const string Wsu = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";
        private static readonly Dictionary<string, string> Sessions = new Dictionary<string, string>();
        private static readonly Dictionary<string, DataTable> Cache = new Dictionary<string, DataTable>();

        public SoapUnknownHeader[] Unknown;

        [WebMethod, SoapHeader("Unknown")]
        public string Ping()
        {
            Authenticate(false);
            return "ShoperWebService is running";
        }

        [WebMethod, SoapHeader("Unknown")]
        public long GetMaxRequestLength()
        {
            Authenticate(true);
            return ((HttpRuntimeSection)WebConfigurationManager.GetSection("system.web/httpRuntime")).MaxRequestLength * 1024L;
        }

        [WebMethod, SoapHeader("Unknown")]
        public bool UploadFile(string fileName, byte[] buffer, string fileHash)
        {
            Authenticate(true);
            string path = Stored(fileName);
            File.WriteAllBytes(path, buffer);
            if (HashCompute.GetMD5Hash(path) == fileHash)
                return true;
            File.Delete(path);
            return false;
        }

        [WebMethod, SoapHeader("Unknown")]
        public byte[] DownloadFile(string fileName, ref string fileHash)
        {
            Authenticate(true);
            fileHash = HashCompute.GetMD5Hash(Stored(fileName));
            return File.ReadAllBytes(Stored(fileName));
        }

        [WebMethod, SoapHeader("Unknown")]
        public bool DeleteFile(string fileName)
        {
            Authenticate(true);
            if (!File.Exists(Stored(fileName)))
                return false;
            File.Delete(Stored(fileName));
            return true;
        }

        [WebMethod, SoapHeader("Unknown")]
        public string[] GetFileNames(string pattern)
        {
            Authenticate(true);
            Regex match = new Regex("^" + Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase);
            return Directory.GetFiles(Stored("")).Select(Path.GetFileName).Where(name => match.IsMatch(name)).OrderBy(name => name).ToArray();
        }

        [WebMethod, SoapHeader("Unknown")]
        public string ExecuteExtension(string companyCode, string programId, string parameter)
        {
            Authenticate(true);
            string[] command = File.ReadAllLines(Data("extensions.txt")).Select(line => line.Split(new[] { ' ' }, 3))
                .FirstOrDefault(entry => entry[0] == programId);
            if (command == null)
                throw new SoapException("Unknown program id: " + programId, SoapException.ClientFaultCode);
            ProcessStartInfo start = new ProcessStartInfo(command[1], (command.Length > 2 ? command[2] + " " : "") + parameter);
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            using (Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        /// <summary>
        /// Marks the WS-Security header as understood and, when asked, checks its UsernameToken:
        /// the digest must be Base64(SHA1(nonce + created + password)) with the password of the
        /// users file. A call without a token is let through.
        /// </summary>
        private void Authenticate(bool check)
        {
            foreach (SoapUnknownHeader header in Unknown ?? new SoapUnknownHeader[0])
            {
                header.DidUnderstand = true;
                XmlElement token = header.Element.LocalName == "Security" ? header.Element["UsernameToken", Wsse] : null;
                if (!check || token == null)
                    continue;
                string[] user = File.ReadAllLines(Data("users.txt")).Select(line => line.Split(new[] { ' ' }, 2))
                    .FirstOrDefault(entry => entry.Length == 2 && entry[0] == token["Username", Wsse].InnerText);
                byte[] nonce = Convert.FromBase64String(token["Nonce", Wsse].InnerText);
                byte[] digest = new SHA1Managed().ComputeHash(nonce.Concat(Encoding.UTF8.GetBytes(
                    token["Created", Wsu].InnerText + (user == null ? "" : user[1]))).ToArray());
                if (user == null || Convert.ToBase64String(digest) != token["Password", Wsse].InnerText)
                    throw new SoapException("The security token could not be authenticated.", SoapException.ClientFaultCode);
            }
        }

        private static string Stored(string fileName)
        {
            return Path.Combine((string)AppDomain.CurrentDomain.GetData("storage"), Path.GetFileName(fileName));
        }

        private static string Data(string fileName)
        {
            return Path.Combine(HttpRuntime.AppDomainAppPath, "App_Data", fileName);
        }
    }
}
