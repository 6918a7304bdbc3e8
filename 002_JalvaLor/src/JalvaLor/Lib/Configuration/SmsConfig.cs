/*
 * Holds the settings for sending one SMS over HTTP and builds the request URI. The profile rows
 * loaded by CommunicationConfig go into UriElementsDic. The caller sets MobileNumber and Message
 * and then calls Validate, which rebuilds Uri from the dictionary and may set ProxyUri.
 * DeSerialize fills Uri, ProxyUri and Message from a SETTING XML document instead.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

using JalvaLor.Lib.Cryptography;

namespace JalvaLor.Lib.Configuration
{
    public class SmsConfig : IConfig
    {

        #region Members

        #region Private
        string _uri;      
        string _mobileNumber;
        string _message;
        string _proxyUri;
        /// <summary>
        /// Name/value pairs from the profile. A few reserved keys steer how the URI is built, and
        /// every other pair becomes a query parameter.
        /// </summary>
        Dictionary<string, string> _uriElementsDic;
        #endregion

        #region Public
        public string Uri
        {
            set { _uri = value; }
            get { return _uri; }
        }

        public string MobileNumber
        {
            get { return _mobileNumber; }
            set { _mobileNumber = value; }
        }

        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                _message = value;
            }
        }

        public string ProxyUri
        {
            get { return _proxyUri; }
            set { _proxyUri = value; }
        }

        public Dictionary<string, string> UriElementsDic
        {
            get { return _uriElementsDic; }
            set { _uriElementsDic = value; }
        }

        #endregion

        #endregion

        #region Constructors
        public SmsConfig(){ }

        public SmsConfig(string settingsXml)
        {
            DeSerialize(settingsXml);
        }
        
        #endregion

        #region IConfig Members

        public ConfigType Type
        {
            get
            {
                return ConfigType.Sms;
            }
        }

        /// <summary>
        /// Reads URI and MESSAGE from CDATA sections and PROXYURI as node text, all under SETTING,
        /// and turns XML entities in the message back. It returns true even when no document is
        /// produced, and in that case the fields keep their previous values.
        /// </summary>
        public bool DeSerialize(string settingsXml)
        {
            XmlDocument document = XmlProcessor.CreateXmlDocument(settingsXml);
            if (document != null)
            {
                string value = string.Empty;

                XmlProcessor.GetCDataSection(document.SelectSingleNode("//SETTING/URI"), ref value);
                _uri = value;

                XmlProcessor.GetNodeValue(document.SelectSingleNode("//SETTING/PROXYURI"), ref value);
                _proxyUri = value;

                XmlProcessor.GetCDataSection(document.SelectSingleNode("//SETTING/MESSAGE"), ref value);
                _message = XmlProcessor.XmlSpecialFree(value);                
            }

            return true;
        }

        public string Serialize()
        {
            return string.Empty;
        }

        /// <summary>
        /// Rebuilds _uri only when the dictionary has entries; otherwise Uri keeps its previous
        /// value. It works on a copy, so each reserved key can be removed once handled without
        /// changing UriElementsDic. It always returns true. Set MobileNumber and Message before
        /// calling it.
        /// </summary>
        public bool Validate()
        {
            if (_uriElementsDic != null && _uriElementsDic.Count > 0)
            {
                string elementValue;
                StringBuilder sb = new StringBuilder();
                Dictionary<string, string> uriElementsDic = new Dictionary<string, string>(_uriElementsDic);

                if (uriElementsDic.TryGetValue("Provider Uri", out elementValue) && !string.IsNullOrEmpty(elementValue))
                {
                    if (!elementValue.StartsWith("http://", StringComparison.InvariantCultureIgnoreCase) && !elementValue.StartsWith("https://", StringComparison.InvariantCultureIgnoreCase))
                    {
                        sb.Append("http://");
                    }

                    sb.Append(elementValue).Append("?");

                    uriElementsDic.Remove("Provider Uri");
                }

                if (uriElementsDic.TryGetValue("Proxy Uri", out elementValue))
                {
                    if (!string.IsNullOrEmpty(elementValue))
                    {
                        if (!elementValue.StartsWith("http://", StringComparison.InvariantCultureIgnoreCase) && !elementValue.StartsWith("https://", StringComparison.InvariantCultureIgnoreCase))
                        {
                            elementValue = "http://" + elementValue;
                        }

                        _proxyUri = elementValue;
                    }

                    uriElementsDic.Remove("Proxy Uri");
                }

                // The recipient parameter has no leading "&", so it sits right after the "?". If
                // there is a Message Tag but no Recipient Tag, the query starts with "?&".
                if (uriElementsDic.TryGetValue("Recipient Tag", out elementValue) && !string.IsNullOrEmpty(elementValue))
                {
                    sb.Append(elementValue).Append("=").Append(HttpConfig.HttpEncode(_mobileNumber));

                    uriElementsDic.Remove("Recipient Tag");
                }

                if (uriElementsDic.TryGetValue("Message Tag", out elementValue) && !string.IsNullOrEmpty(elementValue))
                {
                    sb.Append("&").Append(elementValue).Append("=").Append(HttpConfig.HttpEncode(_message));

                    uriElementsDic.Remove("Message Tag");
                }

                foreach (KeyValuePair<string, string> item in uriElementsDic)
                {
                    sb.Append("&").Append(item.Key).Append("=").Append(item.Value);
                }

                _uri = sb.ToString();
            }

            return true;
        }

        #endregion
    }
}
