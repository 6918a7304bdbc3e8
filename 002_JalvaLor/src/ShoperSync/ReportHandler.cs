#region References

using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

using System.Data;

using Microsoft.Web.Services3;

using JalvaLor.Lib;
using JalvaLor.Lib.ShoperWebService;
using JalvaLor.Lib.FilterCollections;

#endregion References

namespace ShoperSync
{
	/// <summary>
	/// 
	/// </summary>
	public class ReportHandler
	{
        #region Constructor

		/// <summary>
		/// Authenticates the user and holds a session id for further communication
		/// </summary>
		/// <param name="uri"></param>
		/// <param name="userId"></param>
		/// <param name="password"></param>
		public ReportHandler(string uri, string userId, string password, bool singleSignOn)
		{
			this._session = new WebSession();
			this._defaultDic = new Dictionary<string, string>();
			this._service = new IntegrationServiceWse(uri);
			// The timeout is 900000 ms, which is 15 minutes, set to allow for long report queries.
			this._service.Timeout = 900000;
			this._session.LoginUserId = this._userId = userId;

			// Without single sign-on, the user name and password are sent through a WSE username
			// policy. With single sign-on, the service maps the given name to a shoper user id
			// instead.
			if (singleSignOn == false)
			{
				UsernameClientAssertion assertion = new UsernameClientAssertion(userId, password, "ReportHandler", true);
				Microsoft.Web.Services3.Design.Policy policy = new Microsoft.Web.Services3.Design.Policy();
				policy.Assertions.Add(assertion);
				this._service.SetPolicy(policy);
			}
			else
			{
				this._userId = this._service.GetUserId(userId);
				if (string.IsNullOrEmpty(this._userId) == true)
				{
					throw new System.ArgumentException("User Name provided for SingleSignOn is invalid [No shoper UserId mapped for this user].");
				}
			}

			// The login uses the mapped id, so in single sign-on mode it may differ from
			// LoginUserId.
			this._session.SessionId = this._service.Login(this._userId);
			this._session.ShoperUserId = this._userId;
			this._datePresetsTable = this._service.GetDatePresetsTable().Tables[0];

			// The last preset row carries the server date in TO_DATE_FORMULA. It is read into
			// ShoperDate and then removed, so the preset list shows only real presets. An empty
			// table throws here.
			this._shoperDate = Convert.ToDateTime(this._datePresetsTable.Rows[this._datePresetsTable.Rows.Count - 1]["TO_DATE_FORMULA"]);
			this._datePresetsTable.Rows.RemoveAt(this._datePresetsTable.Rows.Count - 1);
		}

		#endregion

		#region Exported Public Methods

		/// <summary>
		/// Get the list of all Reports
		/// </summary>
		/// <returns>Returns List of KeyValuePairs.
		/// 'Key' contains the CategoryName and
		/// 'Value' contains list of report names for that Category
		/// </returns>
		public KeyValuePair<string,string[]>[] GetAllConfigurationNames()
		{
			// The menu is built once and then cached; later calls return the same list without
			// asking the service.
			if (this._reportMenuList == null)
			{
				// The service is asked first, so a failed call leaves no empty menu cached.
				string response = this._service.GetConfigurationNames(this._userId);
				this._reportMenuList = new List<KeyValuePair<string, string[]>>();

				if (!string.IsNullOrEmpty(response))
				{
					System.Xml.XmlDocument reportMenuXml = new XmlDocument();
					reportMenuXml.LoadXml(response);

					XmlNodeList categoryList = reportMenuXml.SelectNodes("//ENVELOPE/CATEGORY");

					foreach (XmlNode categoryNode in categoryList)
					{
						string category = null;
						List<string> reportList = new List<string>();

						// The category name is taken from the first child node, so the order of
						// elements in the response matters.
						category = categoryNode.FirstChild.InnerText;
						XmlNodeList reportNodeList = categoryNode.SelectNodes("CONFIGURATION/NAME");

						foreach (XmlNode reportNode in reportNodeList)
						{
							reportList.Add(reportNode.InnerText);
						}
						// Categories with no reports are left out, both from the menu and from the
						// default dictionary.
						if (reportList.Count > 0)
						{
							XmlNode defaultNode = categoryNode.SelectSingleNode("CONFIGURATION[ISDEFAULT='True']/NAME");
							if (defaultNode != null)
							{
								// Dictionary.Add throws if a category name repeats in the
								// response.
								this._defaultDic.Add(category, defaultNode.InnerText);
							}
							else
							{
								// When no report is marked ISDEFAULT='True', the first listed
								// report becomes the default.
								this._defaultDic.Add(category, reportList[0]);
							}
							this._reportMenuList.Add(new KeyValuePair<string, string[]>(category, reportList.ToArray()));
						}
					}
				}
			}
			return this._reportMenuList.ToArray();
		}

		/// <summary>
		/// Returns The Default Report Name For Any The Category
		/// </summary>
		/// <param name="category">Category</param>
		/// <returns>The Default Report Name For the Specified Category</returns>
		public string GetDefaultReportName(string category)
		{
			string result = null;
			if (!string.IsNullOrEmpty(category))
			{
				this._defaultDic.TryGetValue(category, out result);
			}
			return result;
		}

		/// <summary>
		/// Returns List of Filter Names for the user this session works on
		/// </summary>
		/// <returns>List of Filter Names and the type of filter</returns>
		public KeyValuePair<string, string[]>[] GetFilterNames()
		{
			List<KeyValuePair<string, string[]>> filterList = new List<KeyValuePair<string, string[]>>();

			DataSet[] dataSetArr = this._service.GetFilterTables(this._userId);

			// The array is indexed by KindOfFilter values, so the service must return location and
			// item sets at those positions.
			if (dataSetArr.Length > 0)
			{
				this._locationFilter = new LocationFilter(dataSetArr[(int) KindOfFilter.Location]);
				filterList.Add(this._locationFilter.GetFilterNames());

				this._itemFilter = new ItemFilter(dataSetArr[(int) KindOfFilter.Item]);
				filterList.Add(this._itemFilter.GetFilterNames());
			}

			return filterList.ToArray();

		}

		/// <summary>
		/// To get the filter table for the given filter name
		/// </summary>
		/// <param name="filterName"></param>
		/// <returns></returns>
		public DataTable GetFilterTable(string filterName)
		{
			// The location filters are searched first, so a name that exists in both gives the
			// location table. Calls that need filters only work after GetFilterNames has run;
			// before that the filters are null.
			DataTable dt = this._locationFilter.GetTable(filterName);
			if (dt == null)
			{
				dt = this._itemFilter.GetTable(filterName);
			}
			return dt;
		}

		/// <summary>
		/// Retrieve all the Date Preset Captions in <see cref="string[]"/>
		/// </summary>
		/// <returns>Array of string</returns>
		public string[] GetDatePresetsList()
		{
			List<string> presetList = new List<string>();
			foreach (DataRow row in this._datePresetsTable.Rows)
			{
				presetList.Add(Convert.ToString(row["CAPTION"]));
			}
			return presetList.ToArray();
		}

		/// <summary>
		/// Gets the from date and to date corresponding to the Date Preset 'preset'
		/// </summary>
		/// <param name="preset">The Date Preset Caption</param>
		/// <param name="fromDate"></param>
		/// <param name="toDate"></param>
		public void GetDatesForPreset(string preset, ref string fromDate, ref string toDate)
		{
			// Single quotes are doubled so the caption cannot break the DataTable.Select
			// expression, e.g. "Today's" becomes "Today''s".
			string selectString = "CAPTION = '" + EscapeFilterValue(preset) + "'";
			DataRow[] dr = this._datePresetsTable.Select(selectString);

			// When no preset matches, the ref values are left unchanged.
			if (dr.Length > 0)
			{
				fromDate = Convert.ToString(dr[0]["FROM_DATE_FORMULA"]);
				toDate = Convert.ToString(dr[0]["TO_DATE_FORMULA"]);
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="fromDate"></param>
		/// <param name="toDate"></param>
		/// <param name="preset"></param>
		/// <returns></returns>
		public string GetPresetForDates(string fromDate, string toDate, ref string preset)
		{
			string selectString = "FROM_DATE_FORMULA = '" + EscapeFilterValue(fromDate) + "' AND TO_DATE_FORMULA = '" + EscapeFilterValue(toDate) + "'";
			DataRow[] rowArr = this._datePresetsTable.Select(selectString);
			// The first matching row wins; with no match the preset passed in comes back
			// unchanged.
			if (rowArr.Length > 0)
			{
				preset = Convert.ToString(rowArr[0]["CAPTION"]);
			}
			return preset;
		}

        /// <summary>
        /// Returns existing cache (if cache is valid) as a DataTable Object
        /// </summary>
        /// <returns></returns>
		public DataTable FetchCompleteReport()
		{
            DataTable table = null;
			// Only a valid cache is fetched; otherwise the result is null.
			if (this._session.CacheDetails.IsValid == true)
			{
                //Reset required property values.
                PageNavigation pageNavigation = this._session.CacheDetails.Navigation;
                int pageNumber = this._session.CacheDetails.PageNumber;
                int pageSize = this._session.CacheDetails.PageSize;
                
                this._session.CacheDetails.Navigation = PageNavigation.Custom;
                this._session.CacheDetails.PageNumber = 1;
                //Set pagesize as cachevalue so that web service will not cache whole SqlTableSize again
                this._session.CacheDetails.PageSize = this._session.CacheDetails.SqlTableSize;
                
                string sessionXml;
                try
                {
                    table = this._service.GetData(this._userId, this._session.Serialize(), out sessionXml).Tables[0];
                }
                finally
                {
                    //Reset back values, also when the call fails.
                    this._session.CacheDetails.Navigation = pageNavigation;
                    this._session.CacheDetails.PageNumber = pageNumber;
                    this._session.CacheDetails.PageSize = pageSize;
                }
			}
			return table;
		}

        /// <summary>
        /// Fetches the ReportTable for the reportName
        /// </summary>
        /// <param name="reportName">Name of the report to Fetch</param>
		public void FetchReport(string reportName)
		{
			this.FetchReportFromService(reportName, null, null, false);
		}

        /// <summary>
        /// Fetches report from the service.
        /// </summary>
        /// <param name="reportName">Report Name</param>
        /// <param name="fromDate">From date for report if any, null if no date</param>
        /// <param name="toDate">To date for report if any, null if no date</param>
        /// <param name="isCacheCall">denotes if the call is from caching</param>
		public void FetchReport(string reportName, string fromDate, string toDate, bool isCacheCall)
		{
			this.FetchReportFromService(reportName, fromDate, toDate, isCacheCall);
		}

        /// <summary>
        /// Closes the Current Session.
        /// </summary>
        /// <returns></returns>
        public bool Logout()
		{
			return this._service.Logout(this._userId, this._session.SessionId);
		}

		/// <summary>
		/// Resets all the filters set in server
		/// </summary>
		public void ResetFilter()
		{
			this._locationFilter.Reset();
			this._itemFilter.Reset();
			// Clearing the XML means the next fetch sends no filter, even if ApplyFilter is true.
			this._filterXml = null;
		}

		/// <summary>
		/// Sets the filter in the server
		/// </summary>
		public void SetFilter()
		{
			StringBuilder builder = new StringBuilder();

			List<KeyValuePair<string, string>> filterList = new List<KeyValuePair<string, string>>();
			this._locationFilter.GetFilter(filterList);
			this._itemFilter.GetFilter(filterList);

			// An empty filter list still gives an empty string, which FetchReportFromService
			// treats as no filter.
			if (filterList.Count > 0)
			{
				foreach (KeyValuePair<string, string> filter in filterList)
				{
					builder.Append("<FILTER>");
					builder.Append("<NAME>").Append(XmlProcessor.XmlSpecial(filter.Key)).Append("</NAME>");
					builder.Append("<VALUE>").Append(XmlProcessor.XmlSpecial(filter.Value)).Append("</VALUE>");
					builder.Append("</FILTER>");
				}
			}

			this._filterXml = builder.ToString();
		}

        /// <summary>
        /// Method which sets the SubTotal option
        /// </summary>
        /// <param name="subTotalRequired">indicates whether to set SubTotal</param>
        /// <returns></returns>
		public bool SetSubTotal(bool subTotalRequired)
		{
			if (this._session.SubTotal != subTotalRequired)
			{
				this._session.SubTotal = subTotalRequired;
				// Changing the sub-total option refetches the current report at once, using the
				// dates held in the session.
				this.FetchReportFromService(this._session.ReportName, this._session.FromDate, this._session.ToDate, false);
				return true;
			}
			return false;
		}

		#endregion Exported Public Methods

		#region Internal Methods

		/// <summary>
		/// Fetches a report from Shopr Service.
		/// </summary>
		/// <param name="reportName">Report Name</param>
        /// <param name="fromDate">From date for report if any, null if no date</param>
        /// <param name="toDate">To date for report if any, null if no date</param>
        /// <param name="isCacheCall">denotes if the call is from caching</param>
		private void FetchReportFromService(string reportName, string fromDate, string toDate, bool isCacheCall)
        {
            if (isCacheCall == false)
            {
                // A new request marks the cache invalid and clears the header, so nothing from the
                // old report is reused. A cache call keeps the old header.
                this._session.CacheDetails.IsValid = false;
                this._session.HeaderTable = null;
            }

            this._session.ReportName = reportName;
			// The previous report path is kept when it already contains this report name, so
			// drill-down paths are kept; otherwise it restarts at the report name.
			this._session.ReportPath = ((!string.IsNullOrEmpty(this._session.ReportPath)) && this._session.ReportPath.Contains(reportName)) ? (this._session.ReportPath) : (this._session.ReportName);
			this._session.FromDate = fromDate;
			this._session.ToDate = toDate;
			if (!string.IsNullOrEmpty(this._filterXml) && this._applyFilter)
			{
				this._session.Filter = this._filterXml;
			}
			else
			{
				this._session.Filter = null;
			}

            string sessionXml = null;
            DataSet result = this._service.GetData(this._userId, this._session.Serialize(), out sessionXml);
			this._session.ReportTable = result.Tables["ReportTable"];
			// The old header is kept when the service sends none.
			this._session.HeaderTable = (result.Tables["HeaderTable"] != null) ? (result.Tables["HeaderTable"]) : (this._session.HeaderTable);
            // The returned session string is parsed, and the server's values replace the request
            // dates and options, so FromDate and ToDate may differ from what was asked.
            WebSession session = new WebSession(sessionXml);
			this._session.ReportTitle = session.ReportTitle;
			this._session.CompanyCode = session.CompanyCode;
			this._session.CompanyName = session.CompanyName;
			this._session.DateType = session.DateType;
			this._session.FromDate = session.FromDate;
			this._session.ToDate = session.ToDate;
			this._session.ShowSubTotal = session.ShowSubTotal;
			this._session.SubTotal = session.SubTotal;
			this._session.RepeatCount = session.RepeatCount;
			this._session.CacheDetails.SqlTableName = session.CacheDetails.SqlTableName;
			this._session.CacheDetails.SqlTableSize = session.CacheDetails.SqlTableSize;
            
            // The cache is marked valid only after a successful call; if GetData throws, a
            // non-cache call leaves the cache invalid.
            this._session.CacheDetails.IsValid = true;
            
		}

		private static string EscapeFilterValue(string value)
		{
			return (value ?? string.Empty).Replace("'", "''");
		}

		#endregion Internal Methods

		#region Exported Properties

		/// <summary>
		/// Denotes the state of the user for which filter has to be applied
		/// </summary>
		public bool ApplyFilter
		{
			get
			{
				return this._applyFilter;
			}
			set
			{
				this._applyFilter = value;
			}
		}

		/// <summary>
		/// Returns the server time from <see cref="IntegrationServiceWse"/>
		/// </summary>
		public DateTime ShoperDate
		{
			get
			{
				return this._shoperDate;
			}
		}

		/// <summary>
		/// The object hold the current caching detail of the Web Service.
		/// </summary>
		public CacheDetails CacheDetails
		{
			get
			{
				return this._session.CacheDetails;
			}
		}

		/// <summary>
		/// The current WebSession Object
		/// </summary>
		public WebSession Session
		{
			get
			{
				return this._session;
			}
		}
		#endregion Exported Properties

		#region

		private IntegrationServiceWse _service;
		private LocationFilter _locationFilter;
		private ItemFilter _itemFilter;
        private DataTable _datePresetsTable;
		private Dictionary<string, string> _defaultDic;
		private List<KeyValuePair<string, string[]>> _reportMenuList;
		private WebSession _session;
		private string _filterXml;
		private DateTime _shoperDate;
		private string _userId;
		private bool _applyFilter;

		#endregion Local Members

	}//end of ReportHandler class
}//end of namespace ShoperSync
