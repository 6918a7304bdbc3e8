/*
 * Holds the SIS server settings as plain get/set properties with no validation. SISManager fills
 * it from the Code/Value rows of the SISSysParam table, mapping codes to properties, e.g. SISName
 * to Server, SISPort to Port, TruncLogSize to LogTruncateSize, ThrdIdleTime to ThreadThresholdTime
 * and DBCmdTimeOut to CommandTimeOut; any setting without a row keeps its field's default of null,
 * 0 or false.
 */
using System;

namespace JalvaLor.Lib
{
    public class SISParams
    {
        #region private variables

        /// <summary>
        /// The archive, check and ping intervals are unsigned, so a negative stored value fails to
        /// convert when loaded instead of being kept.
        /// </summary>
        private uint _archiveInterval;
        private uint _checkInterval;
        private int _commandTimeOut;
        private int _jcMaxThreads;
        private int _jcMinThreads;
        private int _jcNetworkSleepTime;
        private int _jcSleepTime;

        private string _tempPath;
        private string _logFilePath;
        private int _logTruncateSize;
        /// <summary>
        /// Kept as the stored text; nothing here parses it into a time.
        /// </summary>
        private string _patchCheckTime;
        private string _persistPath;
        private uint _pingInterval;
        /// <summary>
        /// RequestServer accepts only 1 to 65535, so the default of 0 makes every request and ping
        /// fail.
        /// </summary>
        private int _port;
        private double _scriptVersion;
        /// <summary>
        /// Combined with Port into SisUri and every request URI; a null or empty value makes
        /// RequestServer throw.
        /// </summary>
        private string _server;
        /// <summary>
        /// Names the Windows service that SISManager queries, starts and stops through
        /// ServiceController.
        /// </summary>
        private string _serviceName;
        private String _vpnLink;
        private String _vpnClient;
        /// <summary>
        /// Loaded from the EnableCheckInterval row with Convert.ToBoolean.
        /// </summary>
        private bool _enableCheckInterval;
        private int _threadThresholdTime;


        #endregion

        #region public properties

        public uint ArchiveInterval
        {
            get { return _archiveInterval; }
            set { _archiveInterval = value; }
        }

        public uint CheckInterval
        {
            get { return _checkInterval; }
            set { _checkInterval = value; }
        }

        public bool EnableCheckInterval
        {
            get { return _enableCheckInterval; }
            set { _enableCheckInterval = value; }
        }

        public int CommandTimeOut
        {
            get { return _commandTimeOut; }
            set { _commandTimeOut = value; }
        }

        public int JcMaxThreads
        {
            get { return _jcMaxThreads; }
            set { _jcMaxThreads = value; }
        }

        public int JcMinThreads
        {
            get { return _jcMinThreads; }
            set { _jcMinThreads = value; }
        }

        public int JcNetworkSleepTime
        {
            get { return _jcNetworkSleepTime; }
            set { _jcNetworkSleepTime = value; }
        }

        public int JcSleepTime
        {
            get { return _jcSleepTime; }
            set { _jcSleepTime = value; }
        }

        public String TempPath
        {
            get { return _tempPath; }
            set { _tempPath = value; }
        }

        public string LogFilePath
        {
            get { return _logFilePath; }
            set { _logFilePath = value; }
        }

        public Int32 LogTruncateSize
        {
            get { return _logTruncateSize; }
            set { _logTruncateSize = value; }
        }

        public String PatchCheckTime
        {
            get { return this._patchCheckTime; }
            set { this._patchCheckTime = value; }
        }

        public String PersistPath
        {
            get { return this._persistPath; }
            set { this._persistPath = value; }
        }

        public uint PingInterval
        {
            get { return _pingInterval; }
            set { _pingInterval = value; }
        }

        public Int32 Port
        {
            get { return _port; }
            set { _port = value; }
        }

        public Double ScriptVersion
        {
            get { return this._scriptVersion; }
            set { this._scriptVersion = value; }
        }

        public string Server
        {
            get { return _server; }
            set { _server = value; }
        }

        public string ServiceName
        {
            get { return this._serviceName; }
            set { this._serviceName = value; }
        }

        public String VpnLink
        {
            get { return this._vpnLink; }
            set { this._vpnLink = value; }
        }

        public String VpnClient
        {
            get { return this._vpnClient; }
            set { this._vpnClient = value; }
        }

        public int ThreadThresholdTime
        {
            get { return _threadThresholdTime; }
            set { _threadThresholdTime = value; }
        }
        #endregion

    }
}
