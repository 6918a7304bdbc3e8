/*
 * Collects static helpers for string lists, encoding, identifiers, SQL text, mail addresses,
 * network and port checks and thread culture. The only shared state is the tick counter behind
 * CreateUniqueId, which is guarded by a lock. Some helpers build on others: GetSqlTypeValue uses
 * GetSqlValidString, IsPortAvailable uses GetPortStatus and ValidateMailIds uses IsValidMailId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using JalvaLor.Lib.Configuration;
using System.Net.Sockets;

namespace JalvaLor.Lib
{
    public static class LibFunction
    {
        public static bool CaseInsensitiveCompare(string[] list, string element)
        {
            if (list == null)
                throw new LibException("Parameter: list cannot be null.");
            if (element == null)
                throw new LibException("Parameter: element cannot be null.");

            // Matching compares upper-cased forms in the current culture and stops at the first
            // hit; an empty list gives false.
            foreach (string str in list)
                if (str.ToUpper() == element.ToUpper())
                    return true;
            return false;
        }

        public static bool CaseInsensitiveCompare(List<string> list, string element)
        {
            if (list == null)
                throw new LibException("Parameter: list cannot be null.");
            if (element == null)
                throw new LibException("Parameter: element cannot be null.");

            foreach (string str in list)
                if (str.ToUpper() == element.ToUpper())
                    return true;
            return false;
        }

        /// <summary>
        /// On a match, actualName receives the list's own spelling, e.g. "Sales" for element
        /// "SALES". It is left unchanged when nothing matches.
        /// </summary>
        public static bool CaseInsensitiveCompare(List<string> list, string element, ref string actualName)
        {
            if (list == null)
                throw new LibException("Parameter: list cannot be null.");
            if (element == null)
                throw new LibException("Parameter: element cannot be null.");

            foreach (string str in list)
                if (str.ToUpper() == element.ToUpper())
                {
                    actualName = str;
                    return true;
                }
            return false;
        }

        /// <summary>
        /// Round-trips the text through Encoding.ASCII, so every character outside 7-bit ASCII
        /// comes back as '?'. Null and empty input are returned as they are.
        /// </summary>
        public static string ConvertASCIIToUnicode(string theAsciiString)
        {
            Encoding ascii = Encoding.ASCII;
            Encoding unicode = Encoding.Unicode;

            string theUnicodeString = theAsciiString;

            if (!String.IsNullOrEmpty(theAsciiString))
            {
                byte[] asciiBytes = ascii.GetBytes(theAsciiString);
                byte[] unicodeBytes = Encoding.Convert(ascii, unicode, asciiBytes);

                char[] unicodeChars = new char[
                    unicode.GetCharCount(unicodeBytes, 0, unicodeBytes.Length)];

                unicode.GetChars(unicodeBytes, 0, unicodeBytes.Length,
                    unicodeChars, 0);

                theUnicodeString = new string(unicodeChars);
            }

            return theUnicodeString;
        }

        /// <summary>
        /// Keeps only the last hyphen-separated group of a new GUID, which is 12 hexadecimal
        /// characters.
        /// </summary>
        public static string CreateGUID()
        {
            string guid = Guid.NewGuid().ToString();
            guid = guid.Substring(guid.LastIndexOf("-") + 1);
            return guid;
        }
        
        /// <summary>
        /// State for CreateUniqueId: the last tick value seen and the offset for repeated ticks.
        /// Both are read and written only under _locker.
        /// </summary>
        private static long _previousTick = 0;
        private static int _increment = 1;
        private static object _locker = new object();
        public static string CreateUniqueId()
        {
            long ticks = 0;
            lock (_locker)
            {
                ticks = DateTime.Now.Ticks;
                // Calls landing on the same clock tick T get T, T+1, T+2 and so on; a new tick
                // value resets the offset to 1.
                if (_previousTick == ticks)
                    ticks = ticks + _increment++;
                else
                {
                    _previousTick = ticks;
                    _increment = 1;
                }
            }
            return ticks.ToString();
        }

        public static string CreateTempTableName(string prefix, bool isGlobalTable)
        {
            // A "##" prefix gives a global SQL Server temporary table name and "#" a local one,
            // e.g. prefix "Tmp" gives "#Tmp" followed by 12 hex characters.
            return (isGlobalTable == true ? "##" : "#") + prefix + CreateGUID();
        }

        public static string GetProxyUri()
        {
            // Get the proxy, if any
            string proxy = null;
            // Asks the system proxy settings which proxy serves a fixed test address. If the
            // answer is that address itself, there is no proxy and null is returned.
            IWebProxy p = WebRequest.GetSystemWebProxy();
            if (p != null)
            {
                Uri test = new Uri("https://www.google.co.in/");
                Uri testProxy = p.GetProxy(test);
                // We can not rely ONLY on IsBypassed(s) - if no proxy, it returns true
                if (testProxy != null && !String.Equals(testProxy.OriginalString, test.OriginalString, StringComparison.InvariantCultureIgnoreCase))
                    proxy = testProxy.OriginalString;
            }
            return proxy;
        }

        /// <summary>
        /// Formats a value as a quoted SQL literal. A number stays as it is. Anything else that
        /// parses as a date yields its date ("dd-MM-yyyy"), followed by its time ("HH:mm:ss") if
        /// the time is not midnight; text holding only a time yields only the time. Null yields an
        /// empty string.
        /// </summary>
        public static string GetSqlTypeValue(object value)
        {
            string result = string.Empty;
            if (value != null)
            {
                DateTime dateValue;
                double number;
                // The number test runs first so numeric text is never read as a date. Both numbers
                // and other text end up quoted after GetSqlValidString.
                if (!double.TryParse(value.ToString(), out number) && DateTime.TryParse(value.ToString(),
                    System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.NoCurrentDateDefault, out dateValue))
                {
                    // TimeOfDay.ToString() gives "00:00:00" exactly at midnight, so that check
                    // separates date-only values from times. Text without a date parses into 1 January
                    // of year 1.
                    if (dateValue.TimeOfDay.ToString() != "00:00:00" || dateValue.Date == DateTime.MinValue)
                    {
                        result = "'" + dateValue.ToString(dateValue.Date == DateTime.MinValue ? "HH:mm:ss" : "dd-MM-yyyy HH:mm:ss") + "'";
                    }
                    else
                    {
                        result = "'" + dateValue.ToString("dd-MM-yyyy") + "'";
                    }
                }
                else
                {
                    result = "'" + GetSqlValidString(value.ToString()) + "'";
                }
            }

            return result;
        }

        public static string GetSqlValidString(string value)
        {
            // Collapses doubled single quotes, then turns every remaining single quote into a
            // double-quote character, so it''s becomes it's and then it"s. Null and empty input
            // are returned unchanged.
            if (!String.IsNullOrEmpty(value))
            {
                if (value.Contains("''"))
                    value = value.Replace("''", "'");
                if (value.Contains("'"))
                    value = value.Replace("'", "\"");
            }

            return value;
        }

        public static bool IsLocalHost(string server)
        {
            if (string.IsNullOrEmpty(server))
                throw new LibException("Parameter: server cannot be null or empty.");

            bool isLocal = false;
            // The machine name is compared without regard to case. Otherwise the server must
            // equal, as text, one of the addresses DNS returns for this machine's own name.
            if (Environment.MachineName.ToUpper() == server.ToUpper())
                isLocal = true;
            else
            {
                IPHostEntry localIPHost = Dns.GetHostEntry(Environment.MachineName);
                foreach (IPAddress ipaddr in localIPHost.AddressList)
                    if (ipaddr.ToString() == server)
                        isLocal = true;
            }
            return isLocal;
        }

        public static bool IsNetworkAvailable() 
        {
            return System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable();
        }

        /// <summary>
        /// Probes the port by briefly starting a TcpListener on all interfaces, so the answer holds
        /// only at that moment. Socket error 10048 maps to InUse, 10013 to StandardPort and any
        /// other socket error to None. Exceptions of other types propagate.
        /// </summary>
        public static PortStatus GetPortStatus(int port) 
        {
            if (port < 1 || port > 65535)
                return PortStatus.InvalidPort;
            try
            {
                TcpListener server = new TcpListener(IPAddress.Any, port);
                server.Start();
                server.Stop();
                return PortStatus.Available;
            }
            catch (SocketException SE)
            {
                if (SE.ErrorCode == 10048)
                    return PortStatus.InUse;
                if (SE.ErrorCode == 10013)
                    return PortStatus.StandardPort;
            }
            return PortStatus.None;
        }

        public static bool IsPortAvailable(int port) 
        {
            if (GetPortStatus(port) == PortStatus.Available)
                return true;
            return false;
        }

        public static bool IsValidMailId(string mailId)
        {
            if(string.IsNullOrEmpty(mailId))
                throw new LibException("Parameter: mailId cannot be null or empty.");

            System.Text.RegularExpressions.Regex EmailValid = new System.Text.RegularExpressions.Regex(@"\b.+@.+\..+\b");
            
            if(EmailValid.IsMatch(mailId))
                return true;

            return false;
        }

        public static bool ListComparer(List<string> list, string item, bool ignoreCase)
        {
            if (list == null)
                throw new LibException("Parameter: list cannot be null");
            if (string.IsNullOrEmpty(item))
                throw new LibException("Parameter: item cannot be null or empty.");

            // With ignoreCase, an upper-cased copy of the list is searched, leaving the caller's
            // list untouched.
            if(ignoreCase)
            {
                List<string> lstTmp = new List<string>(list.Count);
                foreach (string e in list)
                    lstTmp.Add(e.ToUpper());
                item = item.ToUpper();
                if (lstTmp.Contains(item))
                    return true;
            }
            else if (list.Contains(item))
                return true;
            return false;
        }

        public static string ResolveNetworkPath(string networkPath) 
        {
            return IOFunction.ResolveNetworkPath(networkPath);
        }

        /// <summary>
        /// Only the current thread gets the cloned culture with a "dd-MM-yyyy" short date pattern,
        /// which then shapes its culture-based date parsing and formatting.
        /// </summary>
        public static void SetThreadBehaviour()
        {
            System.Globalization.CultureInfo info = (System.Globalization.CultureInfo)System.Globalization.CultureInfo.CurrentCulture.Clone();
            info.DateTimeFormat.ShortDatePattern = "dd-MM-yyyy";
            System.Threading.Thread.CurrentThread.CurrentCulture = info;
        }

        public static bool ValidateMailIds(string addressList, ref string wrongMailId)
        {
            char[] sep = { ';', ',' };
            // Addresses may be separated by ';' or ',' and empty entries are skipped. The first
            // failing address is returned through wrongMailId.
            string[] mailIds = addressList.Split(sep, StringSplitOptions.RemoveEmptyEntries);
            foreach (string id in mailIds)
                if (!IsValidMailId(id))
                {
                    wrongMailId = id;
                    return false;
                }
            return true;
        }
    }
}
