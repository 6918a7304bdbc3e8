/*
 * Holds the settings for a Sis connection: server, port, credentials, destination directory and
 * buffer size. Validate is the only member with logic, checking the server name and the port
 * range. Serialize and DeSerialize throw instead of converting, and Type always reports Sis.
 */
#region Using Directives

using System;

#endregion Using Directives

namespace JalvaLor.Lib.Configuration 
{
  /// <summary>
  /// Wraps the Sis Configuration Information 
  /// </summary>
  public class SisConfig : IConfig
  {
    #region Data Members
    private int _bufferSize;
    private string _destinationDirectory;
    private string _server;
    private string _password;
    /// <summary>
    /// This default lets Validate pass when no port is set. A value explicitly set to 0 fails it.
    /// </summary>
    private int _portNumber = 9526;
    private string _userName;
    #endregion Data Members

    #region Public Properties

    public int BufferSize
    {
      get { return _bufferSize; }
      set { _bufferSize = value; }
    }

    public string DestinationDirectory
    {
      get { return _destinationDirectory; }
      set { _destinationDirectory = value; }
    }

    public string Server
    {
      get { return _server; }
      set { _server = value; }
    }

    public string Password
    {
      get { return _password; }
      set { _password = value; }
    }

    public int PortNumber
    {
      get { return _portNumber; }
      set { _portNumber = value; }
    }

    public string UserName
    {
      get { return _userName; }
      set { _userName = value; }
    }

    #endregion Public Properties

    #region IConfig Members

    public ConfigType Type
    {
      get
      {
        return ConfigType.Sis;
      }
    }

    public bool DeSerialize(string xml)
    {
      throw new Exception("The method or operation is not implemented.");
    }

    public string Serialize()
    {
      throw new Exception("The method or operation is not implemented.");
    }

    /// <summary>
    /// Only the server and port are checked. The user name, password and destination directory may
    /// be empty. Example: port 70000 throws "Number must be with in 1-65535."
    /// </summary>
    public bool Validate()
    {
      if (string.IsNullOrEmpty(this.Server))
      {
        throw new ConfigException("Cannot be null or empty.", "Server Name");
      }
      if (this.PortNumber < 1 || this.PortNumber > 65535)
      {
        throw new ConfigException("Number must be with in 1-65535.", "Port Number");
      }

      return true;
    }

    #endregion IConfig Members

  }
}
