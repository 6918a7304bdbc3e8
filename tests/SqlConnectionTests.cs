using System;
using System.Data;
using System.Threading.Tasks;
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

        [Fact]
        public void ADuplicateKeyIsRethrownAtOnceAsSqlExceptionWithNumber2627()
        {
            SQLConnection connection = new SQLConnection(SqlServerStandIn.Shared.ConnectionString("Comp01"));
            connection.BuildConnection();
            SQLException error = Assert.IsType<SQLException>(Bounded(() => connection.ExecuteNonQuery("INSERT INTO SysParam (Id, ParamCode, Txt) VALUES ('SR1-0901-0000458', 'WebServiceLink', 'x')")));
            Assert.Equal(2627, error.Number);
        }

        /// <summary>Runs the call and gives the exception it ended with, or null; fails if it has not ended within 20 s.</summary>
        static Exception Bounded(Action call)
        {
            Task task = Task.Run(call);
            Assert.True(((IAsyncResult)task).AsyncWaitHandle.WaitOne(20000), "the call did not return within 20 s");
            return task.Exception == null ? null : task.Exception.InnerException;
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
