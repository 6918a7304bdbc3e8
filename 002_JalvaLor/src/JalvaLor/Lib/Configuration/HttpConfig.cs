using System;
using System.Net;
using System.Xml;

namespace JalvaLor.Lib.Configuration
{
    /// <summary>
    /// Represents http configuration, which is used by application to over communicate with WEB.
    /// </summary>
    public class HttpConfig : IConfig
    {
        /// <summary>
        /// Get http configuration type.
        /// </summary>
        public ConfigType Type { get { return ConfigType.Http; } }

        /// <summary>
        /// Get or set ipaddress or name of the remote server.
        /// </summary>
        public string Server
        {
            get { return _server; }
            set { _server = value; }
        }
        private string _server;

        /// <summary>
        /// Get or set port number of the remote server.
        /// </summary>
        public int PortNumber
        {
            get { return _portNumber; }
            set { _portNumber = value; }
        }
        private int _portNumber = 80;

        /// <summary>
        /// Get or set user name.
        /// </summary>
        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }
        private string _userName;

        /// <summary>
        /// Get or set password.
        /// </summary>
        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }
        private string _password;

        /// <summary>
        /// Get or set secured mode for credential passing.
        /// </summary>
        public bool IsSecureMode
        {
            get { return _isSecureMode; }
            set { _isSecureMode = value; }
        }
        private bool _isSecureMode;

        /// <summary>
        /// Get or set proxy uri.
        /// </summary>
        public string ProxyUri
        {
            get { return _proxyUri; }
            set { _proxyUri = value; }
        }
        private string _proxyUri;

        /// <summary>
        /// Creates new instance of HttpConfig class.
        /// </summary>
        public HttpConfig()
        {
        }

        /// <summary>
        /// Creates new instance of HttpConfig class.
        /// </summary>
        /// <param name="settingsXml">Configuration xml with parameters to initialize the class.</param>
        /// <see cref="JalvaLor.Lib.Configuration.HttpConfig.DeSerialize"/>
        public HttpConfig(string settingsXml)
        {
            DeSerialize(settingsXml);
        }

        /// <summary>
        /// Converts SETTINGS xml to HttpConfig object.
        /// </summary>
        /// <param name="settingsXml">SETTINGS xml.</param>
        /// <returns>Returns true if success otherwise false.</returns>
        public bool DeSerialize(string settingsXml)
        {
            // A null or empty settings string yields a null document, so every field keeps its
            // current value and the method still returns true.
            XmlDocument xmlDom = XmlProcessor.CreateXmlDocument(settingsXml);
            if (xmlDom != null)
            {
                string value = string.Empty;
                int intValue = 0;
                bool boolValue = false;

                // The same value variable is reused for every node; GetNodeValue resets it to
                // empty when a node is missing, so absent elements clear the field rather than
                // carry over the previous one.
                XmlProcessor.GetNodeValue(xmlDom.SelectSingleNode(@"//SETTING/SERVER"), ref value);
                _server = value;
                XmlProcessor.GetNodeValue(xmlDom.SelectSingleNode(@"//SETTING/PORT"), ref intValue);
                // Zero or a missing PORT element keeps the current port, which is 80 on a new
                // instance; a negative value is also ignored here.
                if (intValue > 0)
                {
                    _portNumber = intValue;
                }
                XmlProcessor.GetNodeValue(xmlDom.SelectSingleNode(@"//SETTING/USERNAME"), ref value);
                // User name and password are unescaped here but written back as-is by Serialize,
                // so a round trip only keeps them equal if StringXmlDocument escapes the same
                // entities.
                _userName = XmlProcessor.XmlSpecialFree(value);
                XmlProcessor.GetNodeValue(xmlDom.SelectSingleNode(@"//SETTING/PASSWORD"), ref value);
                _password = XmlProcessor.XmlSpecialFree(value);
                XmlProcessor.GetNodeValue(xmlDom.SelectSingleNode(@"//SETTING/PROXYURI"), ref value);
                _proxyUri = value;
                // An empty ISSECUREMODE leaves boolValue false, so a missing element turns secure
                // mode off.
                XmlProcessor.GetNodeValue(xmlDom.SelectSingleNode(@"//SETTING/ISSECUREMODE"), ref boolValue);
                _isSecureMode = boolValue;
            }
            return true;
        }

        /// <summary>
        /// Converts HttpConfig object to xml data.
        /// </summary>
        /// <returns>Returns xml string if success otherwise empty string.</returns>
        public string Serialize()
        {
            StringXmlDocument xmlDoc = new StringXmlDocument();
            xmlDoc.OpenNode("SETTING");
            xmlDoc.CreateSingleNode("SERVER", _server);
            xmlDoc.CreateSingleNode("PORT", _portNumber);
            xmlDoc.CreateSingleNode("USERNAME", _userName);
            xmlDoc.CreateSingleNode("PASSWORD", _password);
            xmlDoc.CreateSingleNode("PROXYURI", _proxyUri);
            xmlDoc.CreateSingleNode("ISSECUREMODE", _isSecureMode);
            xmlDoc.CloseNode();
            return xmlDoc.ToString();
        }

        /// <summary>
        /// Validate properties configuration.
        /// </summary>
        /// <returns>Return true if success, otherwise throws an exception.</returns>
        /// <exception cref="JalvaLor.Lib.Configuration.ConfigException">If validation fails.</exception> 
        public bool Validate()
        {
            // Only Server and PortNumber are checked; user name, password and proxy may be empty.
            if (string.IsNullOrEmpty(Server))
            {
                throw new ConfigException("Cannot be null or empty.", "Server Name");
            }
            if (PortNumber < 1 || PortNumber > 65535)
            {
                throw new ConfigException("Number must be with in 1-65535.", "Port Number");
            }
            return true;
        }

        /// <summary>
        /// Helps to encode special symbols which is not preferred in http.
        /// </summary>
        /// <param name="value">String to encode.</param>
        /// <returns>Returns encoded string.</returns>
        /// <see cref="JalvaLor.Lib.Configuration.HttpConfig.HttpDecode"/>
        public static string HttpEncode(string value)
        {
            // The percent sign must be replaced first, otherwise the percent signs introduced by
            // later replacements would be encoded again, for example "&" would become "%2526".
            if (value.Contains("%"))
            {
                value = value.Replace("%", "%25");
            }
            if (value.Contains("&"))
            {
                value = value.Replace("&", "%26");
            }
            if (value.Contains("+"))
            {
                value = value.Replace("+", "%2B");
            }
            if (value.Contains("#"))
            {
                value = value.Replace("#", "%23");
            }
            if (value.Contains("="))
            {
                value = value.Replace("=", "%3D");
            }
            if (value.Contains("^"))
            {
                value = value.Replace("^", "%5E");
            }
            if (value.Contains("~"))
            {
                value = value.Replace("~", "%7E");
            }
            if (value.Contains(" "))
            {
                value = value.Replace(" ", "%20");
            }
            return value;
        }

        /// <summary>
        /// Helps to decode value.
        /// </summary>
        /// <param name="value">String to decode.</param>
        /// <returns>Returns decoded string.</returns>
        public static string HttpDecode(string value)
        {
            // Percent is decoded last, so an encoded "%2526" becomes "%26" and stays so; this makes
            // HttpDecode the inverse of HttpEncode.
            if (value.Contains("%26"))
            {
                value = value.Replace("%26", "&");
            }
            if (value.Contains("%2B"))
            {
                value = value.Replace("%2B", "+");
            }
            if (value.Contains("%23"))
            {
                value = value.Replace("%23", "#");
            }
            if (value.Contains("%3D"))
            {
                value = value.Replace("%3D", "=");
            }
            if (value.Contains("%5E"))
            {
                value = value.Replace("%5E", "^");
            }
            if (value.Contains("%7E"))
            {
                value = value.Replace("%7E", "~");
            }
            if (value.Contains("%20"))
            {
                value = value.Replace("%20", " ");
            }
            if (value.Contains("%25"))
            {
                value = value.Replace("%25", "%");
            }
            return value;
        }

        /// <summary>
        /// Returns true only for a 200 response; redirects that end in 200 count, while any other
        /// status, a malformed uri or a network failure all yield false because every exception is
        /// swallowed.
        /// </summary>
        public static bool HttpPing(string uri)
        {
            try
            {
                HttpWebRequest httpReq = (HttpWebRequest)HttpWebRequest.Create(uri);
                using (HttpWebResponse httpRes = (HttpWebResponse)httpReq.GetResponse())
                {
                    if (httpRes.StatusCode == HttpStatusCode.OK)
                    {
                        return true;
                    }
                }
            }
            catch
            {
            }
            return false;
        }
    }
}
