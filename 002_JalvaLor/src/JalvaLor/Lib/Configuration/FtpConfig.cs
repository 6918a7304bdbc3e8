using System;
using System.Net;
using System.Xml;

namespace JalvaLor.Lib.Configuration
{
    /// <summary>
    /// Represents ftp configuration, which is used by application to communicate with an FTP server.
    /// </summary>
    public class FtpConfig : IConfig
    {
        /// <summary>
        /// Get ftp configuration type.
        /// </summary>
        public ConfigType Type { get { return ConfigType.Ftp; } }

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
        private int _portNumber = 21;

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
        /// Get or set the directory on the server that files go to.
        /// </summary>
        public string DestinationDirectory
        {
            get { return _destinationDirectory; }
            set { _destinationDirectory = value; }
        }
        private string _destinationDirectory;

        /// <summary>
        /// Get or set passive mode for data connections.
        /// </summary>
        public bool IsPassive
        {
            get { return _isPassive; }
            set { _isPassive = value; }
        }
        private bool _isPassive = true;

        /// <summary>
        /// Get or set binary transfer mode.
        /// </summary>
        public bool IsBinary
        {
            get { return _isBinary; }
            set { _isBinary = value; }
        }
        private bool _isBinary = true;

        /// <summary>
        /// Get or set secured mode (FTP over SSL).
        /// </summary>
        public bool IsSecureMode
        {
            get { return _isSecureMode; }
            set { _isSecureMode = value; }
        }
        private bool _isSecureMode;

        /// <summary>
        /// Get or set transfer buffer size in KB.
        /// </summary>
        public int BufferSize
        {
            get { return _bufferSize; }
            set { _bufferSize = value; }
        }
        private int _bufferSize = 4;

        /// <summary>
        /// Creates new instance of FtpConfig class.
        /// </summary>
        public FtpConfig()
        {
        }

        /// <summary>
        /// Creates new instance of FtpConfig class.
        /// </summary>
        /// <param name="settingsXml">Configuration xml with parameters to initialize the class.</param>
        public FtpConfig(string settingsXml)
        {
            DeSerialize(settingsXml);
        }

        /// <summary>
        /// Converts SETTING xml to FtpConfig object.
        /// </summary>
        /// <param name="settingsXml">SETTING xml.</param>
        /// <returns>Returns true if success otherwise false.</returns>
        public bool DeSerialize(string settingsXml)
        {
            XmlDocument xmlDom = XmlProcessor.CreateXmlDocument(settingsXml);
            if (xmlDom != null)
            {
                string value = string.Empty;
                int intValue = 0;

                XmlProcessor.GetNodeValue(xmlDom.SelectSingleNode(@"//SETTING/SERVER"), ref value);
                _server = value;
                XmlProcessor.GetNodeValue(xmlDom.SelectSingleNode(@"//SETTING/PORT"), ref intValue);
                if (intValue > 0)
                {
                    _portNumber = intValue;
                }
                XmlProcessor.GetNodeValue(xmlDom.SelectSingleNode(@"//SETTING/USERNAME"), ref value);
                _userName = XmlProcessor.XmlSpecialFree(value);
                XmlProcessor.GetNodeValue(xmlDom.SelectSingleNode(@"//SETTING/PASSWORD"), ref value);
                _password = XmlProcessor.XmlSpecialFree(value);
                XmlProcessor.GetNodeValue(xmlDom.SelectSingleNode(@"//SETTING/DESTINATIONDIR"), ref value);
                _destinationDirectory = XmlProcessor.XmlSpecialFree(value);
                XmlProcessor.GetNodeValue(xmlDom.SelectSingleNode(@"//SETTING/ISPASSIVE"), ref _isPassive);
                XmlProcessor.GetNodeValue(xmlDom.SelectSingleNode(@"//SETTING/ISBINARY"), ref _isBinary);
                XmlProcessor.GetNodeValue(xmlDom.SelectSingleNode(@"//SETTING/ISSECUREMODE"), ref _isSecureMode);
                XmlProcessor.GetNodeValue(xmlDom.SelectSingleNode(@"//SETTING/BUFFERSIZE"), ref _bufferSize);
            }
            return true;
        }

        /// <summary>
        /// Converts FtpConfig object to xml data.
        /// </summary>
        /// <returns>Returns xml string.</returns>
        public string Serialize()
        {
            StringXmlDocument xmlDoc = new StringXmlDocument();
            xmlDoc.OpenNode("SETTING");
            xmlDoc.CreateSingleNode("SERVER", _server);
            xmlDoc.CreateSingleNode("PORT", _portNumber);
            xmlDoc.CreateSingleNode("USERNAME", _userName);
            xmlDoc.CreateSingleNode("PASSWORD", _password);
            xmlDoc.CreateSingleNode("DESTINATIONDIR", _destinationDirectory);
            xmlDoc.CreateSingleNode("ISPASSIVE", _isPassive);
            xmlDoc.CreateSingleNode("ISBINARY", _isBinary);
            xmlDoc.CreateSingleNode("ISSECUREMODE", _isSecureMode);
            xmlDoc.CreateSingleNode("BUFFERSIZE", _bufferSize);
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
        /// Creates an ftp request for the uri with the credentials and modes of the configuration.
        /// </summary>
        public static FtpWebRequest GetFtpRequest(FtpConfig config, string uri)
        {
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(uri);
            request.Credentials = new NetworkCredential(config.UserName, config.Password);
            request.UsePassive = config.IsPassive;
            request.UseBinary = config.IsBinary;
            request.EnableSsl = config.IsSecureMode;
            return request;
        }
    }
}
