using System;
using System.Xml;

namespace JalvaLor.Lib.Configuration
{
    /// <summary>
    /// Represents smtp configuration, which is used by application to send mails.
    /// </summary>
    public class SmtpConfig : IConfig
    {
        /// <summary>
        /// Get smtp configuration type.
        /// </summary>
        public ConfigType Type { get { return ConfigType.Smtp; } }

        /// <summary>
        /// Get or set ipaddress or name of the mail server.
        /// </summary>
        public string Server
        {
            get { return _server; }
            set { _server = value; }
        }
        private string _server;

        /// <summary>
        /// Get or set port number of the mail server.
        /// </summary>
        public int PortNumber
        {
            get { return _portNumber; }
            set { _portNumber = value; }
        }
        private int _portNumber = 25;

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
        /// Get or set sender address.
        /// </summary>
        public string FromAddress
        {
            get { return _fromAddress; }
            set { _fromAddress = value; }
        }
        private string _fromAddress;

        /// <summary>
        /// Get or set recipient addresses, separated by commas.
        /// </summary>
        public string ToAddress
        {
            get { return _toAddress; }
            set { _toAddress = value; }
        }
        private string _toAddress;

        /// <summary>
        /// Get or set copy addresses, separated by commas.
        /// </summary>
        public string CcAddress
        {
            get { return _ccAddress; }
            set { _ccAddress = value; }
        }
        private string _ccAddress;

        /// <summary>
        /// Get or set blind copy addresses, separated by commas.
        /// </summary>
        public string BccAddress
        {
            get { return _bccAddress; }
            set { _bccAddress = value; }
        }
        private string _bccAddress;

        /// <summary>
        /// Get or set subject of the mail.
        /// </summary>
        public string Subject
        {
            get { return _subject; }
            set { _subject = value; }
        }
        private string _subject;

        /// <summary>
        /// Get or set body of the mail.
        /// </summary>
        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }
        private string _message;

        /// <summary>
        /// Get or set whether the body is html.
        /// </summary>
        public bool IsBodyHtml
        {
            get { return _isBodyHtml; }
            set { _isBodyHtml = value; }
        }
        private bool _isBodyHtml;

        /// <summary>
        /// Get or set secured mode (SSL).
        /// </summary>
        public bool IsSecureMode
        {
            get { return _isSecureMode; }
            set { _isSecureMode = value; }
        }
        private bool _isSecureMode;

        /// <summary>
        /// Converts SETTING xml to SmtpConfig object.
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
                _server = XmlProcessor.XmlSpecialFree(value);
                XmlProcessor.GetNodeValue(xmlDom.SelectSingleNode(@"//SETTING/PORT"), ref intValue);
                if (intValue > 0)
                {
                    _portNumber = intValue;
                }
                XmlProcessor.GetNodeValue(xmlDom.SelectSingleNode(@"//SETTING/USERNAME"), ref value);
                _userName = XmlProcessor.XmlSpecialFree(value);
                XmlProcessor.GetNodeValue(xmlDom.SelectSingleNode(@"//SETTING/PASSWORD"), ref value);
                _password = XmlProcessor.XmlSpecialFree(value);
                XmlProcessor.GetNodeValue(xmlDom.SelectSingleNode(@"//SETTING/FROMADDRESS"), ref value);
                _fromAddress = XmlProcessor.XmlSpecialFree(value);
                XmlProcessor.GetNodeValue(xmlDom.SelectSingleNode(@"//SETTING/TOADDRESS"), ref value);
                _toAddress = XmlProcessor.XmlSpecialFree(value);
                XmlProcessor.GetNodeValue(xmlDom.SelectSingleNode(@"//SETTING/CCADDRESS"), ref value);
                _ccAddress = XmlProcessor.XmlSpecialFree(value);
                XmlProcessor.GetNodeValue(xmlDom.SelectSingleNode(@"//SETTING/BCCADDRESS"), ref value);
                _bccAddress = XmlProcessor.XmlSpecialFree(value);
                XmlProcessor.GetNodeValue(xmlDom.SelectSingleNode(@"//SETTING/SUBJECT"), ref value);
                _subject = XmlProcessor.XmlSpecialFree(value);
                XmlProcessor.GetNodeValue(xmlDom.SelectSingleNode(@"//SETTING/MESSAGE"), ref value);
                _message = XmlProcessor.XmlSpecialFree(value);
                XmlProcessor.GetNodeValue(xmlDom.SelectSingleNode(@"//SETTING/ISBODYHTML"), ref _isBodyHtml);
                XmlProcessor.GetNodeValue(xmlDom.SelectSingleNode(@"//SETTING/ISSECUREMODE"), ref _isSecureMode);
            }
            return true;
        }

        /// <summary>
        /// Converts SmtpConfig object to xml data.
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
            xmlDoc.CreateSingleNode("FROMADDRESS", _fromAddress);
            xmlDoc.CreateSingleNode("TOADDRESS", _toAddress);
            xmlDoc.CreateSingleNode("CCADDRESS", _ccAddress);
            xmlDoc.CreateSingleNode("BCCADDRESS", _bccAddress);
            xmlDoc.CreateSingleNode("SUBJECT", _subject);
            xmlDoc.CreateSingleNode("MESSAGE", _message);
            xmlDoc.CreateSingleNode("ISBODYHTML", _isBodyHtml);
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
            if (string.IsNullOrEmpty(Server))
            {
                throw new ConfigException("Cannot be null or empty.", "Server Name");
            }
            if (PortNumber < 1 || PortNumber > 65535)
            {
                throw new ConfigException("Number must be with in 1-65535.", "Port Number");
            }
            if (string.IsNullOrEmpty(FromAddress))
            {
                throw new ConfigException("Cannot be null or empty.", "From Address");
            }
            if (string.IsNullOrEmpty(ToAddress))
            {
                throw new ConfigException("Cannot be null or empty.", "To Address");
            }
            string wrongMailId = null;
            foreach (string list in new string[] { FromAddress, ToAddress, CcAddress, BccAddress })
            {
                if (!string.IsNullOrEmpty(list) && !LibFunction.ValidateMailIds(list, ref wrongMailId))
                {
                    throw new ConfigException("Invalid mail address " + wrongMailId + ".", "Mail Address");
                }
            }
            return true;
        }
    }
}
