using System;
using System.Xml;

namespace JalvaLor.Lib.Configuration
{
    /// <summary>
    /// Represents direct copy configuration: files are copied to a folder.
    /// </summary>
    public class DirectCopyConfig : IConfig
    {
        /// <summary>
        /// Get direct copy configuration type.
        /// </summary>
        public ConfigType Type { get { return ConfigType.DirectCopy; } }

        /// <summary>
        /// Get or set the folder that files are copied to.
        /// </summary>
        public string DestinationPath
        {
            get { return _destinationPath; }
            set { _destinationPath = value; }
        }
        private string _destinationPath;

        /// <summary>
        /// Converts SETTING xml to DirectCopyConfig object.
        /// </summary>
        public bool DeSerialize(string settingsXml)
        {
            XmlDocument xmlDom = XmlProcessor.CreateXmlDocument(settingsXml);
            if (xmlDom != null)
            {
                string value = string.Empty;
                XmlProcessor.GetNodeValue(xmlDom.SelectSingleNode(@"//SETTING/DESTINATIONPATH"), ref value);
                _destinationPath = XmlProcessor.XmlSpecialFree(value);
            }
            return true;
        }

        /// <summary>
        /// Converts DirectCopyConfig object to xml data.
        /// </summary>
        public string Serialize()
        {
            StringXmlDocument xmlDoc = new StringXmlDocument();
            xmlDoc.OpenNode("SETTING");
            xmlDoc.CreateSingleNode("DESTINATIONPATH", _destinationPath);
            xmlDoc.CloseNode();
            return xmlDoc.ToString();
        }

        /// <summary>
        /// Validate properties configuration.
        /// </summary>
        /// <exception cref="JalvaLor.Lib.Configuration.ConfigException">If validation fails.</exception>
        public bool Validate()
        {
            if (string.IsNullOrEmpty(DestinationPath))
            {
                throw new ConfigException("Cannot be null or empty.", "Destination Path");
            }
            return true;
        }
    }
}
