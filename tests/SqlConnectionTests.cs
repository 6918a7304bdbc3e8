/*
 * Tests SQLConnection against the shared SQL Server: reading through the installed settings, the
 * SQL error numbers it passes on, column operations, copies between databases and connections,
 * stored procedures, two string helpers and reconnecting after a server restart. Most tests build
 * a database of their own through Database, named by a new GUID, so they share no tables. Calls
 * that may hang run through Bounded, which still lets Assert.Throws see their exception. Rows
 * flattens a query result into one string, fields joined by | and rows by ;, so a whole table is
 * compared in one assertion.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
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
            // Built from ShoperType.POS, the connection finds its server through the installed
            // settings rather than a given connection string; the security database lists two
            // companies.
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
            // 208 is SQL Server's invalid object name error, expected at once in
            // SQLException.Number.
            SQLException error = Assert.Throws<SQLException>(() => connection.ExecuteQueryReturnDataTable("SELECT Nm,DbName FROM vaCompany "));
            Assert.Equal(208, error.Number);
        }

        [Fact]
        public void ADuplicateKeyIsRethrownAtOnceAsSqlExceptionWithNumber2627()
        {
            SQLConnection connection = new SQLConnection(SqlServerStandIn.Shared.ConnectionString("Comp01"));
            connection.BuildConnection();
            // Comp01's SysParam already holds this Id, so the insert breaks its key; 2627 is SQL
            // Server's primary key or unique constraint violation.
            SQLException error = Assert.Throws<SQLException>(() => Bounded(() => connection.ExecuteNonQuery("INSERT INTO SysParam (Id, ParamCode, Txt) VALUES ('SR1-0901-0000458', 'WebServiceLink', 'x')")));
            Assert.Equal(2627, error.Number);
        }

        /// <summary>
        /// S has no key, and row 2 has a NULL name.
        /// </summary>
        private static readonly string[] Source = { "CREATE TABLE S (id INT NOT NULL, name NVARCHAR(20) NULL, price DECIMAL(10,2) NULL)", "INSERT INTO S VALUES (1, N'Rice', 55.5)", "INSERT INTO S VALUES (2, NULL, 42)" };
        /// <summary>
        /// A NULL field shows as nothing between the separators, as in 2||42, because DBNull prints
        /// as an empty string.
        /// </summary>
        private const string SourceRows = "1|Rice|55.5;2||42";

        [Fact]
        public void DropColumnsRemovesTheColumnsAndKeepsTheRows()
        {
            Bounded(() =>
            {
                SQLConnection connection = Database("CREATE TABLE T (a INT NOT NULL PRIMARY KEY, b VARCHAR(10), d DECIMAL(10,2), e INT)", "INSERT INTO T VALUES (1, 'x', 2.5, 7)");
                // Dropping b and d leaves a and e in their order, and row 1 keeps its values 1 and
                // 7.
                connection.DropColumns(new[] { "b", "d" }, "T");
                Assert.Equal(new[] { "a", "e" }, connection.GetColumnNames("T"));
                Assert.Equal("1|7", Rows(connection, "SELECT * FROM T"));
            });
        }

        [Fact]
        public void RenameColumnsRenamesInATableAndInATempTableFromTempdb()
        {
            Bounded(() =>
            {
                SQLConnection connection = Database("CREATE TABLE T (a INT, b VARCHAR(10))", "INSERT INTO T VALUES (1, 'x')", "CREATE TABLE #t (a INT)");
                string database = connection.Connection.Database;
                // Renaming b to c keeps the data, which is read back under the new name.
                connection.RenameColumns(new[] { new KeyValuePair<string, string>("b", "c") }, "T");
                Assert.Equal("1|x", Rows(connection, "SELECT a, c FROM T"));
                // ..#t names a temp table with empty database and schema parts; after renaming it
                // the connection must still be on its own database, not tempdb.
                connection.RenameColumns(new[] { new KeyValuePair<string, string>("a", "z") }, "..#t");
                Assert.Equal(database, connection.Connection.Database);
                Assert.Equal(new[] { "z" }, connection.GetColumnNames("#t"));
            });
        }

        [Fact]
        public void ExportDataMakesTheTableWithTheRowsInTheOtherDatabase()
        {
            Bounded(() =>
            {
                SQLConnection source = Database(Source), target = Database();
                // ExportData is expected to create Copy in the target database with S's columns
                // and rows.
                source.ExportData(target.Connection.Database, "S", "Copy");
                Assert.Equal(new[] { "id", "name", "price" }, target.GetColumnNames("Copy"));
                Assert.Equal(SourceRows, Rows(target, "SELECT * FROM Copy ORDER BY id"));
            });
        }

        [Fact]
        public void WriteTableCreatesTheTableAndInsertsEveryRowThroughOnePreparedCommand()
        {
            Bounded(() =>
            {
                SQLConnection connection = Database();
                DataTable table = new DataTable();
                table.Columns.Add("n", typeof(int));
                table.Columns.Add("s", typeof(string));
                table.Columns.Add("m", typeof(decimal));
                table.Columns.Add("d", typeof(DateTime));
                table.Columns.Add("b", typeof(bool));
                table.Columns.Add("l", typeof(long));
                table.Columns.Add("f", typeof(double));
                table.Rows.Add(1, "one", 1.5m, new DateTime(2024, 1, 2, 3, 4, 5), true, 5000000000L, 2.25);
                // Row 2 is NULL in every column but n, so each column type also goes through its
                // NULL case and reads back as DBNull.
                table.Rows.Add(2, null, null, null, null, null, null);
                connection.WriteTable(connection.Connection.Database, "W", table);
                DataTable written = connection.ExecuteQueryReturnDataTable("SELECT * FROM W ORDER BY n");
                // The expected values show the .NET type each column reads back as; the decimal
                // column is expected as the double 1.5.
                Assert.Equal(new object[] { 1, "one", 1.5, new DateTime(2024, 1, 2, 3, 4, 5), true, 5000000000L, 2.25 }, written.Rows[0].ItemArray);
                Assert.Equal(new object[] { 2, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value }, written.Rows[1].ItemArray);
            });
        }

        [Fact]
        public void ExecuteStoredProcRunsTheProcedureWithAndWithoutParameters()
        {
            Bounded(() =>
            {
                SQLConnection connection = Database("CREATE TABLE Stock (code VARCHAR(20) NULL, qty INT NULL)",
                    "CREATE PROCEDURE AddStock @Code VARCHAR(20), @Qty INT AS BEGIN INSERT INTO Stock (code, qty) VALUES (@Code, @Qty); END",
                    "CREATE PROCEDURE ClearStock AS DELETE FROM Stock");
                // Parameters are named with their @ prefix; ClearStock then runs with none and
                // leaves Stock empty, which Rows shows as an empty string.
                connection.ExecuteStoredProc("AddStock", new[] { new SqlParameter("@Code", "I1"), new SqlParameter("@Qty", 4) });
                Assert.Equal("I1|4", Rows(connection, "SELECT * FROM Stock"));
                connection.ExecuteStoredProc("ClearStock");
                Assert.Equal("", Rows(connection, "SELECT * FROM Stock"));
            });
        }

        [Fact]
        public void SqlBulkTempTableCopyFillsATempTableOfThatConnectionOnly()
        {
            Bounded(() =>
            {
                SQLConnection source = Database(Source);
                // A second connection to the same database, so the temp table belongs to this
                // connection's session.
                SQLConnection connection = new SQLConnection(SqlServerStandIn.Shared.ConnectionString(source.Connection.Database));
                connection.BuildConnection();
                connection.SqlBulkTempTableCopy(source, "S", "..#copy");
                Assert.Equal(SourceRows, Rows(connection, "SELECT * FROM #copy ORDER BY id"));
                Assert.Equal(new[] { "id", "name", "price" }, connection.GetColumnNames("#copy"));
                // Temp tables are per session, so the source connection cannot see #copy.
                Assert.False(source.CheckTableExist("#copy"));
            });
        }

        [Fact]
        public void ExportDataToRemoteCreatesTheTableAndBulkCopiesTheRows()
        {
            Bounded(() =>
            {
                SQLConnection source = Database(Source), target = Database();
                // The target is reached by server name, user and password, although it lies on the
                // same server here.
                source.ExportDataToRemote(SqlServerStandIn.Shared.Server, SqlServerStandIn.User, SqlServerStandIn.Password, "S", target.Connection.Database, "Remote");
                Assert.Equal(SourceRows, Rows(target, "SELECT * FROM Remote ORDER BY id"));
            });
        }

        /// <summary>
        /// The remote database cannot be opened (4060, which the handler waits on): the caller is
        /// told, and the next statement on the connection runs once.
        /// </summary>
        [Fact]
        public void ARemoteDatabaseThatCannotBeOpenedIsReportedAndTheNextStatementRunsOnce()
        {
            Bounded(() =>
            {
                // S has no key, so if AddRow ran twice S would hold two rows with id 3 and the
                // comparison would fail.
                SQLConnection connection = Database(Source.Concat(new[] { "CREATE PROCEDURE AddRow AS INSERT INTO S VALUES (3, N'Salt', 1)" }).ToArray());
                // NoSuchDatabase cannot be opened, and the failure must reach the caller as
                // SQLException instead of being waited on without end.
                Assert.Throws<SQLException>(() => connection.ExportDataToRemote(SqlServerStandIn.Shared.Server, SqlServerStandIn.User, SqlServerStandIn.Password, "S", "NoSuchDatabase", "Remote"));
                connection.ExecuteStoredProc("AddRow");
                Assert.Equal(SourceRows + ";3|Salt|1", Rows(connection, "SELECT * FROM S ORDER BY id"));
            });
        }

        [Fact]
        public void QuotesAreDoubledAndOnlyGoLinesLeaveAScript()
        {
            // Each single quote is doubled, so the two quotes of O''Neil become four.
            Assert.Equal("O''''Neil", SQLConnection.GetSqlValidString("O''Neil"));
            // GO lines are dropped and the remaining lines joined, each followed by a space.
            Assert.Equal("CREATE TABLE GOODS (A INT) SELECT 1 ", SQLConnection.ScriptClean("CREATE TABLE GOODS (A INT)\r\nGO\r\nSELECT 1\r\nGO"));
        }

        /// <summary>A connection to a new database of its own on the shared stand-in, after the given statements ran in it.</summary>
        static SQLConnection Database(params string[] statements)
        {
            string name = "T" + Guid.NewGuid().ToString("N");
            SQLConnection master = new SQLConnection(SqlServerStandIn.Shared.ConnectionString("master"));
            master.BuildConnection();
            // The database is created through master because the new database does not exist yet
            // to connect to.
            master.ExecuteNonQuery("CREATE DATABASE " + name);
            SQLConnection connection = new SQLConnection(SqlServerStandIn.Shared.ConnectionString(name));
            connection.BuildConnection();
            foreach (string statement in statements)
            {
                connection.ExecuteNonQuery(statement);
            }
            return connection;
        }

        static string Rows(SQLConnection connection, string query)
        {
            // string.Join prints each cell with ToString, so a DBNull cell becomes empty.
            return string.Join(";", connection.ExecuteQueryReturnDataTable(query).Rows.Cast<DataRow>().Select(row => string.Join("|", row.ItemArray)));
        }

        /// <summary>Runs the call, rethrowing what it throws; fails if it has not ended within 20 s (SQLConnection retries some errors for ever).</summary>
        static void Bounded(Action call)
        {
            Task task = Task.Run(call);
            // If the wait times out the assertion fails, while the task keeps running in the
            // background.
            Assert.True(((IAsyncResult)task).AsyncWaitHandle.WaitOne(20000), "the call did not return within 20 s");
            // GetResult rethrows the task's own exception, not wrapped in AggregateException as
            // Wait would, so callers can assert its type.
            task.GetAwaiter().GetResult();
        }

        /// <summary>
        /// The form's security-database link (SustainBroken set) outlives a server restart: the
        /// statement runs again on a reopened link. Mono's client reports the broken link as
        /// SqlException 2 (0 after a reset), so it is WaitAndConnect that reopens it, after 5 s.
        /// </summary>
        [Fact]
        public void ALinkBrokenByAServerRestartIsReopenedAndTheStatementRunAgain()
        {
            // A server of its own, not Shared, because this test stops and restarts it.
            SqlServerStandIn server = new SqlServerStandIn();
            try
            {
                SQLConnection connection = new SQLConnection(server.ConnectionString("ShoperSecurity"));
                connection.SustainBroken = true;
                connection.BuildConnection();
                Assert.Equal(2, connection.ExecuteQueryReturnList("SELECT DbName FROM vaCompany").Count);
                server.Stop();
                // The new instance takes the old port so the connection string still points at it;
                // the next query must succeed on the reopened link.
                server = new SqlServerStandIn(server.Port);
                Assert.Equal(new[] { "Comp01", "Comp02" }, connection.ExecuteQueryReturnList("SELECT DbName FROM vaCompany"));
            }
            finally
            {
                // server refers to the instance started last, so that is the one stopped.
                server.Stop();
            }
        }
    }
}
