/*
 * Holds the settings for reaching a sync server: the server address, the credentials, an optional
 * proxy and a secure-mode flag. They are read from and written to a SETTING XML block. The XML
 * constructor fills the fields through DeSerialize, which also makes the address scheme match the
 * secure flag. Validate requires the address, user name and password. OnlinePing builds a
 * SyncHandler from these same values and reports whether the server answered.
 */
#region Using Directives

using System;
using System.Xml;
using ShoperSync;

#endregion Using Directives

namespace JalvaLor.Lib.Configuration 
{
  /// <summary>
  /// Provides information for online sync configuration.
  /// </summary>
  public class OnlineConfig : IConfig
  {
    #region Data Members
    /// <summary>
    /// DeSerialize does not read BufferSize and Serialize does not write it, so it does not survive
    /// an XML round trip.
    /// </summary>
    private int _bufferSize;
    private bool _isSecureMode;
    private string _serverUri;
    private string _password;
    private string _userName;
    private string _proxyUri;
    #endregion Data Members

    #region Constructor Methods

    public OnlineConfig()
    {
    }

    /// <summary>
    /// DeSerialize's result is ignored. If the XML has no usable SERVERURI, the object keeps its
    /// default field values and no error is raised.
    /// </summary>
    public OnlineConfig(string settingsXml)
    {
      DeSerialize(settingsXml);
    }

    #endregion Constructor Methods

    #region Public Properties

    public int BufferSize
    {
      get { return _bufferSize; }
      set { _bufferSize = value; }
    }

    public bool IsSecureMode
    {
      get { return _isSecureMode; }
      set { _isSecureMode = value; }
    }

    public string ServerUri
    {
      get { return _serverUri; }
      set { _serverUri = value; }
    }

    public string Password
    {
      get { return _password; }
      set { _password = value; }
    }

    public string UserName
    {
      get { return _userName; }
      set { _userName = value; }
    }

    public string ProxyUri {
      get { return _proxyUri; }
      set { _proxyUri = value; }
    }

    #endregion Public Properties

    #region IConfig Members

    public ConfigType Type
    {
      get
      {
        return ConfigType.Online;
      }
    }

    /// <summary>
    /// Always returns true. When SERVERURI is missing or empty, no field is changed. Otherwise the
    /// user name, password and proxy are read before the server address is settled.
    /// </summary>
    public bool DeSerialize(string settingsXml)
    {
      XmlDocument xmlDoc = XmlProcessor.CreateXmlDocument(settingsXml);
      if (xmlDoc != null)
      {
        string strVal = string.Empty;
        XmlProcessor.GetNodeValue(xmlDoc.SelectSingleNode("//SETTING/SERVERURI"), ref strVal);
        if (!string.IsNullOrEmpty(strVal)) // server uri is compulsory field
        {
          // Only the server address is trimmed. The user name and password pass through
          // XmlSpecialFree, and the proxy is stored as read.
          string serverUri = strVal.Trim();
          bool isSecureMode = false;
          // The same strVal is reused for every read; a node that is absent sets it to empty.
          XmlProcessor.GetNodeValue(xmlDoc.SelectSingleNode("//SETTING/USERNAME"), ref strVal);
          this._userName = XmlProcessor.XmlSpecialFree(strVal);
          XmlProcessor.GetNodeValue(xmlDoc.SelectSingleNode("//SETTING/PASSWORD"), ref strVal);
          this._password = XmlProcessor.XmlSpecialFree(strVal);
          XmlProcessor.GetNodeValue(xmlDoc.SelectSingleNode("//SETTING/PROXYURI"), ref strVal);
          this._proxyUri = strVal;
          XmlProcessor.GetNodeValue(xmlDoc.SelectSingleNode("//SETTING/ISSECUREMODE"), ref isSecureMode);
          this._isSecureMode = isSecureMode;
          if (isSecureMode) {
            if (serverUri.StartsWith("http://")) {
              serverUri = serverUri.Replace("http://", "https://");
            }
          } else {
            if (serverUri.StartsWith("https://")) {
              serverUri = serverUri.Replace("https://", "http://");
            }
          }
          if (!serverUri.StartsWith("http://") && !serverUri.StartsWith("https://")) {
            string preString = isSecureMode ? "https://" : "http://";
            serverUri = serverUri.Insert(0, preString);
          }
          this._serverUri = serverUri;
        }
      }

      return true;
    }

    /// <summary>
    /// Writes the same five nodes, with the same names, that DeSerialize reads back under
    /// //SETTING.
    /// </summary>
    public string Serialize()
    {
      StringXmlDocument sxml = new StringXmlDocument();
      sxml.OpenNode("SETTING");
      sxml.CreateSingleNode("SERVERURI", this._serverUri);
      sxml.CreateSingleNode("USERNAME", this._userName);
      sxml.CreateSingleNode("PASSWORD", this._password);
      sxml.CreateSingleNode("PROXYURI", this._proxyUri);
      sxml.CreateSingleNode("ISSECUREMODE", this._isSecureMode);
      sxml.CloseNode();

      return sxml.ToString();
    }

    /// <summary>
    /// Checks the public properties in order and throws on the first empty one. ProxyUri is
    /// optional and is not checked.
    /// </summary>
    public bool Validate()
    {
      if (string.IsNullOrEmpty(this.ServerUri))
      {
        throw new ConfigException("Cannot be null or empty.", "Server URI");
      }
      if (string.IsNullOrEmpty(this.UserName))
      {
        throw new ConfigException("Cannot be null or empty", "User Name");
      }
      if (string.IsNullOrEmpty(this.Password))
      {
        throw new ConfigException("Cannot be null or empty", "Password");
      }

      return true;
    }
    #endregion IConfig Members

    #region Public Methods

    /// <summary>
    /// Returns false on any exception, so a bad URI, a failed connection and a refused login all
    /// look the same to the caller. The check logs in with the user name and password from the
    /// settings.
    /// </summary>
    public static bool OnlinePing(OnlineConfig settings)
    {
      try
      {
        // ProxyUri is passed as stored, even when it is empty or null.
        SyncHandler syncHandler = new SyncHandler(settings.ServerUri, settings.UserName, settings.Password, settings.ProxyUri);
        return syncHandler.Ping();
      }
      catch
      {
      }
      
      return false;
    }

    #endregion Public Methods
  }
}
