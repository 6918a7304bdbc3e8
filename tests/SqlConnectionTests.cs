using System.Data;
using JalvaLor.Lib;
using Xunit;

namespace Tests
{
    public class SqlConnectionTests
    {
        [Fact]
        public void ReadsTheCompaniesOfTheSecurityDatabaseThroughTheInstalledSettings()
        {
            SqlServerStandIn server = SqlServerStandIn.Shared;
            SQLConnection connection = new SQLConnection(ShoperType.POS);
            connection.BuildConnection();
            DataTable companies = connection.ExecuteQueryReturnDataTable("SELECT Nm,DbName FROM vaCompany ");
            Assert.Equal(2, companies.Rows.Count);
        }

        [Fact]
        public void AnUnknownObjectIsRethrownAtOnceAsSqlExceptionWithNumber208()
        {
            // A company database holds no vaCompany table.
            SQLConnection connection = new SQLConnection(SqlServerStandIn.Shared.ConnectionString("Comp01"));
            connection.BuildConnection();
            SQLException error = Assert.Throws<SQLException>(() => connection.ExecuteQueryReturnDataTable("SELECT Nm,DbName FROM vaCompany "));
            Assert.Equal(208, error.Number);
        }

        /// <summary>
        /// The form's security-database link (SustainBroken set) outlives a server restart: the
        /// statement runs again on a reopened link. Mono's client reports the broken link as
        /// SqlException 2 (0 after a reset), so it is WaitAndConnect that reopens it, after 5 s.
        /// </summary>
        [Fact]
        public void ALinkBrokenByAServerRestartIsReopenedAndTheStatementRunAgain()
        {
            SqlServerStandIn server = new SqlServerStandIn();
            try
            {
                SQLConnection connection = new SQLConnection(server.ConnectionString("ShoperSecurity"));
                connection.SustainBroken = true;
                connection.BuildConnection();
                Assert.Equal(2, connection.ExecuteQueryReturnList("SELECT DbName FROM vaCompany").Count);
                server.Stop();
                server = new SqlServerStandIn(server.Port);
                Assert.Equal(new[] { "Comp01", "Comp02" }, connection.ExecuteQueryReturnList("SELECT DbName FROM vaCompany"));
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
