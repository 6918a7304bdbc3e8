/*
 * Loads the SQL connection and install settings of the HO or POS module for this machine, first
 * from a KEY=value settings file under the common application data folder and, when that file is
 * missing or unreadable, from the local machine registry. Each instance picks its file and
 * registry key by its module type and fills its read-only fields once, in the constructor. The
 * static constructor builds one instance of each type to set the shared installed flags and
 * swallows any failure, so a machine with neither source reports both flags false. Update rewrites
 * one key in the same file but does not reload the fields.
 */
#region Using directives

using System;
using System.Windows.Forms;
using System.IO;
using JalvaLor.Lib.Cryptography;
using System.Diagnostics;

#endregion

namespace JalvaLor.Lib
{
    /// <summary>
    /// Process related data of shoper.
    /// </summary>
    public class ShoperParams
    {
        #region Member variables

        /// <summary>
        /// Full paths of the HO and POS settings files, set once in the static constructor and
        /// shared by every instance.
        /// </summary>
        private static readonly string HODATFILEPATH; 
        private static readonly string POSDATFILEPATH;

        /// <summary>
        /// Set only by the static constructor; each stays false unless probing its module succeeds.
        /// </summary>
        private static bool _isHOInstalled;
        private static bool _isPOSInstalled;        
        /// <summary>
        /// Set only from a SQLWINDOWSAUTH line in the file; stays false when the values come from
        /// the registry.
        /// </summary>
        private bool _isWindowsAuthenticate;
        private string _securityDBName;
        /// <summary>
        /// Stays 0 until a SETUPTYPE line is read; the registry path never sets it.
        /// </summary>
        private int _setupType;
        private string _shoperAppPath;
        private string _shoperSharePath;
        private ShoperType _shoperType;
        private string _sqlPassword;
        private string _sqlServerName;
        private string _sqlUserName;

        #endregion

        static ShoperParams()
        {
            // The paths must be assigned before the probes below, because each probe's constructor
            // reads them.
            string appDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            HODATFILEPATH = appDataFolder + @"\Tally\Shoper9\ShoperHOSystem.DAT";
            POSDATFILEPATH = appDataFolder + @"\Tally\Shoper9\ShoperPOSSystem.DAT";

            try
            {
                // Any exception from the probe leaves the flag false. This includes the
                // LibException thrown when neither the file nor the registry key exists, and a
                // FormatException from a bad value.
                ShoperParams shoperParams = new ShoperParams(ShoperType.HO);
                if (shoperParams.SetupType == 1)
                {
                    _isHOInstalled = true;
                }
            }
            catch { }

            try
            {
                ShoperParams shoperParams = new ShoperParams(ShoperType.POS);
                // Every setup type but 1 (HO only) counts as POS installed: 2 (POS), 3 (Combo),
                // and 0 when the file has no SETUPTYPE line.
                if (shoperParams.SetupType != 1)
                {
                    _isPOSInstalled = true;
                }
            }
            catch { }
        }

        #region Public properties

        /// <summary>
        /// HO is installed even in a client machine.
        /// </summary>
        public static bool IsHoInstalled
        {
            get { return _isHOInstalled; }
        }

        /// <summary>
        /// POS or Combo installed in the machine.
        /// </summary>
        public static bool IsPosInstalled
        {
            get { return _isPOSInstalled; }
        }

        /// <summary>
        /// Current system's SQL authentication mode.
        /// True for Windows authentication, false for SQL authentication.
        /// </summary>
        public bool IsWindowsAuthenticate
        {
            get { return _isWindowsAuthenticate; }
        }

        /// <summary>
        /// Security database name.
        /// </summary>
        public string SecurityDBName
        {
            get { return _securityDBName; }
        }

        /// <summary>
        /// Current setup type of the system.
        /// 1 - HO, 2 - POS, 3 - Combo
        /// </summary>
        public int SetupType
        {
            get { return _setupType; }
        }

        /// <summary>
        /// Full installed path of Shoper.
        /// </summary>
        public string ShoperAppPath
        {
            get { return _shoperAppPath; }
        }

        /// <summary>
        /// Registered server share path in the system.
        /// </summary>
        public string ShoperSharePath
        {
            get { return _shoperSharePath; }
        }

        /// <summary>
        /// Current shoper module type.
        /// </summary>
        public ShoperType ShoperType
        {
            get { return _shoperType; }
        }

        /// <summary>
        /// Registered SQL server password in the system.
        /// </summary>
        public string SQLPassword
        {
            get { return _sqlPassword; }
        }

        /// <summary>
        /// Registered SQL server name in the system.
        /// </summary>
        public string SQLServerName
        {
            get { return _sqlServerName; }
        }

        /// <summary>
        /// Registered SQL server user name in the system.
        /// </summary>
        public string SQLUserName
        {
            get { return _sqlUserName; }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// ShoperParams class parameterized constructor.
        /// </summary>
        /// <param name="shoperType">Shoper system module type name.</param>
        public ShoperParams(ShoperType shoperType)
        {
            Initialize(shoperType);
        }

        /// <summary>
        /// Rewrites KEY=value in the settings file for this module type. Every line that starts
        /// with the key is replaced. Returns false if
        /// there is no file or if LibException is thrown. Other exceptions reach the caller.
        /// </summary>
        public bool Update(string key, string value, bool addIfnotFound)
        {
            // Chooses the file the same way ReadDATFile does; a type other than HO or POS leaves
            // it null, so the method returns false.
            string filePath = null;

            if (_shoperType == ShoperType.POS)
            {
                filePath = POSDATFILEPATH;
            }
            else if (_shoperType == ShoperType.HO)
            {
                filePath = HODATFILEPATH;
            }

            if (!String.IsNullOrEmpty(filePath) && File.Exists(filePath))
            {
                try
                {
                    string[] lines = IOFunction.ReadAllLines(filePath, false);
                    // Keys are upper-cased but lines are compared as written, so a lower-case key
                    // in the file does not match. Only a line that starts with the key is its line.
                    key = key.ToUpper() + "=";
                    bool isReplaced = false;

                    // Example: key 'serverid' becomes 'SERVERID=', so a line 'SERVERID=OLD'
                    // becomes 'SERVERID=' plus the new value, while 'SERVERIDX=1' is left alone.
                    for (int i = 0; i < lines.Length; i++)
                    {
                        if (lines[i].StartsWith(key))
                        {
                            lines[i] = key + value;
                            isReplaced = true;
                        }
                    }

                    if (!isReplaced)
                    {
                        if (addIfnotFound)
                        {
                            Array.Resize(ref lines, lines.Length + 1);
                            lines[lines.Length - 1] = key + value;
                        }
                    }

                    // The file is rewritten even when no line matched and nothing was appended.
                    IOFunction.WriteAllLines(filePath, true, lines);
                    return true;
                }
                catch (LibException)
                {
                }
            }

            return false;
        }

        /// <summary>
        /// Returns an open key for the module under the local machine hive, or null when neither
        /// the native nor the WOW64 path exists; the caller must close it.
        /// </summary>
        private Microsoft.Win32.RegistryKey GetShoperKey()
        {
            string key = @"SOFTWARE\Shoper\";

            if (_shoperType == ShoperType.HO)
            {
                key += "ENTERPRISE";
            }
            else if (_shoperType == ShoperType.POS)
            {
                key += "POS";
            }

            Microsoft.Win32.RegistryKey retVal = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(key);
            if (retVal == null)
            {
                // Retried under the path that 64-bit Windows uses for 32-bit registry entries.
                key = @"SOFTWARE\Wow6432Node\Shoper\";

                if (_shoperType == ShoperType.HO)
                {
                    key += "ENTERPRISE";
                }
                else if (_shoperType == ShoperType.POS)
                {
                    key += "POS";
                }

                retVal = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(key);
            }
            return retVal;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// The file wins when it exists and reads without a LibException; only otherwise is the
        /// registry used, and ReadRegistry throws when that is absent too.
        /// </summary>
        private void Initialize(ShoperType shoperType)
        {
            _shoperType = shoperType;
            if (!ReadDATFile())
            {
                ReadRegistry();
            }
        }

        /// <summary>
        /// Returns true whenever the file was read, even if it held none of the known keys.
        /// </summary>
        private bool ReadDATFile()
        {
            string filePath = null;

            if (_shoperType == ShoperType.POS)
            {
                filePath = POSDATFILEPATH;
            }
            else if (_shoperType == ShoperType.HO)
            {
                filePath = HODATFILEPATH;
            }

            if (!String.IsNullOrEmpty(filePath) && File.Exists(filePath))
            {
                try
                {
                    string[] lines = IOFunction.ReadAllLines(filePath, false);

                    foreach (string line in lines)
                    {
                        char[] delimiter = { '=' };
                        // Empty pieces are dropped, so 'KEY=' gives one part and a value
                        // containing '=' gives three; both kinds of line are skipped.
                        string[] parts = line.Split(delimiter,
                            StringSplitOptions.RemoveEmptyEntries);

                        if (parts.Length == 2)
                        {
                            parts[0] = parts[0].Trim().ToUpper();
                            // Keys match case-insensitively after trimming; values keep their
                            // case.
                            parts[1] = parts[1].Trim();

                            switch (parts[0])
                            {
                                case "SHOPERAPPPATH":
                                    _shoperAppPath = IOFunction.ResolvePath(
                                        IOFunction.ResolveNetworkPath(parts[1]));
                                    break;
                                case "DBSHAREPATH":
                                    _shoperSharePath = IOFunction.ResolvePath(
                                        IOFunction.ResolveNetworkPath(parts[1]));
                                    break;
                                case "SERVERID":
                                    _sqlServerName = parts[1];
                                    break;
                                case "USER-INF2":
                                    _sqlUserName = parts[1];
                                    break;
                                case "PASSWORD":
                                    _sqlPassword = ShoperType3Algorithm.Decrypt(parts[1]);
                                    break;
                                case "SQLWINDOWSAUTH":
                                    // A value of only spaces survives the split and trims to
                                    // empty, so it is skipped here. Any other value that is not
                                    // true or false in some letter case makes Convert.ToBoolean
                                    // throw a FormatException, which escapes the catch below.
                                    if (String.IsNullOrEmpty(parts[1])) { break; }
                                    _isWindowsAuthenticate = Convert.ToBoolean(parts[1]);
                                    break;
                                case "VASEC-DB":
                                    _securityDBName = parts[1];
                                    break;
                                case "SETUPTYPE":
                                    // A non-numeric value throws a FormatException that is not
                                    // caught here, so construction fails.
                                    _setupType = Convert.ToInt32(parts[1]);
                                    break;
                            }
                        }
                    }

                    return true;
                }
                catch (LibException)
                {
                }
            }

            return false;
        }

        private void ReadRegistry()
        {
            try
            {
                // Opening the key can raise the permission exceptions caught below; both are
                // rewrapped as LibException.
                Microsoft.Win32.RegistryKey regKey = GetShoperKey();

                if (regKey != null)
                {
                    ReadValues(regKey);
                    regKey.Close();
                }
                else
                {
                    // Thrown when neither source exists, so construction fails instead of leaving
                    // an empty instance.
                    throw new LibException("The shoper " + _shoperType + " system entries (DAT file or Registry) is not found.");
                }
            }
            catch (System.Security.SecurityException se)
            {
                throw new LibException("The user does not have the permissions"
                    + " required to read the registry.", se);
            }
            catch (UnauthorizedAccessException ue)
            {
                throw new LibException("The user does not have the permissions"
                    + " required to read the registry.", ue);
            }
        }

        private void ReadValues(Microsoft.Win32.RegistryKey shoperKey)
        {
            // Convert.ToString turns a missing value into an empty string, so absent names give
            // empty strings, not null. SETUPTYPE, DBSHAREPATH and SQLWINDOWSAUTH are not read
            // here, so those fields keep 0, null and false.
            _shoperAppPath = Convert.ToString(shoperKey.GetValue("SHOPERAPPPATH"));

            _sqlServerName = Convert.ToString(shoperKey.GetValue("SERVERID"));
            _securityDBName = Convert.ToString(shoperKey.GetValue("VASEC-DB"));
            // The user is read from USER-INF1 here, while the file path reads USER-INF2.
            string user = Convert.ToString(shoperKey.GetValue("USER-INF1"));

            if (!String.IsNullOrEmpty(user))
            {
                char[] userDelimiter = { ';' };
                string[] userParts = user.Split(userDelimiter,
                    StringSplitOptions.RemoveEmptyEntries);

                // Only a value that splits into exactly two non-empty parts is reduced to its
                // trimmed second part, as 'a;sa' to 'sa'; any other value is kept whole.
                if (userParts.Length == 2)
                {
                    user = userParts[1].Trim();
                }
            }

            _sqlUserName = user;
            // Stored as read from the registry, with no Decrypt call, unlike the file path.
            _sqlPassword = Convert.ToString(shoperKey.GetValue("PASSWORD"));
        }

        #endregion
    }
}
