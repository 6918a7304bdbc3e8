/*
 * Drives a server called SIS through three channels: a SQLConnection that, during construction,
 * reads the server's settings from the SISSysParam table into a SISParams instance and later polls
 * job status; HTTP POST requests carrying XML built with StringXmlDocument; and the Windows
 * service controller, for querying, starting and stopping the service named in those settings. The
 * settings are read once, in the constructor, and every request, ping and service call depends on
 * them, so a manager built while the database was unreachable has a null server and port 0, and
 * its requests fail with a LibException. Command, update, job and web-extension calls share one
 * pattern: build an XML request, post it, parse the reply and throw when its STATUS signals
 * failure. ExecuteJob then polls SISJobList until the job reaches a final state or the timeout
 * passes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Net;
using System.Data;
using System.IO;
using System.ServiceProcess;
using System.Xml;
using JalvaLor.Lib.Configuration;

namespace JalvaLor.Lib
{
    public class SISManager
    {
        #region private variables

        /// <summary>
        /// Filled only by Initialize during construction; every other method just reads it.
        /// </summary>
        private SISParams _params = null;
        /// <summary>
        /// Shared by Initialize, ExecuteJob and both ExecuteWebExtension overloads; the company
        /// overload switches its database temporarily and switches back afterwards.
        /// </summary>
        private SQLConnection _connection = null;
        private ShoperType _shoperType;
        #endregion

        #region Constructors

        /// <summary>
        /// Loads every setting that Initialize recognises.
        /// </summary>
        public SISManager(ShoperType shoperType)
        {
            this._shoperType = shoperType;
            this._params = new SISParams();
            this.Initialize(true);
        }

        /// <summary>
        /// With loadAllParams false, only SISName and SISPort are read, which is enough for
        /// requests and pings; every other setting keeps its default (null, 0 or false), including
        /// the ServiceName that the service methods use.
        /// </summary>
        public SISManager(ShoperType shoperType, Boolean loadAllParams)
        {
            this._shoperType = shoperType;
            this._params = new SISParams();
            this.Initialize(loadAllParams);
        }

        #endregion

        #region Initialize

        /// <summary>
        /// Function: Opens the database connection and loads the SIS parameters.
        /// </summary>
        private void Initialize(Boolean loadAllParams)
        {
            _connection = new SQLConnection(_shoperType);
            _connection.CommandTimeOut = SQLConnection.INFINITE;
            _connection.SustainBroken = true;

            // If BuildConnection returns false, no query runs and _params keeps its defaults
            // without an error being raised here.
            if (_connection.BuildConnection())
            {
                String query = "SELECT Code, Value FROM SISSysParam ";
                if (!loadAllParams)
                {
                    // The trailing space in the base query keeps the SQL valid when this WHERE
                    // clause is appended.
                    query += "WHERE Code IN ('SISName', 'SISPort')";
                }

                DataTable paramTable = _connection.ExecuteQueryReturnDataTable(query);
                // Rows whose Code matches no case are ignored, and a repeated code leaves the
                // later row's value. A value Convert cannot handle, such as "abc" for SISPort or a
                // negative number for PingInterval, throws out of the constructor.
                foreach (DataRow row in paramTable.Rows)
                {
                    switch (Convert.ToString(row["Code"]))
                    {
                        case "SISName":
                            _params.Server = Convert.ToString(row["Value"]);
                            break;
                        case "SISPort":
                            _params.Port = Convert.ToInt32(row["Value"]);
                            break;
                        case "SISSrvcName":
                            _params.ServiceName = Convert.ToString(row["Value"]);
                            break;
                        case "JCThrdSlpTime":
                            _params.JcSleepTime = Convert.ToInt32(row["Value"]);
                            break;
                        case "JCThrdSlpNetNtAv":
                            _params.JcNetworkSleepTime = Convert.ToInt32(row["Value"]);
                            break;
                        case "MaxThrds":
                            _params.JcMaxThreads = Convert.ToInt32(row["Value"]);
                            break;
                        case "MinThrds":
                            _params.JcMinThreads = Convert.ToInt32(row["Value"]);
                            break;
                        case "LogFilePath":
                            _params.LogFilePath = Convert.ToString(row["Value"]);
                            break;
                        case "TruncLogSize":
                            _params.LogTruncateSize = Convert.ToInt32(row["Value"]);
                            break;
                        case "ThrdIdleTime":
                            _params.ThreadThresholdTime = Convert.ToInt32(row["Value"]);
                            break;
                        case "DBCmdTimeOut":
                            _params.CommandTimeOut = Convert.ToInt32(row["Value"]);
                            break;
                        case "PersistPath":
                            _params.PersistPath = Convert.ToString(row["Value"]);
                            break;
                        case "TempPath":
                            _params.TempPath = Convert.ToString(row["Value"]);
                            break;
                        case "PingInterval":
                            _params.PingInterval = Convert.ToUInt32(row["Value"]);
                            break;
                        case "CheckInterval":
                            _params.CheckInterval = Convert.ToUInt32(row["Value"]);
                            break;
                        case "EnableCheckInterval":
                            _params.EnableCheckInterval = Convert.ToBoolean(row["Value"]);
                            break;
                        case "ArchiveInterval":
                            _params.ArchiveInterval = Convert.ToUInt32(row["Value"]);
                            break;
                        case "PatchCheckTime":
                            _params.PatchCheckTime = Convert.ToString(row["Value"]);
                            break;
                        case "ScriptVersion":
                            _params.ScriptVersion = Convert.ToDouble(row["Value"]);
                            break;
                        case "VPNLink":
                            _params.VpnLink = Convert.ToString(row["Value"]);
                            break;
                        case "VPNClient":
                            _params.VpnClient = Convert.ToString(row["Value"]);
                            break;
                    }
                }
            }
        }

        #endregion

        #region Public

        #region SQL Connection Property

        public SQLConnection Connection
        {
            get { return _connection; }
        }

        #endregion

        #region SIS Parameters Property

        public SISParams SISSysParams
        {
            get { return _params; }
        }
        #endregion

        #region SisUri

        /// <summary>
        /// Function: Returns the URI of the Shoper Integration Server.
        /// </summary>
        public string SisUri
        {
            get
            {
                return "http://" + this._params.Server + ":" + this._params.Port;
            }
        }

        #endregion

        #region GetServiceStatus

        /// <summary>
        /// Function: Get details whether a SIS service is running or stopped.
        /// </summary>
        public ServiceStatus GetServiceStatus()
        {
            // Any state other than Running, including StartPending, StopPending and Paused, is
            // reported as Stopped.
            ServiceStatus status = ServiceStatus.Stopped;

            try
            {
                using (ServiceController serviceController = new ServiceController(this._params.ServiceName))
                {
                    serviceController.Refresh();
                    if (serviceController.Status == ServiceControllerStatus.Running)
                    {
                        status = ServiceStatus.Running;
                    }
                    else
                    {
                        status = ServiceStatus.Stopped;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a service name not installed on the machine, is wrapped in
                // a LibException that keeps the original message.
                throw new LibException(ex.Message, ex);
            }

            return status;
        }
        #endregion

        #region RequestToSIS

        /// <summary>
        /// Function: Method used to send a web request to the SIS Service.
        /// </summary>
        public string RequestToSIS(string request)
        {
            // Posts the request body to the configured server and returns the raw response text.
            return RequestServer(this._params.Server, this._params.Port, request);
        }

        #endregion

        #region Ping Server

        /// <summary>
        /// Function: Ping SIS Server.
        /// </summary>
        /// <returns>If Ping returns an empty response, return false.</returns>
        public bool PingSISServer()
        {
            return SISManager.PingSISServer(this._params.Server, this._params.Port);
        }

        /// <summary>
        /// Function: Ping SIS Server.
        /// </summary>
        /// <returns>If Ping returns an empty response, return false.</returns>
        public static bool PingSISServer(string server, int port)
        {
            // Any exception, including a server or port that RequestServer rejects, leaves the
            // result false, so this method does not throw.
            bool bReturn = false;

            try
            {
                // An empty POST is sent, and a reply counts as coming from SIS only if it contains
                // the fixed banner text.
                string response = SISManager.RequestServer(server, port, "");
                if (response.Contains("Shoper Integration Server (SIS)"))
                {
                    bReturn = true;
                }
                
            }
            catch
            {
                // Return false
            }

            return bReturn;
        }

        #endregion

        #region RequestServer

        public static String RequestServer(String server, Int32 port, String request)
        {
            if (String.IsNullOrEmpty(server))
            {
                throw new LibException("Parameter: server cannot be null or empty.");
            }

            // A port such as 0 or 70000 is rejected before any connection is attempted.
            if (port < 1 || port > 65535)
            {
                throw new LibException("Parameter: port must be with in 1-65535.");
            }

            String response = String.Empty;
            String uri = "http://" + server + ":" + port;
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(uri);
            httpWebRequest.Method = "POST";
            httpWebRequest.ContentType = "text/xml";
            // A null Proxy sends the request straight to the server, past any system proxy; with
            // keep-alive off and HTTP 1.0, each call is a single request on its own connection.
            httpWebRequest.Proxy = null;
            httpWebRequest.KeepAlive = false;
            httpWebRequest.ProtocolVersion = HttpVersion.Version10;

            try
            {
                // The body is sent as UTF-8; a null request makes GetBytes throw, and that is
                // wrapped like every other failure below.
                Byte[] byteArr = Encoding.UTF8.GetBytes(request);
                using (Stream dataStream = httpWebRequest.GetRequestStream())
                {
                    dataStream.Write(byteArr, 0, byteArr.Length);
                }

                // The whole response body is read as text; an HTTP error status makes GetResponse
                // throw a WebException, which the handler below wraps.
                using (WebResponse webRes = httpWebRequest.GetResponse())
                using (StreamReader streamReader = new StreamReader(webRes.GetResponseStream()))
                {
                    response = streamReader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                throw new LibException(ex.Message, ex);
            }

            return response;
        }

        #endregion

        #region StartService

        /// <summary>
        /// Function: (BOOL) Function that start the SIS Service if it is not runnng.
        /// </summary>
        public bool StartService()
        {
            try
            {
                using (ServiceController serviceController = new ServiceController(this._params.ServiceName))
                {
                    serviceController.Refresh();
                    // Only a Stopped service is started; in any other state, including
                    // StartPending, the method returns true without acting.
                    if (serviceController.Status == ServiceControllerStatus.Stopped)
                    {
                        serviceController.Start();
                        Boolean successfulStart = false;
                        // Waits in one-second steps. Each timeout refreshes the state: Running
                        // ends the loop, Stopped throws, and any pending state keeps it waiting
                        // with no overall limit.
                        while (!successfulStart)
                        {
                            try
                            {
                                serviceController.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(1));
                                successfulStart = true;
                            }
                            catch (System.ServiceProcess.TimeoutException)
                            {
                                serviceController.Refresh();
                                if (serviceController.Status == ServiceControllerStatus.Running)
                                {
                                    successfulStart = true;
                                    break;
                                }
                                else if (serviceController.Status == ServiceControllerStatus.Stopped)
                                {
                                    // The handler below catches only InvalidOperationException, so
                                    // this LibException reaches the caller as thrown.
                                    throw new LibException(_params.ServiceName + " failed to start.");
                                }
                            }
                        }
                    }
                }
            }
            catch (InvalidOperationException ex)
            {
                // An InvalidOperationException, as for a service that cannot be found or started,
                // is wrapped with the original as its inner exception.
                throw new LibException(ex.Message, ex);
            }
            return true;
        }

        #endregion

        #region StopService

        /// <summary>
        /// Function: (BOOL) Function that stop the SIS Service if it is not stopped.
        /// </summary>
        public bool StopService()
        {
            try
            {
                using (ServiceController serviceController = new ServiceController(this._params.ServiceName))
                {
                    serviceController.Refresh();
                    // Only a Running service is stopped; a Paused or pending service returns true
                    // without action.
                    if (serviceController.Status == ServiceControllerStatus.Running)
                    {
                        serviceController.Stop();
                        bool successfulStop = false;
                        // As for start, a service that falls back to Running ends the wait with
                        // an error; one that stays in a pending state keeps this loop running.
                        while (!successfulStop)
                        {
                            try
                            {
                                serviceController.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(1));
                                successfulStop = true;
                            }
                            catch (System.ServiceProcess.TimeoutException)
                            {
                                serviceController.Refresh();
                                if (serviceController.Status == ServiceControllerStatus.Stopped)
                                {
                                    successfulStop = true;
                                    break;
                                }
                                else if (serviceController.Status == ServiceControllerStatus.Running)
                                {
                                    throw new LibException(_params.ServiceName + " failed to stop.");
                                }
                            }
                        }
                    }
                }
            }
            catch (InvalidOperationException ex)
            {
                throw new LibException(ex.Message);
            }
            return true;
        }

        #endregion

        #region ExecuteCommand

        public bool ExecuteCommand(JobCommand command, List<String> jobIds)
        {
            if(jobIds == null)
            {
                throw new LibException("Parameter: jobIds cannot be null.");
            }

            if (jobIds.Count == 0)
            {
                throw new LibException("Parameter: jobIds list cannot be empty.");
            }

            StringXmlDocument xmlDocument = new StringXmlDocument();
            // For ids "a" and "b" this builds RULE > COMMAND holding NAME, then QUERY > ELEMENT
            // holding IDENTIFIER JOBID followed by VALUE a and VALUE b in the same ELEMENT.
            xmlDocument.OpenNode("RULE");

            xmlDocument.OpenNode("COMMAND");
            xmlDocument.CreateSingleNode("NAME", command);

            xmlDocument.OpenNode("QUERY");
            xmlDocument.OpenNode("ELEMENT");
            xmlDocument.CreateSingleNode("IDENTIFIER", "JOBID");
            foreach (String jobId in jobIds)
            {
                xmlDocument.CreateSingleNode("VALUE", jobId);
            }

            // Closes ELEMENT, QUERY, COMMAND and RULE, the four nodes still open.
            xmlDocument.CloseRemainingNodes();

            try
            {
                String response = this.RequestToSIS(xmlDocument.ToString());
                String status = String.Empty;

                XmlDocument responseDocument = XmlProcessor.CreateXmlDocument(response);
                XmlProcessor.GetNodeValue(responseDocument.SelectSingleNode("//RESPONSE/STATUS"), ref status);

                // The status must be exactly "SUCCESS"; anything else reads the error description
                // into status and throws, so this method either returns true or throws.
                if (status != "SUCCESS")
                {
                    XmlProcessor.GetNodeValue(responseDocument.SelectSingleNode("//RESPONSE/ERROR/DESCRIPTION"), ref status);
                    throw new LibException("Error response was received from SIS: " + status);
                }
            }
            catch (LibException ex)
            {
                // "throw ex" resets the stack trace; non-LibException errors, such as a
                // NullReferenceException for an empty response, pass through as they are.
                throw ex;
            }

            return true;
        }

        #endregion

        #region UpdateCommand

        /// <summary>
        /// Update a job in SISJobList table in Shoper 9 Database.
        /// </summary>
        /// <param name="jobId">JobId</param>
        /// <param name="data">Content to be updated in Shoper Object section</param>
        public bool ExecuteUpdateCommand(String jobId, String data)
        {
            if(String.IsNullOrEmpty(jobId))
            {
                throw new LibException("Parameter: jobId cannot be null or empty.");
            }

            if (String.IsNullOrEmpty(data))
            {
                throw new LibException("Parameter: data cannot be null or empty.");
            }

            StringXmlDocument xmlDocument = new StringXmlDocument();
            xmlDocument.OpenNode("RULE");

            xmlDocument.OpenNode("COMMAND");
            xmlDocument.CreateSingleNode("NAME", JobCommand.UPDATE);

            xmlDocument.OpenNode("QUERY");
            xmlDocument.OpenNode("ELEMENT");
            xmlDocument.CreateSingleNode("IDENTIFIER", "JOBID");
            xmlDocument.CreateSingleNode("VALUE", jobId);
            // Closing ELEMENT and QUERY here makes DATA a sibling of QUERY inside COMMAND, not a
            // child of ELEMENT.
            xmlDocument.CloseNode();
            xmlDocument.CloseNode();

            xmlDocument.CreateSingleNode("DATA", data);

            xmlDocument.CloseRemainingNodes();

            try
            {
                String response = this.RequestToSIS(xmlDocument.ToString());
                String status = String.Empty;

                XmlDocument responseDocument = XmlProcessor.CreateXmlDocument(response);
                XmlProcessor.GetNodeValue(responseDocument.SelectSingleNode("//RESPONSE/STATUS"), ref status);

                if (status != "SUCCESS")
                {
                    XmlProcessor.GetNodeValue(responseDocument.SelectSingleNode("//RESPONSE/ERROR/DESCRIPTION"), ref status);
                    throw new LibException("Error response was received from SIS: " + status);
                }
            }
            catch (LibException ex)
            {
                throw ex;
            }

            return true;
        }

        #endregion

        #region ExecuteJob

        public Boolean ExecuteJob(Job job, UInt32 timeOut)
        {
            // Returns true for COMPLETED or WAIT and false for FAILED, DELETED or a timeout;
            // timeOut is in seconds, counted from before the job is sent.
            JobStatus status = JobStatus.NEW;

            DateTime startTime = DateTime.Now;
            int count = 1;
            TimeSpan span;

            // SendJob throws a LibException when the server rejects the job, so polling begins
            // only for a job the server accepted.
            String jobId = SendJob(job);

            // A fixed two-second pause comes before the first status poll.
            System.Threading.Thread.Sleep(2000);

            do
            {
                try
                {
                    // A missing row gives a null scalar, which converts to an empty string, and
                    // Enum.Parse then throws and is wrapped; matching ignores case, so "completed"
                    // maps to COMPLETED.
                    String value = Convert.ToString(_connection.ExecuteScalar("SELECT Status FROM SISJobList WHERE JobId = '" + (jobId ?? String.Empty).Replace("'", "''") + "'"));
                    status = (JobStatus)Enum.Parse(typeof(JobStatus), value, true);
                }
                catch (Exception ex)
                {
                    throw new LibException(ex.Message, ex);
                }

                // Any status not listed below keeps polling, as NEW and INPROCESS do.
                switch (status)
                {
                    // Execution successful
                    case JobStatus.COMPLETED:
                        return true;

                    // Job is waiting for the network
                    case JobStatus.WAIT:
                        return true;

                    // Execution failed
                    case JobStatus.FAILED:
                    case JobStatus.DELETED:
                        return false;

                    // Pause execution and check after few seconds
                    case JobStatus.NEW:
                    case JobStatus.INPROCESS:
                        break;
                }

                // count++ * count reads count before the increment and again after it, so the
                // waits grow as 1*2=2, 2*3=6, 3*4=12, 4*5=20 seconds.
                int sleepTime = count++ * count;
                // A wait longer than timeOut is skipped and the loop polls again at once; with
                // timeOut 10, the third wait of 12 seconds is not taken.
                if (sleepTime <= timeOut)
                {
                    System.Threading.Thread.Sleep(sleepTime * 1000);
                }
                span = DateTime.Now - startTime;

            } while (span.TotalSeconds < timeOut);

            // Reached when the elapsed time hits timeOut while the job is unfinished; the loop
            // body runs at least once, so even a timeOut of 0 polls once.
            return false;
        }

        #endregion

        public Job GetJobDetails(String jobId, JobDetailLevel level)
        {
            return null;
        }

        public String SendJob(Job job)
        {
            String jobId = null;
            String status = null;
            // job.Serialize supplies the whole request body; a job id is read only when the
            // reply's STATUS is exactly "SUCCESS".
            String requestXml = job.Serialize();

            try
            {
                String response = this.RequestToSIS(requestXml);

                XmlDocument xmlDocument = XmlProcessor.CreateXmlDocument(response);

                XmlProcessor.GetNodeValue(xmlDocument.SelectSingleNode("//RESPONSE/STATUS"), ref status);
                if (status == "SUCCESS")
                {
                    // The job id is read from a node named after the job type, e.g.
                    // //RESPONSE/UPLOAD/JOBID for an UPLOAD job; when absent, an empty string is
                    // returned.
                    XmlProcessor.GetNodeValue(xmlDocument.SelectSingleNode("//RESPONSE/" + job.JobType + "/JOBID"), ref jobId);
                }
                else
                {
                    XmlProcessor.GetNodeValue(xmlDocument.SelectSingleNode("//RESPONSE/ERROR/DESCRIPTION"), ref status);
                    throw new LibException("Error response was received from SIS: " + status);
                }
            }
            catch (LibException ex)
            {
                // Before the rethrow the server is pinged; PingSISServer does not throw, so the
                // original LibException is what reaches the caller.
                PingSISServer();
                throw ex;
            }
            return jobId;
        }

        /// <summary>
        /// Method to execute Web extension in Shoper 9.
        /// </summary>
        /// <param name="companyCode">Shoper 9 Company Code</param>
        /// <param name="programId">Programm Number</param>
        /// <param name="parameter">parameter</param>
        public String ExecuteWebExtension(String companyCode, String programId, String parameter)
        {
            if (String.IsNullOrEmpty(companyCode))
            {
                throw new LibException("Parameter: companyCode cannot be null or empty.");
            }

            try
            {
                // Connects the shared connection before the company lookup.
                _connection.BuildConnection();
                // Looks up the database of an active company with this code; single quotes are
                // doubled, so a code A'B is sent as A''B.
                String dbName = Convert.ToString(_connection.ExecuteScalar("SELECT DbName FROM vaCompany WHERE CompanyActive = 'Y' AND CompCode = '" + companyCode.Replace("'", "''") + "'"));

                if (!String.IsNullOrEmpty(dbName))
                {
                    // The current database name is kept so that the finally block can switch back
                    // even when the overload throws, leaving _connection on its former database
                    // for other methods.
                    String currentDbName = _connection.Connection.Database;
                    _connection.ChangeDatabase(dbName);
                    try
                    {
                        return this.ExecuteWebExtension(_connection, programId, parameter);
                    }
                    finally
                    {
                        _connection.ChangeDatabase(currentDbName);
                    }
                }
                else
                {
                    // The handler below catches this LibException and wraps it again, keeping its
                    // message.
                    throw new LibException("Company Code '" + companyCode + "' doesn't exists in Shoper 9 " + _shoperType);
                }
            }
            catch (Exception ex)
            {
                throw new LibException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Method to execute Web extension in Shoper 9.
        /// </summary>
        /// <param name="connection">SQLConnection</param>
        /// <param name="programId">programm number</param>
        /// <param name="parameter">parameter</param>
        /// <returns>xml string</returns>
        public String ExecuteWebExtension(SQLConnection connection, String programId, String parameter)
        {
            if (connection == null)
            {
                throw new LibException("Parameter: connection cannot be null.");
            }

            // parameter is not checked and is sent as given, even when null or empty.
            if (String.IsNullOrEmpty(programId))
            {
                throw new LibException("Parameter: programId cannot be null or empty.");
            }

            try
            {
                connection.BuildConnection();

                // Both values come from SysParam in whichever database the connection is using,
                // which is why the company overload switches database first.
                String companyCode = Convert.ToString(connection.ExecuteScalar("SELECT Txt FROM SysParam WHERE ParamCode = 'CompanyCode'"));
                String serviceUri = Convert.ToString(connection.ExecuteScalar("SELECT Txt FROM SysParam where Id = 'SR1-0901-0000458'"));

                // An unset link stops the call before any request is sent.
                if (String.IsNullOrEmpty(serviceUri))
                {
                    throw new LibException("Shoper Web Service Link is not configured in the specified company.");
                }

                StringXmlDocument xmlDocument = new StringXmlDocument();
                // Builds RULE > WEBEXTENSION holding SETTING with SERVICEURI, then, after SETTING
                // is closed, a sibling REQUESTDATA with COMPANYCODE, PROGRAMID and PARAMETER.
                xmlDocument.OpenNode("RULE");
                xmlDocument.OpenNode("WEBEXTENSION");
                xmlDocument.OpenNode("SETTING");
                xmlDocument.CreateSingleNode("SERVICEURI", serviceUri);
                xmlDocument.CloseNode();
                xmlDocument.OpenNode("REQUESTDATA");
                xmlDocument.CreateSingleNode("COMPANYCODE", companyCode);
                xmlDocument.CreateSingleNode("PROGRAMID", programId);
                xmlDocument.CreateSingleNode("PARAMETER", parameter);
                xmlDocument.CloseRemainingNodes();

                String responseXml = this.RequestToSIS(xmlDocument.ToString());

                XmlDocument response = XmlProcessor.CreateXmlDocument(responseXml);

                // Only a STATUS of exactly "ERROR" counts as failure, and any other value goes on
                // to read WEBEXTENSION; a missing STATUS, DESCRIPTION or WEBEXTENSION node raises
                // a NullReferenceException, which is wrapped below.
                if (response.SelectSingleNode("//RESPONSE/STATUS").InnerText == "ERROR")
                {
                    String error = response.SelectSingleNode("//RESPONSE/ERROR/DESCRIPTION").InnerText;
                    throw new LibException(error);
                }

                // The text of the reply's WEBEXTENSION node is the result, passed through
                // XmlProcessor.DOMCompatible before it is returned.
                responseXml = response.SelectSingleNode("//RESPONSE/WEBEXTENSION").InnerText;
                responseXml = XmlProcessor.DOMCompatible(responseXml, false, false, false);

                return responseXml;
            }
            catch (Exception ex)
            {
                // Every failure, including the LibExceptions thrown above, leaves as a new
                // LibException with the same message.
                throw new LibException(ex.Message, ex);
            }
        }

        #endregion

    } // Class
}
