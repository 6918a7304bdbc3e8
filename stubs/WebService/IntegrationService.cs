// The web methods of the web-service stand-in (see Host.cs), in the SOAP namespace and with the
// parameter names of the proxy IntegrationServiceWse. Files live in the storage folder given on the
// command line; the users, the extension map and the report data (DataSet XML files) are plain
// files in App_Data.
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Configuration;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Linq;
using JalvaLor.Lib.Cryptography;

namespace WebServiceStandIn
{
    /// <summary>
    /// Web methods that serve files from the storage folder, run the commands listed in
    /// App_Data/extensions.txt, and answer user, session and report queries from
    /// App_Data/Reports.xml, which is reread on each call that needs it. Sessions and computed
    /// report tables are kept in static dictionaries shared by all requests and guarded by locks.
    /// Each method first calls Authenticate, which marks every SOAP header as understood and, in
    /// every method but Ping, checks any UsernameToken against users.txt. GetData needs a session
    /// id issued by Login; it filters the report's table by dates and filters, caches the result
    /// under a generated name, and returns one page of it.
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    public class IntegrationService : WebService
    {
        private const string Wsse = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
        private const string Wsu = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";
        private static readonly Dictionary<string, string> Sessions = new Dictionary<string, string>();
        private static readonly Dictionary<string, DataTable> Cache = new Dictionary<string, DataTable>();

        public SoapUnknownHeader[] Unknown;

        [WebMethod, SoapHeader("Unknown")]
        public string Ping()
        {
            Authenticate(false);
            return "ShoperWebService is running";
        }

        [WebMethod, SoapHeader("Unknown")]
        public long GetMaxRequestLength()
        {
            Authenticate(true);
            return ((HttpRuntimeSection)WebConfigurationManager.GetSection("system.web/httpRuntime")).MaxRequestLength * 1024L;
        }

        [WebMethod, SoapHeader("Unknown")]
        public bool UploadFile(string fileName, byte[] buffer, string fileHash)
        {
            Authenticate(true);
            string path = Stored(fileName);
            File.WriteAllBytes(path, buffer);
            if (HashCompute.GetMD5Hash(path) == fileHash)
                return true;
            File.Delete(path);
            return false;
        }

        [WebMethod, SoapHeader("Unknown")]
        public byte[] DownloadFile(string fileName, ref string fileHash)
        {
            Authenticate(true);
            fileHash = HashCompute.GetMD5Hash(Stored(fileName));
            return File.ReadAllBytes(Stored(fileName));
        }

        [WebMethod, SoapHeader("Unknown")]
        public bool DeleteFile(string fileName)
        {
            Authenticate(true);
            if (!File.Exists(Stored(fileName)))
                return false;
            File.Delete(Stored(fileName));
            return true;
        }

        [WebMethod, SoapHeader("Unknown")]
        public string[] GetFileNames(string pattern)
        {
            Authenticate(true);
            Regex match = new Regex("^" + Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase);
            return Directory.GetFiles(Stored("")).Select(Path.GetFileName).Where(name => match.IsMatch(name)).OrderBy(name => name).ToArray();
        }

        [WebMethod, SoapHeader("Unknown")]
        public string ExecuteExtension(string companyCode, string programId, string parameter)
        {
            Authenticate(true);
            string[] command = File.ReadAllLines(Data("extensions.txt")).Select(line => line.Split(new[] { ' ' }, 3))
                .FirstOrDefault(entry => entry[0] == programId);
            if (command == null)
                throw new SoapException("Unknown program id: " + programId, SoapException.ClientFaultCode);
            ProcessStartInfo start = new ProcessStartInfo(command[1], (command.Length > 2 ? command[2] + " " : "") + parameter);
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            using (Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        [WebMethod, SoapHeader("Unknown")]
        public string GetUserId(string userName)
        {
            Authenticate(true);
            return Rows(Reports(), "UserMap").Where(row => (string)row["NAME"] == userName).Select(row => (string)row["USERID"]).FirstOrDefault();
        }

        [WebMethod, SoapHeader("Unknown")]
        public string Login(string userId)
        {
            Authenticate(true);
            if (!Rows(Reports(), "UserMap").Any(row => (string)row["USERID"] == userId))
                throw new SoapException("Unknown user: " + userId, SoapException.ClientFaultCode);
            string sessionId = Guid.NewGuid().ToString();
            lock (Sessions)
                Sessions[sessionId] = userId;
            return sessionId;
        }

        [WebMethod, SoapHeader("Unknown")]
        public bool Logout(string userId, string sessionId)
        {
            Authenticate(true);
            string user;
            lock (Sessions)
                return Sessions.TryGetValue(sessionId, out user) && user == userId && Sessions.Remove(sessionId);
        }

        /// <summary>The presets, then a last row whose TO_DATE_FORMULA is the server's date and time.</summary>
        [WebMethod, SoapHeader("Unknown")]
        public DataSet GetDatePresetsTable()
        {
            Authenticate(true);
            DataTable presets = Reports().Tables["DatePreset"].Copy();
            presets.Rows.Add("Server Date", "", DateTime.Now.ToString("s"));
            DataSet result = new DataSet();
            result.Tables.Add(presets);
            return result;
        }

        [WebMethod, SoapHeader("Unknown")]
        public string GetConfigurationNames(string userId)
        {
            Authenticate(true);
            return new XElement("ENVELOPE", Rows(Reports(), "Configuration").GroupBy(row => row["CATEGORY"]).Select(category =>
                new XElement("CATEGORY", new XElement("NAME", category.Key), category.Select(row => new XElement("CONFIGURATION",
                    new XElement("NAME", row["NAME"]), new XElement("ISDEFAULT", row["ISDEFAULT"])))))).ToString();
        }

        /// <summary>The location and the item filter sets, in KindOfFilter order.</summary>
        [WebMethod, SoapHeader("Unknown")]
        public DataSet[] GetFilterTables(string userId)
        {
            Authenticate(true);
            return new[] { "Locations.xml", "Items.xml" }.Select(file =>
            {
                DataSet set = new DataSet();
                set.Tables.Add("Reference").Columns.Add("Status", typeof(int));
                set.ReadXml(Data(file), XmlReadMode.InferSchema);
                return set;
            }).ToArray();
        }

        /// <summary>
        /// Computes the report the session names, with its dates and filters, into a cache table
        /// (kept while the session's cache is valid) and returns the page the cache part asks for.
        /// </summary>
        [WebMethod, SoapHeader("Unknown")]
        public DataSet GetData(string userId, string sessionXml, out string session)
        {
            Authenticate(true);
            XmlDocument document = new XmlDocument();
            document.LoadXml(sessionXml);
            XmlElement web = document.DocumentElement, report = web["REPORT"], cache = web["CACHE"];
            lock (Sessions)
                if (!Sessions.ContainsKey(web["SESSIONID"].InnerText))
                    throw new SoapException("The session is not logged in.", SoapException.ClientFaultCode);
            DataSet reports = Reports();
            DataRow config = Rows(reports, "Configuration").FirstOrDefault(row => (string)row["NAME"] == report["NAME"].InnerText);
            if (config == null)
                throw new SoapException("Unknown report: " + report["NAME"].InnerText, SoapException.ClientFaultCode);
            DataTable source = reports.Tables[(string)config["TABLE"]];
            string dateType = (string)config["DATETYPE"];
            string[] days = source.Columns.Contains("Date") ? source.Rows.Cast<DataRow>().Select(row => (string)row["Date"]).OrderBy(day => day).ToArray() : new string[0];
            string from = dateType == "DateRange" ? Day(report["FROMDATE"].InnerText, days.FirstOrDefault()) : "";
            string to = dateType == "None" ? "" : Day(report["TODATE"].InnerText, days.LastOrDefault());
            bool subTotal = report["SUBTOTAL"].InnerText == "True" && (string)config["SUBTOTAL"] == "True";

            List<string> where = new List<string>();
            if (to != "")
                where.Add("Date <= '" + to + "'");
            if (from != "")
                where.Add("Date >= '" + from + "'");
            foreach (XmlElement filter in web.SelectNodes("FILTER.LIST/FILTER"))
            {
                if (source.Columns.Contains(filter["NAME"].InnerText))
                    where.Add(filter["NAME"].InnerText + " IN " + filter["VALUE"].InnerText);
            }
            DataTable rows;
            string name = cache["SQLTABLENAME"] == null ? "" : cache["SQLTABLENAME"].InnerText;
            lock (Cache)
            {
                if (cache["ISVALID"].InnerText != "True" || !Cache.TryGetValue(name, out rows))
                {
                    if (cache["OLDSQLTABLENAME"] != null)
                        Cache.Remove(cache["OLDSQLTABLENAME"].InnerText);
                    rows = new DataView(source, string.Join(" AND ", where), "", DataViewRowState.CurrentRows).ToTable("ReportTable");
                    if (subTotal)
                        rows = SubTotals(rows);
                    Cache[name = "#Report" + Guid.NewGuid().ToString("N")] = rows;
                }
            }

            int size = int.Parse(cache["PAGESIZE"].InnerText), start = Math.Max(1, int.Parse(cache["PAGESTARTINGNUMBER"].InnerText));
            DataTable page = rows.Clone();
            foreach (DataRow row in rows.Rows.Cast<DataRow>().Skip(start - 1).Take(size > 0 ? size : rows.Rows.Count))
                page.ImportRow(row);
            DataSet result = new DataSet();
            result.Tables.Add(page);

            foreach (string field in new[] { "TITLE", "COMPANYCODE", "COMPANYNAME", "DATETYPE" })
                Set(report, field, config[field]);
            Set(report, "FROMDATE", from);
            Set(report, "TODATE", to);
            Set(report, "SHOWSUBTOTAL", config["SUBTOTAL"]);
            Set(report, "SUBTOTAL", subTotal);
            Set(cache, "SQLTABLENAME", name);
            Set(cache, "SQLTABLESIZE", rows.Rows.Count);
            session = document.OuterXml;
            return result;
        }

        /// <summary>Rows grouped by the first column, each group followed by its sums of the numeric columns.</summary>
        private static DataTable SubTotals(DataTable rows)
        {
            DataTable result = rows.Clone();
            decimal number;
            DataColumn[] numeric = rows.Columns.Cast<DataColumn>().Skip(1).Where(column => rows.Rows.Cast<DataRow>().All(row =>
                decimal.TryParse(Convert.ToString(row[column]), NumberStyles.Number, CultureInfo.InvariantCulture, out number))).ToArray();
            foreach (IGrouping<string, DataRow> group in rows.Rows.Cast<DataRow>().GroupBy(row => Convert.ToString(row[0])).OrderBy(group => group.Key))
            {
                foreach (DataRow row in group)
                    result.ImportRow(row);
                DataRow total = result.Rows.Add();
                total[0] = group.Key + " Total";
                foreach (DataColumn column in numeric)
                    total[column.Ordinal] = group.Sum(row => decimal.Parse(Convert.ToString(row[column]), CultureInfo.InvariantCulture)).ToString(CultureInfo.InvariantCulture);
            }
            return result;
        }

        private static void Set(XmlElement parent, string name, object value)
        {
            (parent[name] ?? parent.AppendChild(parent.OwnerDocument.CreateElement(name))).InnerText = Convert.ToString(value);
        }

        private static string Day(string value, string unset)
        {
            return string.IsNullOrEmpty(value) ? unset ?? "" : DateTime.Parse(value, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd");
        }

        private static DataSet Reports()
        {
            DataSet reports = new DataSet();
            reports.ReadXml(Data("Reports.xml"));
            return reports;
        }

        private static IEnumerable<DataRow> Rows(DataSet set, string table)
        {
            return set.Tables[table].Rows.Cast<DataRow>();
        }

        /// <summary>
        /// Marks the WS-Security header as understood and, when asked, checks its UsernameToken:
        /// the digest must be Base64(SHA1(nonce + created + password)) with the password of the
        /// users file. A call without a token is let through.
        /// </summary>
        private void Authenticate(bool check)
        {
            foreach (SoapUnknownHeader header in Unknown ?? new SoapUnknownHeader[0])
            {
                header.DidUnderstand = true;
                XmlElement token = header.Element.LocalName == "Security" ? header.Element["UsernameToken", Wsse] : null;
                if (!check || token == null)
                    continue;
                string[] user = File.ReadAllLines(Data("users.txt")).Select(line => line.Split(new[] { ' ' }, 2))
                    .FirstOrDefault(entry => entry.Length == 2 && entry[0] == token["Username", Wsse].InnerText);
                byte[] nonce = Convert.FromBase64String(token["Nonce", Wsse].InnerText);
                byte[] digest = new SHA1Managed().ComputeHash(nonce.Concat(Encoding.UTF8.GetBytes(
                    token["Created", Wsu].InnerText + (user == null ? "" : user[1]))).ToArray());
                if (user == null || Convert.ToBase64String(digest) != token["Password", Wsse].InnerText)
                    throw new SoapException("The security token could not be authenticated.", SoapException.ClientFaultCode);
            }
        }

        private static string Stored(string fileName)
        {
            return Path.Combine((string)AppDomain.CurrentDomain.GetData("storage"), Path.GetFileName(fileName));
        }

        private static string Data(string fileName)
        {
            return Path.Combine(HttpRuntime.AppDomainAppPath, "App_Data", fileName);
        }
    }
}
