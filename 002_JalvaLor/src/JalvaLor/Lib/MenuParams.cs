using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.IO;

namespace JalvaLor.Lib
{
    /// <summary>
    /// Represents class holds command line params
    /// </summary>
    public class MenuParams
    {
        /// <summary>
        /// Holds one database's settings, taken from the same position in each '#'-separated launch
        /// field.
        /// </summary>
        struct MultiDbDtls
        {
            public string MuDBDbpath;
            public string MuDBDbname;
            public string MuDBDbPwd;
            public string MuDBDbType;
            public string MuDBProvider;
            public string MuDBServer;
            public string MuDBUsername;
            public long MuDVATrue;
            public long MuDVAFalse;
            public string MuDConString;
        };
        /// <summary>
        /// Fixed at five slots. Slot 0 is the application database, 1 is security and 2 is
        /// secondary. Launch fields that list more than five databases make ExtractParams throw.
        /// </summary>
        MultiDbDtls[] multiDBDtls = new MultiDbDtls[5];
        #region Class Members

        string _applicationPath;
        string _companyCode;
        string _companyName;
        string _sqlServerName;
        string _databasename;
        string _sqlUserName;
        string _sqlPassword;
        string _dbpath;
        string _dbType;
        string _inFolderPath;
        string _outFolderPath;
        string _provider;
        string _shareFolderPath;
        string _sessionId;
        string _userid;
        string _userPassword;
        string _pgmOption;
        bool _isWindowsAuthenticate;
        ShoperType _shoperType;
        string _schema;
        string _commandLine;
        List<string> _paramsCollection;

        #endregion

        #region Properties

        /// <summary>
        /// Gets application path
        /// </summary>
        public string ApplicationPath
        {
            get { return _applicationPath; }
        }

        /// <summary>
        /// Gets company code
        /// </summary>
        public string CompanyCode
        {
            get { return _companyCode; }
        }

        /// <summary>
        /// Gets company name
        /// </summary>
        public string CompanyName
        {
            get { return _companyName; }
        }

        /// <summary>
        /// Gets sqlServer name
        /// </summary>
        public string SqlServerName
        {
            get { return _sqlServerName; }
        }

        /// <summary>
        /// Gets database name
        /// </summary>
        public string DatabaseName
        {
            get { return _databasename; }
        }

        /// <summary>
        /// Gets username of sql were to access the database
        /// </summary>
        public string SqlUserName
        {
            get { return _sqlUserName; }
        }

        /// <summary>
        /// Gets password to access sql database
        /// </summary>
        public string SqlPassword
        {
            get { return _sqlPassword; }
        }

        /// <summary>
        /// Gets the provider value
        /// </summary>
        public string Provider
        {
            get { return _provider; }
        }

        /// <summary>
        /// Gets the Access database path
        /// </summary>
        public string Dbpath
        {
            get { return _dbpath; }
        }
        /// <summary>
        /// Gets the Access database type
        /// </summary>
        public string DbType
        {
            get { return _dbType; }
        }

        /// <summary>
        /// Gets the share folder path 
        /// </summary>
        public string ShareFolderPath
        {
            get { return _shareFolderPath; }
        }

        /// <summary>
        /// Gets the folder path from Tally share which points the input folder
        /// </summary>
        public string InFolderPath
        {
            get { return _inFolderPath; }
        }

        /// <summary>
        /// Gets boolean value whether to use sql windows authentication or not
        /// </summary>
        public bool IsWindowsAuthenticate
        {
            get { return _isWindowsAuthenticate; }
        }

        /// <summary>
        /// Gets the folder path from Tally share which points the output folder
        /// </summary>
        public string OutFolderPath
        {
            get { return _outFolderPath; }
        }

        /// <summary>
        /// Gets the program option number with which Shoper Sales was invoked
        /// </summary>
        public int PgmOption
        {
            // Converts on every read. The default "-1" gives -1, and a non-numeric launch value
            // throws FormatException here.
            get { return Convert.ToInt32(_pgmOption); }
        }

        /// <summary>
        /// Gets the schema value of Access database
        /// </summary>
        public string Schema
        {
            get { return _schema; }
        }

        /// <summary>
        /// Gets the user session id given by tally
        /// </summary>
        public string SessionId
        {
            get { return _sessionId; }
        }

        /// <summary>
        /// Gets shoper type either sql or access
        /// </summary>
        public ShoperType ShoperType
        {
            get { return _shoperType; }
        }

        /// <summary>
        /// Gets user id of shoper 
        /// </summary>
        public string UserID
        {
            get { return _userid; }
        }

        /// <summary>
        /// Gets or sets - user password of shoper
        /// </summary>
        public string UserPassword
        {
            get { return _userPassword; }
            set { _userPassword = value; }
        }

        public string CommandLine
        {
            get { return _commandLine; }
        }

        /// <summary>
        /// Gets the application database name
        /// </summary>
        public string ApplicationDbName
        {
            get { return multiDBDtls[0].MuDBDbname; }
        }

        /// <summary>
        /// Gets the Security database name
        /// </summary>
        public string SecurityDbName
        {
            get { return multiDBDtls[1].MuDBDbname; }
        }

        /// <summary>
        /// Gets the Secondary database name
        /// </summary>
        public string SecondaryDbName
        {
            get { return multiDBDtls[2].MuDBDbname; }
        }

        /// <summary>
        /// Gets the application connection string (SQL server only)
        /// </summary>
        public string ApplicationDbConnectionString
        {
            get { return multiDBDtls[0].MuDConString; }
        }

        /// <summary>
        /// Gets the security database connection string (SQL server only)
        /// </summary>
        public string SecurityDbConnectionString
        {
            get { return multiDBDtls[1].MuDConString; }
        }

        /// <summary>
        /// Gets the secondary database connection string (SQL sever only)
        /// </summary>
        public string SecondaryDbConnectionString
        {
            get { return multiDBDtls[2].MuDConString; }
        }

        #endregion

        /// <summary>
        /// Parse parameters from command line and provides base to work with all
        /// parameters
        /// </summary>
        public MenuParams()
        {
            _paramsCollection = new List<string>();
            // The default stays in place whenever parsing returns early or fails.
            _pgmOption = "-1";
            // get the name of the executable as well as the full path to that file
            // if shoper is loaded directly from exe, the params must from environment
            // not from tally's call.
            try
            {
                // Splits the executable path at its last directory separator. For example,
                // "C:\App\Run.exe" gives fileName "Run.exe" and _applicationPath "C:\App\", which
                // keeps its trailing separator.
                string fileName = Application.ExecutablePath.Substring(Application.ExecutablePath.LastIndexOf(Path.DirectorySeparatorChar) + 1,
                    Application.ExecutablePath.Length - Application.ExecutablePath.LastIndexOf(Path.DirectorySeparatorChar) - 1);
                _applicationPath = Application.ExecutablePath.Substring(0,
                    Application.ExecutablePath.Length - fileName.Length);
                string envCommand = Environment.CommandLine;
                if (envCommand.Contains(fileName))
                {
                    // Drops everything before the executable name, such as a leading quote or
                    // folder path, so the parameters that follow can be found.
                    envCommand = envCommand.Substring(envCommand.IndexOf(fileName));
                }
                // if command line length more than 254 characters, this method called
                if (envCommand.Contains("%^%REFERENCEFILE"))
                {
                    // Characters 2 to 7 of the executable name build the reference file name. A
                    // name shorter than eight characters throws, and the catch below then leaves
                    // every field at its default.
                    fileName = fileName.Substring(2, 6);
                    string fileText;
                    string path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Tally\Shoper9\TR" + fileName + ".TMP";
                    StreamReader sreader = new StreamReader(path);
                    fileText = sreader.ReadToEnd();
                    long checkSum;
                    long calCheckSum = 0;
                    // Assumes the file holds at least eleven characters; a shorter file throws
                    // here.
                    if (fileText.Substring(1, 10) == "/VATESTING")
                    {
                        // A test file holds the parameters as plain text after the marker.
                        ExtractParams(fileText.Substring(11));
                        sreader.Close();
                        sreader.Dispose();
                    }
                    else
                    {
                        StringBuilder decodedParams = new StringBuilder();
                        // The last two bytes of the file are left out of both the decoding and the
                        // checksum.
                        int len = (int)sreader.BaseStream.Length - 2;
                        sreader.Close();
                        sreader.Dispose();
                        byte charASCII;
                        char decodedChar;
                        System.IO.FileStream fs = new System.IO.FileStream(path, System.IO.FileMode.Open);
                        byte[] bin;
                        // The first 15 characters hold the expected checksum as a number padded
                        // with blanks.
                        string value = fileText.Substring(0, 15);
                        value = value.Trim();
                        checkSum = Convert.ToInt64(value);
                        bin = new byte[len];
                        fs.Read(bin, 0, len);
                        // From byte 15 on, each byte has 12 subtracted to give a character. The
                        // checksum adds each raw byte times its position minus 14. For example,
                        // bytes 80 and 90 at positions 15 and 16 give 80*1 + 90*2 = 260.
                        for (int i = 15; i < len; i++)
                        {
                            charASCII = (byte)((byte)bin.GetValue(i) - 12);
                            decodedChar = Convert.ToChar(charASCII);
                            decodedParams.Append(decodedChar);
                            calCheckSum = calCheckSum + Convert.ToInt64(bin.GetValue(i)) * (i - 14);
                        }
                        fs.Close();
                        fs.Dispose();
                        // Parameters are extracted only when the sums match; otherwise all fields
                        // keep their defaults without any error.
                        if (checkSum == calCheckSum)
                        {
                            ExtractParams(decodedParams.ToString());
                        }
                    }
                }
                else
                {
                    envCommand = envCommand.Replace(_applicationPath, "");
                    // Keeps the text from the first space onward. With no space, IndexOf returns
                    // -1 and Substring throws, so the catch leaves the defaults in place.
                    envCommand = envCommand.Substring(envCommand.IndexOf(" "));

                    if (!string.IsNullOrEmpty(envCommand.Trim()))
                    {
                        ExtractParams(envCommand);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Extract value for each parameter and will be assigned to a class variable.
        /// </summary>
        /// <param name="paramString">Command line string</param>
        private void ExtractParams(string paramString)
        {
            int i = 0;
            if (!string.IsNullOrEmpty(paramString))
            {
                string[] allDBNAME, allDBPATH, allDBPASS, allDBTYPE, allDBPROVIDER, allSERVERNAME, allUSERNAME;
                string[] commandArray, userSessionArray;
                string productString;
                commandArray = paramString.Split(',');
                _commandLine = paramString;
                _paramsCollection.AddRange(commandArray);

                // Fewer than 15 comma fields stops parsing, but _commandLine and _paramsCollection
                // have already been filled by then.
                if (_paramsCollection.Count < 15)
                    return;

                // The first field is "user;session"; the session part is optional, and quotes are
                // stripped only from the user id.
                userSessionArray = commandArray[i++].Split(';');
                _userid = userSessionArray[0].Trim().Replace("\"", "");
                if (userSessionArray.Length > 1)
                {
                    _sessionId = userSessionArray[1];
                }
                _userPassword = commandArray[i];
                _companyCode = commandArray[++i];
                _companyName = commandArray[++i];
                _databasename = commandArray[++i];
                // Multi-valued fields are '#'-separated lists lined up by position. The number of
                // names in the database-name field sets how many slots are filled.
                allDBNAME = _databasename.Split('#');
                _dbpath = commandArray[++i];
                allDBPATH = _dbpath.Split('#');
                _sqlPassword = commandArray[++i];
                allDBPASS = _sqlPassword.Split('#');
                _pgmOption = commandArray[++i];
                _provider = commandArray[++i];
                allDBPROVIDER = _provider.Split('#');
                _dbType = commandArray[++i];
                allDBTYPE = _dbType.Split('#');
                _sqlServerName = commandArray[++i];
                allSERVERNAME = _sqlServerName.Split('#');
                _sqlUserName = commandArray[++i];
                allUSERNAME = _sqlUserName.Split('#');
                _shareFolderPath = commandArray[++i];
                _inFolderPath = commandArray[++i];
                _outFolderPath = commandArray[++i];

                //remove first 15 params
                _paramsCollection.RemoveRange(0, 15);

                // windows authentication
                if (ExtractValue("^", "WINDOWSAUTH") == "YYYYY")
                {
                    _isWindowsAuthenticate = true;
                }

                // "1" selects SQL Server. Any other non-empty value selects Access, and a missing
                // key leaves the enum's default.
                productString = ExtractValue("^", "PRD");
                if (!string.IsNullOrEmpty(productString))
                {
                    _shoperType = productString == "1" ? ShoperType.SQLServer
                        : ShoperType.Access;
                }

                _schema = ExtractValue("~", "SCHEMA");


                // Every other '#' list needs at least as many entries as the database-name list,
                // or indexing throws and parsing stops partway.
                for (i = 0; i < allDBNAME.Length; i++)
                {
                    multiDBDtls[i].MuDBDbpath = allDBPATH[i];
                    multiDBDtls[i].MuDBDbname = allDBNAME[i];
                    multiDBDtls[i].MuDBDbPwd = allDBPASS[i];
                    multiDBDtls[i].MuDBDbType = allDBTYPE[i];
                    multiDBDtls[i].MuDBProvider = allDBPROVIDER[i];
                    multiDBDtls[i].MuDBServer = allSERVERNAME[i];
                    multiDBDtls[i].MuDBUsername = allUSERNAME[i];
                    // Value of VAS Flag - True or False
                    if (multiDBDtls[i].MuDBDbType == "VSPSQL2K")
                    {
                        multiDBDtls[i].MuDVATrue = 1;
                        multiDBDtls[i].MuDVAFalse = 0;
                        multiDBDtls[i].MuDConString = "Provider=" + multiDBDtls[i].MuDBProvider + ";SERVER=" + multiDBDtls[i].MuDBServer + ";UID=" + multiDBDtls[i].MuDBUsername + ";PWD=" + multiDBDtls[i].MuDBDbPwd + ";DATABASE=" + multiDBDtls[i].MuDBDbname;
                        // The OLE DB string built on the previous line is replaced, so only this
                        // SQL connection string is kept. It depends on _isWindowsAuthenticate,
                        // which is therefore set before this loop.
                        multiDBDtls[i].MuDConString = SQLConnection.GetConnectionString(multiDBDtls[i].MuDBServer, multiDBDtls[i].MuDBDbname, multiDBDtls[i].MuDBUsername, multiDBDtls[i].MuDBDbPwd, _isWindowsAuthenticate, "");
                    }
                    else
                    {
                        multiDBDtls[i].MuDVATrue = 1;
                        multiDBDtls[i].MuDVAFalse = 0;
                        // For Access, the stored name becomes the full file path (folder + "\" +
                        // name), and ApplicationDbName and the others return that path.
                        multiDBDtls[i].MuDBDbname = multiDBDtls[i].MuDBDbpath + "\\" + multiDBDtls[i].MuDBDbname;
                        multiDBDtls[i].MuDConString = "Provider=" + multiDBDtls[i].MuDBProvider + ";Data Source=" + multiDBDtls[i].MuDBDbname + ";Jet OLEDB:Database Password=" + multiDBDtls[i].MuDBDbPwd + ";";
                    }
                }
                // The single-value properties are reset to the first database's values, so they no
                // longer show the raw '#' lists.
                _databasename = multiDBDtls[0].MuDBDbname;
                _dbpath = multiDBDtls[0].MuDBDbpath;
                _sqlPassword = multiDBDtls[0].MuDBDbPwd;
                _provider = multiDBDtls[0].MuDBProvider;
                _dbType = multiDBDtls[0].MuDBDbType;
                _sqlServerName = multiDBDtls[0].MuDBServer;
                _sqlUserName = multiDBDtls[0].MuDBUsername;
            }
        }

        /// <summary>
        /// Extract value against key by split from symbol specified. This logic 
        /// requires most of args must have unique symbol and key value
        /// </summary>
        /// <param name="symbol">Symbol to split the value from/till key</param>
        /// <param name="key">Key name to find</param>
        /// <returns>Returns extracted value of key</returns>
        private string ExtractValue(string symbol, string key)
        {
            string extractedValue = null;
            foreach (string param in _paramsCollection)
            {
                // The key is matched anywhere inside a field, and the first field that contains it
                // wins. For example, "^PRD:1^" with symbol "^" and key "PRD" gives "1".
                string keySearch = symbol + key + ":";
                string tParam = param.Trim();
                if (tParam.Contains(keySearch))
                {
                    int startIndex = tParam.IndexOf(keySearch) + keySearch.Length;
                    // A closing symbol must follow the value. Without one, IndexOf returns -1, the
                    // length goes negative and Substring throws.
                    extractedValue = tParam.Substring(startIndex,
                        tParam.IndexOf(symbol, startIndex) - startIndex);
                    break;
                }
            }

            return extractedValue;
        }
    }
}
