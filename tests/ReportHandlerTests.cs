/*
 * Tests ReportHandler against one WebServiceStandIn that xUnit creates once for the class and
 * hands to each test through the constructor. Each test logs in through Login, which sets the
 * cache page size before any fetch. It then drives the handler through menus, date presets,
 * filters, paging, subtotals, logout and session serialization, reading results from
 * Session.ReportTable through Column. Filter tests must call GetFilterNames before GetFilterTable
 * or SetFilter. Daily Sales for 2026-01-01 to 2026-01-05 holds ten rows, two per date, so a page
 * size of four gives pages of 4, 4 and 2 rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.Services.Protocols;
using System.Xml.Linq;
using ShoperSync;
using Xunit;

namespace Tests
{
    public class ReportHandlerTests : IClassFixture<WebServiceStandIn>
    {
        private readonly WebServiceStandIn _service;

        public ReportHandlerTests(WebServiceStandIn service)
        {
            _service = service;
        }

        /// <summary>Logs in and sets the page size, as a caller must before the first fetch.</summary>
        private ReportHandler Login(int pageSize = 4)
        {
            ReportHandler handler = new ReportHandler(_service.Uri, "manager", "report-secret", false);
            // A page size of 4 is what the paging assertions below are counted against; a test
            // that needs every row on one page passes 20.
            handler.CacheDetails.PageSize = pageSize;
            return handler;
        }

        private static string[] Column(ReportHandler handler, string column)
        {
            // Convert.ToString turns a DBNull cell into an empty string, so the result has one
            // entry per row in table order.
            return handler.Session.ReportTable.Rows.Cast<DataRow>().Select(row => Convert.ToString(row[column])).ToArray();
        }

        [Theory]
        [InlineData("manager", "report-secret", false)]
        [InlineData(@"CORP\asha", null, true)]
        public void LoginLoadsTheServerDateAndTheDatePresets(string user, string password, bool singleSignOn)
        {
            // The second case signs on with a domain account and no password; both cases are
            // expected to end up as the Shoper user manager.
            ReportHandler handler = new ReportHandler(_service.Uri, user, password, singleSignOn);

            // The server date is only checked to lie within five minutes either side of the local
            // clock.
            Assert.InRange(handler.ShoperDate, DateTime.Now.AddMinutes(-5), DateTime.Now.AddMinutes(5));
            Assert.Equal(new[] { "Opening Days", "January 2026", "December 2025" }, handler.GetDatePresetsList());
            Assert.Equal("manager", handler.Session.ShoperUserId);
        }

        [Fact]
        public void MenuListsTheCategoriesWithTheirDefaultReports()
        {
            ReportHandler handler = Login();

            // Each entry pairs a category with its report names; the default report need not be
            // the first name, as Sales shows with Sales Register second.
            KeyValuePair<string, string[]>[] menu = handler.GetAllConfigurationNames();

            Assert.Equal(new[] { "Sales", "Stock" }, menu.Select(category => category.Key));
            Assert.Equal(new[] { "Daily Sales", "Sales Register" }, menu[0].Value);
            Assert.Equal("Sales Register", handler.GetDefaultReportName("Sales"));
            Assert.Equal("Stock Position", handler.GetDefaultReportName("Stock"));
        }

        [Fact]
        public void APresetGivesItsDatesAndTheDatesGiveThePreset()
        {
            ReportHandler handler = Login();
            string from = null, to = null, preset = null;

            // from and to start as null and are filled through ref; the reverse lookup then takes
            // the same pair and must name the same preset.
            handler.GetDatesForPreset("Opening Days", ref from, ref to);

            Assert.Equal(new[] { "2026-01-01", "2026-01-03" }, new[] { from, to });
            Assert.Equal("Opening Days", handler.GetPresetForDates(from, to, ref preset));
        }

        [Fact]
        public void TickedFilterRowsNarrowTheReportAndResetWidensIt()
        {
            ReportHandler handler = Login(20);

            // GetFilterNames loads the filter sets and must run first, as
            // FiltersNeedTheFilterNamesFirst shows.
            KeyValuePair<string, string[]>[] names = handler.GetFilterNames();
            // Unticking region R2 (Status 0) is expected to trim the Showroom level to S01 and
            // S02, which is fetched next.
            handler.GetFilterTable("Region").Select("Code = 'R2'")[0]["Status"] = 0;
            DataTable showrooms = handler.GetFilterTable("Showroom");
            // SetFilter takes the ticked rows and ApplyFilter makes the next fetch use them; with
            // only R1 ticked every report row carries RegionCode R1.
            handler.SetFilter();
            handler.ApplyFilter = true;
            handler.FetchReport("Daily Sales");

            Assert.Equal(new[] { "Locations", "Items" }, names.Select(set => set.Key));
            Assert.Equal(new[] { "Region", "Showroom" }, names[0].Value);
            Assert.Equal(new[] { "S01", "S02" }, showrooms.Rows.Cast<DataRow>().Select(row => row["Code"]));
            Assert.Equal(new[] { "R1" }, Column(handler, "RegionCode").Distinct());

            // After ResetFilter the same fetch returns all ten rows for the default dates, which
            // fit on one page of 20.
            handler.ResetFilter();
            handler.FetchReport("Daily Sales");

            Assert.Equal(10, handler.Session.ReportTable.Rows.Count);
        }

        [Fact]
        public void ALevelWithNothingTickedOpensAgainAfterItsParentChanged()
        {
            ReportHandler handler = Login();
            handler.GetFilterNames();
            // Every showroom is unticked first, leaving that level with nothing ticked; changing
            // the parent region afterwards is expected to list S01 and S02 again rather than an
            // empty level.
            foreach (DataRow row in handler.GetFilterTable("Showroom").Rows)
            {
                row["Status"] = 0;
            }
            handler.GetFilterTable("Region").Select("Code = 'R2'")[0]["Status"] = 0;

            Assert.Equal(new[] { "S01", "S02" }, handler.GetFilterTable("Showroom").Rows.Cast<DataRow>().Select(row => row["Code"]));
        }

        [Fact]
        public void FetchAppliesTheDatesAndPagesThroughTheCache()
        {
            ReportHandler handler = Login();

            // Two dates with two rows each give four rows, one full page; passing true, as in the
            // loop below, pages through the cached result by Navigation and PageNumber.
            handler.FetchReport("Daily Sales", "2026-01-02", "2026-01-03", false);

            Assert.Equal(new[] { "2026-01-02", "2026-01-02", "2026-01-03", "2026-01-03" }, Column(handler, "Date"));
            Assert.Equal("Daily Sales by Showroom", handler.Session.ReportTitle);
            Assert.Equal(DateType.DateRange, handler.Session.DateType);

            handler.FetchReport("Daily Sales");
            // Fetching without dates falls back to 2026-01-01 to 2026-01-05, ten rows, so
            // TotalPages is ceil(10 / 4) = 3.
            Assert.Equal(new[] { "2026-01-01", "2026-01-05", "3" }, new[] { handler.Session.FromDate, handler.Session.ToDate, handler.CacheDetails.TotalPages.ToString() });
            List<string> firstDates = new List<string>();
            // Pages start at rows 1, 5 and 9, whose dates are 2026-01-01, 2026-01-03 and
            // 2026-01-05. First and Last are expected to ignore the PageNumber set with them:
            // First with 3 lands on page 1 and Last with 1 on page 3.
            foreach (var step in new[] { Tuple.Create(PageNavigation.Next, 2), Tuple.Create(PageNavigation.Previous, 1),
                Tuple.Create(PageNavigation.Custom, 3), Tuple.Create(PageNavigation.First, 3), Tuple.Create(PageNavigation.Last, 1) })
            {
                handler.CacheDetails.Navigation = step.Item1;
                handler.CacheDetails.PageNumber = step.Item2;
                handler.FetchReport("Daily Sales", handler.Session.FromDate, handler.Session.ToDate, true);
                firstDates.Add(Column(handler, "Date")[0]);
            }

            Assert.Equal(new[] { "2026-01-03", "2026-01-01", "2026-01-05", "2026-01-01", "2026-01-05" }, firstDates);
        }

        [Fact]
        public void FetchCompleteReportGivesEveryRowAndSubTotalRefetches()
        {
            ReportHandler handler = Login();
            handler.FetchReport("Stock Position");

            // FetchCompleteReport returns all four rows at once and is checked to leave PageSize
            // at 4.
            Assert.Equal(4, handler.FetchCompleteReport().Rows.Count);
            Assert.Equal(4, handler.CacheDetails.PageSize);
            // SetSubTotal is expected to return true when it turns subtotals on and false when
            // they are already on; a total row then follows each showroom.
            Assert.True(handler.SetSubTotal(true));
            Assert.False(handler.SetSubTotal(true));
            Assert.Equal(new[] { "S01", "S01 Total", "S02", "S02 Total" }, Column(handler, "ShowroomCode"));
            // Row 1 of the complete report is the S01 Total row, whose Qty is expected as the
            // string 10.
            Assert.Equal("10", handler.FetchCompleteReport().Rows[1]["Qty"]);
        }

        [Fact]
        public void LogoutEndsTheSession()
        {
            ReportHandler handler = Login();

            // The first logout ends the session and returns true; a second finds none and returns
            // false, and later fetches are refused with a SoapException.
            Assert.True(handler.Logout());
            Assert.False(handler.Logout());
            Assert.Throws<SoapException>(() => handler.FetchReport("Daily Sales"));
        }

        [Fact]
        public void WebSessionAndCacheDetailsReadBackWhatTheySerialize()
        {
            ReportHandler handler = Login();
            handler.GetFilterNames();
            // Unticking item group G2 puts a filter into FilterXml, so serialization is checked
            // with a filter in place.
            handler.GetFilterTable("Item Group").Select("Code = 'G2'")[0]["Status"] = 0;
            handler.SetFilter();
            handler.ApplyFilter = true;
            // Four dates with G2 unticked are expected to leave 5 rows in the cache, which at page
            // size 4 makes 2 pages.
            handler.FetchReport("Daily Sales", "2026-01-01", "2026-01-04", false);
            WebSession session = handler.Session;

            WebSession copy = new WebSession(session.Serialize());

            Assert.Equal(new object[] { session.SessionId, session.LoginUserId, session.ShoperUserId, session.ReportName, session.ReportPath,
                    session.ReportTitle, session.CompanyCode, session.CompanyName, session.DateType, session.FromDate, session.ToDate,
                    session.ShowSubTotal, session.SubTotal, session.RepeatCount },
                new object[] { copy.SessionId, copy.LoginUserId, copy.ShoperUserId, copy.ReportName, copy.ReportPath,
                    copy.ReportTitle, copy.CompanyCode, copy.CompanyName, copy.DateType, copy.FromDate, copy.ToDate,
                    copy.ShowSubTotal, copy.SubTotal, copy.RepeatCount });
            // The filter XML is compared after parsing and printing again, so whitespace and
            // formatting differences between the two strings do not count.
            Assert.Equal(XElement.Parse(session.FilterXml).ToString(), XElement.Parse(copy.FilterXml).ToString());
            Assert.Equal(new object[] { true, 4, 1, session.CacheDetails.SqlTableName, 5, 2 }, new object[] { copy.CacheDetails.IsValid,
                copy.CacheDetails.PageSize, copy.CacheDetails.PageStartingNumber, copy.CacheDetails.SqlTableName, copy.CacheDetails.SqlTableSize,
                copy.CacheDetails.TotalPages });
        }

        /// <summary>
        /// Ten rows give pages of 4, 4 and 2; eight rows give two full pages; an empty December
        /// range still reports one page with no rows.
        /// </summary>
        [Theory]
        [InlineData("2026-01-01", "2026-01-05", 3, 2)]
        [InlineData("2026-01-02", "2026-01-05", 2, 4)]
        [InlineData("2025-12-01", "2025-12-31", 1, 0)]
        public void TheLastPageFollowsTheRowCount(string from, string to, int totalPages, int lastPageRows)
        {
            ReportHandler handler = Login();
            handler.FetchReport("Daily Sales", from, to, false);

            handler.CacheDetails.Navigation = PageNavigation.Last;
            // Navigation Last with true reads the final cached page, whose row count is then
            // checked.
            handler.FetchReport("Daily Sales", from, to, true);

            Assert.Equal(totalPages, handler.CacheDetails.TotalPages);
            Assert.Equal(lastPageRows, handler.Session.ReportTable.Rows.Count);
        }

        [Fact]
        public void FiltersNeedTheFilterNamesFirst()
        {
            ReportHandler handler = Login();

            // Both calls are expected to fail with NullReferenceException until GetFilterNames has
            // loaded the filter sets.
            Assert.Throws<NullReferenceException>(() => handler.SetFilter());
            Assert.Throws<NullReferenceException>(() => handler.GetFilterTable("Region"));
        }

        [Fact]
        public void AnUnmappedSingleSignOnUserOrAWrongPasswordIsRefused()
        {
            // A single sign-on account with no mapped Shoper user is refused in the constructor
            // with ArgumentException.
            Assert.Throws<ArgumentException>(() => new ReportHandler(_service.Uri, @"CORP\nobody", null, true));
            Assert.Contains("could not be authenticated",
                Assert.Throws<SoapException>(() => new ReportHandler(_service.Uri, "manager", "wrong", false)).Message);
        }
    }
}
