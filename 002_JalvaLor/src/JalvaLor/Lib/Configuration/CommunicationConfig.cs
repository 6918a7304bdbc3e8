/*
 * Loads communication profiles (FTP, SMTP, SMS, message box, balloon tip, direct copy) from the
 * CommunicationConfig table and turns them into typed IConfig objects. A profile is the set of
 * active rows that share a ConfigType and a ConfigName, with one row per Name/Value setting.
 * GetDbConfigType maps the enum to the type string used in every query, and GetConfigType maps it
 * back. GetConfigSettings fetches a profile's rows, either by name or by picking the most recently
 * modified profile, and hands the table to a per-type builder that copies the recognised names
 * into a config object. Both constructors build the connection, so the query methods can run right
 * after construction.
 */
using System;
using System.Text;
using System.Data;
using System.Collections.Generic;

using JalvaLor.Lib;
using JalvaLor.Lib.Database;

namespace JalvaLor.Lib.Configuration
{
    public class CommunicationConfig
    {
        #region Members

        string _companyCode;

        /// <summary>
        /// Either constructor builds this connection once, and every query in the class runs
        /// through it.
        /// </summary>
        SQLConnection _connection;
        ShoperType _shoperType;

        #endregion

        #region Public Properties

        /// <summary>
        /// True when at least one active SMS row has a non-empty ConfigName, because
        /// GetDefaultProfile returns an empty string when the query finds nothing. Each read runs a
        /// fresh query.
        /// </summary>
        public bool IsSmsConfigured
        {
            get
            {
                if (!string.IsNullOrEmpty(GetDefaultProfile(ConfigType.Sms)))
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Same test as IsSmsConfigured, applied to SMTP rows.
        /// </summary>
        public bool IsSmtpConfigured
        {
            get
            {
                if (!string.IsNullOrEmpty(GetDefaultProfile(ConfigType.Smtp)))
                {
                    return true;
                }
                return false;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Rejects ShoperType.None before anything is built, so a connection is only created for a
        /// concrete type. The connection is then created from that type and built at once.
        /// </summary>
        public CommunicationConfig(ShoperType shoperType, string companyCode)
        {
            if (shoperType == ShoperType.None)
            {
                throw new ConfigException("Shoper Type cannot be NONE.", "shoperType");
            }
            _shoperType = shoperType;

            _companyCode = companyCode;

            _connection = new SQLConnection(shoperType);
            _connection.BuildConnection();
        }

        /// <summary>
        /// Keeps the caller's connection object rather than creating one, and calls BuildConnection
        /// on it before any query runs. A null connection is rejected before any field is set.
        /// </summary>
        public CommunicationConfig(SQLConnection connection, string companyCode)
        {
            if (connection == null)
            {
                throw new ConfigException("SQL Connection cannot be null.", "connection");
            }

            _companyCode = companyCode;

            _connection = connection;
            _connection.BuildConnection();
        }

        #endregion

        /// <summary>
        /// Maps a stored type string back to the enum by exact, case-sensitive match. Any other
        /// string, including null or a lower-case "ftp", gives ConfigType.None.
        /// </summary>
        public ConfigType GetConfigType(string dbConfigType)
        {
            ConfigType configType = ConfigType.None;

            switch (dbConfigType)
            {
                case "FTP":
                    configType = ConfigType.Ftp;
                    break;
                case "HTTP":
                    configType = ConfigType.Http;
                    break;
                case "SMTP":
                    configType = ConfigType.Smtp;
                    break;
                case "SMS":
                    configType = ConfigType.Sms;
                    break;
                case "ONLINE":
                    configType = ConfigType.Online;
                    break;
                case "BALLOONTIP":
                    configType = ConfigType.BalloonTip;
                    break;
                case "MESSAGEBOX":
                    configType = ConfigType.MessageBox;
                    break;
                case "DIRECTCOPY":
                    configType = ConfigType.DirectCopy;
                    break;
            }

            return configType;
        }

        /// <summary>
        /// Inverse of GetConfigType: each listed type gets the upper-case string stored in the
        /// ConfigType column. None, or any value not listed, gives an empty string rather than
        /// null.
        /// </summary>
        public string GetDbConfigType(ConfigType configType)
        {
            string dbConfigType = null;

            switch (configType)
            {
                case ConfigType.Ftp:
                    dbConfigType = "FTP";
                    break;
                case ConfigType.Http:
                    dbConfigType = "HTTP";
                    break;
                case ConfigType.Smtp:
                    dbConfigType = "SMTP";
                    break;
                case ConfigType.Sms:
                    dbConfigType = "SMS";
                    break;
                case ConfigType.Online:
                    dbConfigType = "ONLINE";
                    break;
                case ConfigType.BalloonTip:
                    dbConfigType = "BALLOONTIP";
                    break;
                case ConfigType.MessageBox:
                    dbConfigType = "MESSAGEBOX";
                    break;
                case ConfigType.DirectCopy:
                    dbConfigType = "DIRECTCOPY";
                    break;
                default:
                    dbConfigType = string.Empty;
                    break;
            }

            return dbConfigType;
        }

        #region Members

        /// <summary>
        /// Returns the names of all active profiles of one type, each name once because of
        /// DISTINCT, and an empty array when there are none. None is rejected before any query
        /// runs.
        /// </summary>
        public string[] GetProfileList(ConfigType configType)
        {
            if (configType == ConfigType.None)
            {
                throw new ConfigException("Config Type cannot be None.", "configType");
            }

            // The only value spliced into this query text is one of the fixed literals returned by
            // GetDbConfigType.
            string query = "SELECT DISTINCT ConfigName FROM CommunicationConfig WHERE IsActive = 1 AND " +
                            "ConfigType = '" + GetDbConfigType(configType) + "'";

            List<string> configList = _connection.ExecuteQueryReturnList(query);

            return configList.ToArray();
        }

        /// <summary>
        /// Returns the settings object for one profile. When profile is null or empty, it falls
        /// back to the most recently modified active profile of that type. A type with no builder
        /// case below, such as Http, comes back as null.
        /// </summary>
        public IConfig GetConfigSettings(ConfigType configType, string profile)
        {
            if (configType == ConfigType.None)
            {
                throw new ConfigException("Config Type cannot be None.", "configType");
            }

            IConfig config = null;

            StringBuilder sb = new StringBuilder();

            if (!string.IsNullOrEmpty(profile))
            {
                // XML entities in the name are turned back first, and then each single quote is
                // doubled so the name stays one SQL string literal; for example, a'b becomes a''b.
                profile = XmlProcessor.XmlSpecialFree(profile);

                sb.Append("SELECT * FROM CommunicationConfig WHERE IsActive = 1 AND ConfigType = '");
                sb.Append(GetDbConfigType(configType)).Append("' AND ConfigName = '").Append(profile.Replace("'", "''")).Append("'");
            }
            else
            {
                // The subquery picks the one ConfigName with the latest DateModified, and the
                // outer query then returns every active row with that name. The whole profile
                // comes back, not just the row that was changed last.
                sb.Append("SELECT * FROM CommunicationConfig WHERE IsActive = 1 AND ConfigType = '");
                sb.Append(GetDbConfigType(configType)).Append("' AND ConfigName = (");
                sb.Append("SELECT TOP 1 ConfigName FROM CommunicationConfig WHERE IsActive = 1 AND ConfigType = '");
                sb.Append(GetDbConfigType(configType)).Append("' ORDER BY DateModified DESC)");
            }

            DataTable table = _connection.ExecuteQueryReturnDataTable(sb.ToString());
            // No rows means the named or default profile is missing. In the default case profile
            // is null or empty, so the message starts with the fixed text.
            if (table.Rows.Count == 0)
            {
                throw new LibException(profile + " Communication configuration profile was not found in the system.");
            }

            // Each builder reads only the Name and Value columns of the returned rows.
            switch (configType)
            {
                case ConfigType.Ftp:
                    config = GetFtpConfig(table);
                    break;
                case ConfigType.Smtp:
                    config = GetSmtpConfig(table);
                    break;
                case ConfigType.Sms:
                    config = GetSmsConfig(table);
                    break;
                case ConfigType.Online:
                    config = GetOnlineConfig(table);
                    break;
                case ConfigType.MessageBox:
                    config = GetMessageBoxConfig(table);
                    break;
                case ConfigType.BalloonTip:
                    config = GetBalloonTipConfig(table);
                    break;
                case ConfigType.DirectCopy:
                    config = GetDirectCopyConfig(table);
                    break;
            }

            return config;
        }

        /// <summary>
        /// Returns the name of the most recently modified active profile of the type.
        /// Convert.ToString turns a missing result (null or DBNull) into an empty string, which is
        /// what the two Is...Configured properties test for.
        /// </summary>
        private string GetDefaultProfile(ConfigType configType)
        {
            string query = "SELECT TOP 1 ConfigName FROM CommunicationConfig WHERE IsActive = 1 AND " +
                           "ConfigType = '" + GetDbConfigType(configType) + "' ORDER BY DateModified DESC";

            return Convert.ToString(_connection.ExecuteScalar(query));
        }

        /// <summary>
        /// Copies the known FTP setting names onto an FtpConfig. Unknown names are ignored, and
        /// when a name repeats, the last row's value wins. Port must convert to an int and the
        /// three flags to booleans; otherwise Convert throws and no config is returned.
        /// </summary>
        private IConfig GetFtpConfig(DataTable table)
        {
            FtpConfig config = new FtpConfig();
            foreach (DataRow row in table.Rows)
            {
                string name = Convert.ToString(row["Name"]);
                switch (name)
                {
                    case "Server":
                        config.Server = Convert.ToString(row["Value"]);
                        break;
                    case "Port":
                        config.PortNumber = Convert.ToInt32(row["Value"]);
                        break;
                    case "UserName":
                        config.UserName = Convert.ToString(row["Value"]);
                        break;
                    case "Password":
                        config.Password = Convert.ToString(row["Value"]);
                        break;
                    case "DestinationDir":
                        config.DestinationDirectory = Convert.ToString(row["Value"]);
                        break;
                    case "UsePassive":
                        config.IsPassive = Convert.ToBoolean(row["Value"]);
                        break;
                    case "UseBinary":
                        config.IsBinary = Convert.ToBoolean(row["Value"]);
                        break;
                    case "SecureMode":
                        config.IsSecureMode = Convert.ToBoolean(row["Value"]);
                        break;
                }
            }
            return config;
        }

        /// <summary>
        /// Same pattern as GetFtpConfig, but for SMTP: FromAddress and IsHtml replace the directory
        /// and transfer flags.
        /// </summary>
        private IConfig GetSmtpConfig(DataTable table)
        {
            SmtpConfig config = new SmtpConfig();
            foreach (DataRow row in table.Rows)
            {
                string name = Convert.ToString(row["Name"]);
                switch (name)
                {
                    case "Server":
                        config.Server = Convert.ToString(row["Value"]);
                        break;
                    case "Port":
                        config.PortNumber = Convert.ToInt32(row["Value"]);
                        break;
                    case "UserName":
                        config.UserName = Convert.ToString(row["Value"]);
                        break;
                    case "Password":
                        config.Password = Convert.ToString(row["Value"]);
                        break;
                    case "FromAddress":
                        config.FromAddress = Convert.ToString(row["Value"]);
                        break;
                    case "IsHtml":
                        config.IsBodyHtml = Convert.ToBoolean(row["Value"]);
                        break;
                    case "SecureMode":
                        config.IsSecureMode = Convert.ToBoolean(row["Value"]);
                        break;
                }
            }
            return config;
        }

        /// <summary>
        /// Unlike the other builders, this keeps every row, keyed by Name, so that
        /// SmsConfig.Validate can later turn the rows into URI parts. A Name that appears twice
        /// makes Dictionary.Add throw ArgumentException.
        /// </summary>
        private IConfig GetSmsConfig(DataTable table)
        {
            SmsConfig config = new SmsConfig();

            config.UriElementsDic = new Dictionary<string, string>();

            foreach (DataRow row in table.Rows)
            {
                config.UriElementsDic.Add(Convert.ToString(row["Name"]), Convert.ToString(row["Value"]));
            }
            return config;
        }

        private IConfig GetOnlineConfig(DataTable table)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Only the DestinationDir row is used. Every other row is ignored, and the path stays
        /// unset if that row is missing.
        /// </summary>
        private IConfig GetDirectCopyConfig(DataTable table)
        {
            DirectCopyConfig config = new DirectCopyConfig();
            foreach (DataRow row in table.Rows)
            {
                string name = Convert.ToString(row["Name"]);
                switch (name)
                {
                    case "DestinationDir":
                        config.DestinationPath = Convert.ToString(row["Value"]);
                        break;
                }
            }
            return config;
        }

        /// <summary>
        /// The display-time name must match "Display Time in Sec." exactly, including the spaces
        /// and the trailing period, and its value must convert to an int.
        /// </summary>
        private IConfig GetBalloonTipConfig(DataTable table)
        {
            BalloonTipConfig config = new BalloonTipConfig();
            foreach (DataRow row in table.Rows)
            {
                string name = Convert.ToString(row["Name"]);
                switch (name)
                {
                    case "Title":
                        config.Title = Convert.ToString(row["Value"]);
                        break;
                    case "Icon":
                        config.IconType = Convert.ToString(row["Value"]);
                        break;
                    case "Display Time in Sec.":
                        config.DisplayTime = Convert.ToInt32(row["Value"]);
                        break;
                }
            }
            return config;
        }

        /// <summary>
        /// Reads only Title and Icon and skips all other names.
        /// </summary>
        private IConfig GetMessageBoxConfig(DataTable table)
        {
            MessageBoxConfig config = new MessageBoxConfig();
            foreach (DataRow row in table.Rows)
            {
                string name = Convert.ToString(row["Name"]);
                switch (name)
                {
                    case "Title":
                        config.Title = Convert.ToString(row["Value"]);
                        break;
                    case "Icon":
                        config.IconType = Convert.ToString(row["Value"]);
                        break;
                }
            }
            return config;
        }

        #endregion
    }
}
