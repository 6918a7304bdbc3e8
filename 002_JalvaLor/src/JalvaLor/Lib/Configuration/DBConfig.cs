/*
 * Holds the settings for a database connection and checks them before use. The checks depend on
 * which provider is set. Type always reports Database, while Serialize and DeSerialize throw
 * instead of converting. All other members only store and return values.
 */
#region Using Directives

using System;

#endregion Using Directives

namespace JalvaLor.Lib.Configuration 
{
  /// <summary>
  /// Wraps the Database Configuration Information 
  /// for BackUp , Restore other DB Applications
  /// </summary>
  public class DBConfig : IConfig
  {
    #region Data Members
    private string _connectionString;
    private string _databaseName;
    private bool _overWrite;
    private string _password;
    private string _serverName;
    private string _userName;
    /// <summary>
    /// Nullable so that "no provider chosen" can be told apart from any real provider; Validate
    /// tests this before anything else.
    /// </summary>
    private DBProvider? _dbProvider;
    #endregion Data Members

    #region Public Properties

    public string ConnectionString
    {
      get { return _connectionString; }
      set { _connectionString = value; }
    }

    public string DatabaseName
    {
      get { return _databaseName; }
      set { _databaseName = value; }
    }

    public DBProvider? DbProvider {
      get { return _dbProvider; }
      set { _dbProvider = value; }
    }

    public bool OverWrite
    {
      get { return _overWrite; }
      set { _overWrite = value; }
    }

    public string Password
    {
      get { return _password; }
      set { _password = value; }
    }

    public string ServerName
    {
      get { return _serverName; }
      set { _serverName = value; }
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
        return ConfigType.Database;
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
    /// Returns true or throws ConfigException on the first missing field, and it never returns
    /// false. MSSQL needs a server name and a database name, and OLEDB needs a connection string.
    /// Any other provider value passes without field checks. Example: MSSQL with server "a" and an
    /// empty database name throws for "Database Name".
    /// </summary>
    public bool Validate()
    {
      if (!_dbProvider.HasValue) {
        throw new ConfigException("Cannot be null or empty.", "Db Provider");
      }
      switch (_dbProvider.Value) {
        case DBProvider.MSSQL:
          if (string.IsNullOrEmpty(_serverName)) {
            throw new ConfigException("Cannot be null or empty.", "Server Name");
          }
          if (string.IsNullOrEmpty(_databaseName)) {
            throw new ConfigException("Cannot be null or empty.", "Database Name");
          }
          break;
        case DBProvider.OLEDB:
          if (string.IsNullOrEmpty(_connectionString)) {
            throw new ConfigException("Cannot be null or empty.", "Connection String");
          }
          break;
        default:
          break;
      }

      return true;
    }

    #endregion IConfig Members

  }
}
