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
    }
}
