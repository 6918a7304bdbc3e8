/*
 * Carries a report user's web session between requests as XML. WebSession holds the identity, the
 * report chosen, the date range, subtotal options and a raw filter fragment. Its XML constructor
 * and Serialize are written to round-trip, and text fields that may hold XML characters are
 * escaped with XmlSpecial on write and restored with XmlSpecialFree on read. CacheDetails holds
 * the paging state for a cached result table; it is written as a CACHE element inside WEBSESSION
 * and parsed from the same document. Page numbers are derived when IsValid is set and when
 * Serialize runs, so the order in which PageSize, SqlTableSize, IsValid and Navigation are set
 * matters.
 */
using System;
using System.Data;
using System.Text;
using System.Xml;
using JalvaLor.Lib;

namespace ShoperSync
{
    public class WebSession
    {
        #region Members

        #region Private
        string _sessionId;

        string _loginUserId;
        string _shoperUserId;

        string _reportName;
        string _reportPath;
        string _reportTitle;

        string _companyCode;
        string _companyName;

        /// <summary>
        /// Dates are kept as text, exactly as they appear in the XML, and are never parsed here.
        /// </summary>
        string _fromDate;
        string _toDate;

        int _repeatCount;
        bool _subTotal;
        bool _showSubTotal;
        DateType _dateType;

        /// <summary>
        /// Raw inner XML of FILTER.LIST, written back without escaping.
        /// </summary>
        string _filter;

        /// <summary>
        /// The two tables are not part of Serialize, so they do not survive an XML round trip.
        /// </summary>
        DataTable _headerTable;
        DataTable _reportTable;

        /// <summary>
        /// Set to a new or parsed instance by both constructors, so Serialize can call it directly.
        /// </summary>
        CacheDetails _cacheDetails;

        #endregion

        #region Public Properties

        public string SessionId
        {
            get { return _sessionId; }
            set { _sessionId = value; }
        }

        public string LoginUserId
        {
            get { return _loginUserId; }
            set { _loginUserId = value; }
        }

        public string ShoperUserId
        {
            get { return _shoperUserId; }
            set { _shoperUserId = value; }
        }

        public CacheDetails CacheDetails
        {
            get { return _cacheDetails; }
            set { _cacheDetails = value; }
        }

        public string CompanyCode
        {
            get { return _companyCode; }
            set { _companyCode = value; }
        }

        public string CompanyName
        {
            get { return _companyName; }
            set { _companyName = value; }
        }

        public string ReportName
        {
            get { return _reportName; }
            set { _reportName = value; }
        }

        public string ReportPath
        {
            get { return _reportPath; }
            set { _reportPath = value; }
        }

        public string ReportTitle
        {
            get { return _reportTitle; }
            set { _reportTitle = value; }
        }

        /// <summary>
        /// A fixed string; it is neither stored nor serialized.
        /// </summary>
        public string RepeatSeperator
        {
            get { return "`|`"; }
        }

        public int RepeatCount
        {
            get { return _repeatCount; }
            set { _repeatCount = value; }
        }

        public bool SubTotal
        {
            get { return _subTotal; }
            set { _subTotal = value; }
        }

        public bool ShowSubTotal
        {
            get { return _showSubTotal; }
            set { _showSubTotal = value; }
        }

        public DateType DateType
        {
            get { return _dateType; }
            set { _dateType = value; }
        }

        public string FromDate
        {
            get { return _fromDate; }
            set { _fromDate = value; }
        }

        public string ToDate
        {
            get { return _toDate; }
            set { _toDate = value; }
        }

        public string Filter
        {
            get { return _filter; }
            set { _filter = value; }
        }

        /// <summary>
        /// Wraps the filter in its FILTER.LIST element. A null or empty filter is returned
        /// unchanged.
        /// </summary>
        public string FilterXml
        {
            get
            {
                if (!string.IsNullOrEmpty(_filter))
                {
                    return "<FILTER.LIST>" + _filter + "</FILTER.LIST>";
                }
                return _filter;
            }
        }

        public DataTable HeaderTable
        {
            get { return _headerTable; }
            set { _headerTable = value; }
        }

        public DataTable ReportTable
        {
            get { return _reportTable; }
            set { _reportTable = value; }
        }

        #endregion

        #endregion

        #region Constructors

        /// <summary>
        /// Only the cache object is created; every other field keeps its default until set.
        /// </summary>
        public WebSession()
        {
            _cacheDetails = new CacheDetails();
        }

        /// <summary>
        /// Malformed XML makes LoadXml throw. Every element is optional, and a missing or empty
        /// element leaves its field at the default.
        /// </summary>
        public WebSession(string sessionXml)
        {
            XmlDocument sessionDocument = new XmlDocument();
            sessionDocument.LoadXml(sessionXml);

            XmlNode node;
            node = sessionDocument.SelectSingleNode("//WEBSESSION/SESSIONID");
            if (node != null && !string.IsNullOrEmpty(node.InnerText))
            {
                _sessionId = node.InnerText;
            }

            node = sessionDocument.SelectSingleNode("//WEBSESSION/LOGINUSERID");
            if (node != null && !string.IsNullOrEmpty(node.InnerText))
            {
                _loginUserId = node.InnerText;
            }

            node = sessionDocument.SelectSingleNode("//WEBSESSION/SHOPERUSERID");
            if (node != null && !string.IsNullOrEmpty(node.InnerText))
            {
                _shoperUserId = node.InnerText;
            }

            node = sessionDocument.SelectSingleNode("//WEBSESSION/REPORT/NAME");
            if (node != null && !string.IsNullOrEmpty(node.InnerText))
            {
                _reportName = XmlProcessor.XmlSpecialFree(node.InnerText);
            }

            node = sessionDocument.SelectSingleNode("//WEBSESSION/REPORT/PATH");
            if (node != null && !string.IsNullOrEmpty(node.InnerText))
            {
                _reportPath = XmlProcessor.XmlSpecialFree(node.InnerText);
            }

            node = sessionDocument.SelectSingleNode("//WEBSESSION/REPORT/TITLE");
            if (node != null && !string.IsNullOrEmpty(node.InnerText))
            {
                _reportTitle = XmlProcessor.XmlSpecialFree(node.InnerText);
            }

            node = sessionDocument.SelectSingleNode("//WEBSESSION/REPORT/COMPANYCODE");
            if (node != null && !string.IsNullOrEmpty(node.InnerText))
            {
                _companyCode = node.InnerText;
            }

            node = sessionDocument.SelectSingleNode("//WEBSESSION/REPORT/COMPANYNAME");
            if (node != null && !string.IsNullOrEmpty(node.InnerText))
            {
                _companyName = XmlProcessor.XmlSpecialFree(node.InnerText);
            }

            node = sessionDocument.SelectSingleNode("//WEBSESSION/REPORT/DATETYPE");
            if (node != null && !string.IsNullOrEmpty(node.InnerText))
            {
                // Matches the enum name without regard to case; an unknown name throws
                // ArgumentException.
                _dateType = (DateType)Enum.Parse(typeof(DateType), node.InnerText, true);
            }

            node = sessionDocument.SelectSingleNode("//WEBSESSION/REPORT/FROMDATE");
            if (node != null && !string.IsNullOrEmpty(node.InnerText))
            {
                _fromDate = node.InnerText;
            }

            node = sessionDocument.SelectSingleNode("//WEBSESSION/REPORT/TODATE");
            if (node != null && !string.IsNullOrEmpty(node.InnerText))
            {
                _toDate = node.InnerText;
            }

            node = sessionDocument.SelectSingleNode("//WEBSESSION/REPORT/SHOWSUBTOTAL");
            if (node != null && !string.IsNullOrEmpty(node.InnerText))
            {
                // Accepts "True" or "False" in any case, which matches the bool text that
                // Serialize writes.
                _showSubTotal = Convert.ToBoolean(node.InnerText);
            }

            node = sessionDocument.SelectSingleNode("//WEBSESSION/REPORT/SUBTOTAL");
            if (node != null && !string.IsNullOrEmpty(node.InnerText))
            {
                _subTotal = Convert.ToBoolean(node.InnerText);
            }

            node = sessionDocument.SelectSingleNode("//WEBSESSION/REPORT/REPEATCOUNT");
            if (node != null && !string.IsNullOrEmpty(node.InnerText))
            {
                // Non-numeric text throws FormatException.
                _repeatCount = Convert.ToInt32(node.InnerText);
            }

            node = sessionDocument.SelectSingleNode("//WEBSESSION/FILTER.LIST");
            // The test uses InnerText, so a filter made only of empty elements counts as absent
            // even though it contains markup.
            if (node != null && !string.IsNullOrEmpty(node.InnerText))
            {
                // InnerXml keeps the child markup, so Serialize can write it back inside
                // FILTER.LIST unchanged.
                _filter = node.InnerXml;
            }

            // Passes the whole document, and CacheDetails finds its values with //CACHE paths. A
            // session without a CACHE element gives a cache with default values.
            _cacheDetails = new CacheDetails(sessionDocument.DocumentElement.OuterXml);
        }

        #endregion

        #region Serialize

        /// <summary>
        /// Produces the XML that the string constructor reads. Only name, path, title and company
        /// name are escaped; the IDs, company code, dates and filter are written raw, so their text
        /// must not break the XML. DateType is written by enum name, and null fields become empty
        /// elements, which the reader treats as absent.
        /// </summary>
        public string Serialize()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("<WEBSESSION>");

            sb.Append("<SESSIONID>").Append(_sessionId).Append("</SESSIONID>");
            sb.Append("<LOGINUSERID>").Append(_loginUserId).Append("</LOGINUSERID>");
            sb.Append("<SHOPERUSERID>").Append(_shoperUserId).Append("</SHOPERUSERID>");

            sb.Append("<REPORT>");
            sb.Append("<NAME>").Append(XmlProcessor.XmlSpecial(_reportName)).Append("</NAME>");
            sb.Append("<PATH>").Append(XmlProcessor.XmlSpecial(_reportPath)).Append("</PATH>");
            sb.Append("<TITLE>").Append(XmlProcessor.XmlSpecial(_reportTitle)).Append("</TITLE>");
            sb.Append("<COMPANYCODE>").Append(_companyCode).Append("</COMPANYCODE>");
            sb.Append("<COMPANYNAME>").Append(XmlProcessor.XmlSpecial(_companyName)).Append("</COMPANYNAME>");
            sb.Append("<DATETYPE>").Append(_dateType).Append("</DATETYPE>");
            sb.Append("<FROMDATE>").Append(_fromDate).Append("</FROMDATE>");
            sb.Append("<TODATE>").Append(_toDate).Append("</TODATE>");
            sb.Append("<SHOWSUBTOTAL>").Append(_showSubTotal).Append("</SHOWSUBTOTAL>");
            sb.Append("<SUBTOTAL>").Append(_subTotal).Append("</SUBTOTAL>");
            sb.Append("<REPEATCOUNT>").Append(_repeatCount).Append("</REPEATCOUNT>");
            sb.Append("</REPORT>");

            sb.Append("<FILTER.LIST>");
            sb.Append(_filter);
            sb.Append("</FILTER.LIST>");

            // Serializing the cache also recomputes its PageStartingNumber from the current
            // navigation before writing.
            sb.Append(_cacheDetails.Serialize());

            sb.Append("</WEBSESSION>");

            return sb.ToString();
        }
        #endregion
    }

    /// <summary>
    /// Paging state for a result table cached in SQL: the table's name and row count, the page
    /// size, the current page and the first row number of that page.
    /// </summary>
    public class CacheDetails
    {
        #region Members

        #region Private
        int _pageSize;
        int _pageStartingNumber;

        /// <summary>
        /// Set to the current table name whenever the cache is marked invalid. In that state it is
        /// the only table name Serialize writes.
        /// </summary>
        string _oldSqlTableName;
        string _sqlTableName;
        int _sqlTableSize;

        int _pageNumber;
        int _totalPages;
        PageNavigation _navigation;

        bool _isValid;

        #endregion

        #region Public Properties
        public int PageSize
        {
            set { _pageSize = value; }
            get { return _pageSize; }
        }

        public int PageStartingNumber
        {
            get { return _pageStartingNumber; }
            set { _pageStartingNumber = value; }
        }

        public string OldSqlTableName
        {
            set { _oldSqlTableName = value; }
            get { return _oldSqlTableName; }
        }

        public string SqlTableName
        {
            get { return _sqlTableName; }
            set { _sqlTableName = value; }
        }

        public int SqlTableSize
        {
            get { return _sqlTableSize; }
            set { _sqlTableSize = value; }
        }

        public int PageNumber
        {
            get { return _pageNumber; }
            set { _pageNumber = value; }
        }

        public PageNavigation Navigation
        {
            set { _navigation = value; }
            get { return _navigation; }
        }

        /// <summary>
        /// Read-only. Only the IsValid setter sets it, and it is not serialized, so it is rebuilt
        /// on load.
        /// </summary>
        public int TotalPages
        {
            get { return _totalPages; }
        }

        /// <summary>
        /// Setting false keeps the current table name as the old one and resets paging to page 1
        /// with no navigation. Setting true computes the page count from SqlTableSize and PageSize,
        /// so set both first. An empty table gives 1 page, and a PageSize of 0 with rows present
        /// throws DivideByZeroException.
        /// </summary>
        public bool IsValid
        {
            get { return _isValid; }
            set
            {
                _isValid = value;
                if (!_isValid)
                {
                    _oldSqlTableName = _sqlTableName;

                    _pageNumber = 1;
                    _totalPages = 1;
                    _pageStartingNumber = 1;
                    _navigation = PageNavigation.None;
                }
                else
                {
                    if (_sqlTableSize == 0)
                    {
                        _totalPages = 1;
                    }
                    else
                    {
                        // Decimal division keeps the fraction until Ceiling runs: 45 rows at 20
                        // per page gives 2.25, which becomes 3 pages.
                        decimal totalPages = Math.Ceiling(Convert.ToDecimal(_sqlTableSize) / _pageSize);
                        _totalPages = Convert.ToInt32(totalPages);
                    }
                }
            }
        }
        #endregion

        #endregion

        #region Constructors

        public CacheDetails()
        {
        }

        /// <summary>
        /// Null or empty text leaves every field at its default. PageNumber and Navigation are not
        /// read, so they start at their defaults after loading.
        /// </summary>
        public CacheDetails(string cacheXml)
        {
            if (string.IsNullOrEmpty(cacheXml))
            {
                return;
            }

            XmlDocument sessionDocument = new XmlDocument();
            sessionDocument.LoadXml(cacheXml);

            XmlNode node;
            node = sessionDocument.SelectSingleNode("//CACHE/ISVALID");
            if (node != null && !string.IsNullOrEmpty(node.InnerText))
            {
                _isValid = Convert.ToBoolean(node.InnerText);
            }

            node = sessionDocument.SelectSingleNode("//CACHE/PAGESIZE");
            if (node != null && !string.IsNullOrEmpty(node.InnerText))
            {
                _pageSize = Convert.ToInt32(node.InnerText);
            }

            node = sessionDocument.SelectSingleNode("//CACHE/PAGESTARTINGNUMBER");
            if (node != null && !string.IsNullOrEmpty(node.InnerText))
            {
                _pageStartingNumber = Convert.ToInt32(node.InnerText);
            }

            node = sessionDocument.SelectSingleNode("//CACHE/OLDSQLTABLENAME");
            if (node != null && !string.IsNullOrEmpty(node.InnerText))
            {
                _oldSqlTableName = node.InnerText;
            }

            node = sessionDocument.SelectSingleNode("//CACHE/SQLTABLENAME");
            if (node != null && !string.IsNullOrEmpty(node.InnerText))
            {
                _sqlTableName = node.InnerText;
            }

            node = sessionDocument.SelectSingleNode("//CACHE/SQLTABLESIZE");
            if (node != null && !string.IsNullOrEmpty(node.InnerText))
            {
                _sqlTableSize = Convert.ToInt32(node.InnerText);
            }

            // A valid cache gets its page count back from the table and page sizes.
            if (_isValid)
            {
                IsValid = true;
            }
        }

        #endregion

        #region Serialize

        /// <summary>
        /// Runs CalculatePageNumber first so the written starting row reflects the requested
        /// navigation. An invalid cache writes only the old table name, and a valid one writes only
        /// the current name and size. So after reloading an invalid cache, SqlTableName is unset.
        /// </summary>
        public string Serialize()
        {
            CalculatePageNumber();

            StringBuilder sb = new StringBuilder();

            sb.Append("<CACHE>");

            sb.Append("<ISVALID>").Append(_isValid).Append("</ISVALID>");
            sb.Append("<PAGESIZE>").Append(_pageSize).Append("</PAGESIZE>");
            sb.Append("<PAGESTARTINGNUMBER>").Append(_pageStartingNumber).Append("</PAGESTARTINGNUMBER>");

            if (!_isValid)
            {
                sb.Append("<OLDSQLTABLENAME>").Append(_oldSqlTableName).Append("</OLDSQLTABLENAME>");
            }
            else
            {
                sb.Append("<SQLTABLENAME>").Append(_sqlTableName).Append("</SQLTABLENAME>");
                sb.Append("<SQLTABLESIZE>").Append(_sqlTableSize).Append("</SQLTABLESIZE>");
            }

            sb.Append("</CACHE>");

            return sb.ToString();
        }

        #endregion

        /// <summary>
        /// Converts a 1-based page number into its first row: page 3 at 20 rows per page gives
        /// (3-1)*20+1 = 41. Next, Previous and Custom all use the PageNumber already set, so
        /// callers set the target page first. Last uses TotalPages, and First always gives 1.
        /// </summary>
        private void CalculatePageNumber()
        {
            if (_navigation == PageNavigation.None)
            {
                return;
            }

            switch (_navigation)
            {
                case PageNavigation.Next:
                    _pageStartingNumber = ((_pageNumber - 1) * _pageSize) + 1;
                    return;
                case PageNavigation.Previous:
                    _pageStartingNumber = ((_pageNumber - 1) * _pageSize) + 1;
                    return;
                case PageNavigation.First:
                    _pageStartingNumber = 1;
                    return;
                case PageNavigation.Last:
                    _pageStartingNumber = ((_totalPages - 1) * _pageSize) + 1;
                    return;
                case PageNavigation.Custom:
                    _pageStartingNumber = ((_pageNumber - 1) * _pageSize) + 1;
                    return;
                default:
                    return;
            }
        }
    }
}
