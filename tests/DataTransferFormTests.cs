/*
 * Drives the DataTransfer form through its private controls against a live SQL Server and checks
 * what it lists, transfers, logs and shows. Run builds the form on an STA background thread, shows
 * it and hands it to a test's steps. Meanwhile a 50 ms WinForms timer on that thread calls
 * Dismiss, which closes each visible message box after adding its text to _messages, and answers
 * each folder picker with _folderToPick after adding the picker's starting path to _pickerStarts.
 * These lists are written on the form's thread and read by the tests only after Run has joined it.
 * CreateShop gives each transfer test a fresh database, and Query and Column read it before and
 * after through unpooled connections.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using DataTransferUtility;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Drives the DataTransfer form as Program creates it, shown under Xvfb, against the SQL Server
    /// stand-in. A WinForms timer on the form's thread closes Mono's message boxes and answers the
    /// folder picker, recording what they showed.
    /// </summary>
    [Collection("Windows Forms")]
    public class DataTransferFormTests
    {
        // The rows compared before and after a transfer; BillId is an identity column, so it is
        // checked apart.
        private static readonly string[] RowQueries =
        {
            "SELECT GroupCode, GroupName, Remarks FROM ItemGroup ORDER BY GroupCode",
            "SELECT ItemCode, GroupCode, Price FROM Item ORDER BY ItemCode",
            "SELECT ItemCode, Qty FROM SalesBill ORDER BY Qty",
        };

        /// <summary>
        /// The static Shared instance, so every test here talks to the same server; the databases
        /// made by CreateShop carry a random suffix to keep them apart.
        /// </summary>
        private readonly SqlServerStandIn _server = SqlServerStandIn.Shared;
        /// <summary>
        /// Texts of the message boxes Dismiss closed, in the order they appeared; tests compare the
        /// list whole, so an extra box fails them.
        /// </summary>
        private readonly List<string> _messages = new List<string>();
        /// <summary>
        /// The SelectedPath each folder picker showed before Dismiss replaced it.
        /// </summary>
        private readonly List<string> _pickerStarts = new List<string>();
        /// <summary>
        /// Folder that Dismiss puts into the next picker; it must be set before a browse button is
        /// clicked.
        /// </summary>
        private string _folderToPick;

        [Fact]
        public void ListsTheInstalledDatabasesAndTheTickedSortedTablesOfTheChosenOne()
        {
            Run(form =>
            {
                // Each entry shows a company name with its database name in parentheses; the same
                // list is expected in both modes.
                string[] databases = { "Security Database ( ShoperSecurity )", "Alpha Retail ( Comp01 )", "Beta Stores ( Comp02 )" };
                string[] tmpTables = { "TmpStock", "bakItem", "xtmpImport", "tempCalc" };
                Assert.Equal(new[] { "Point Of Sale", "Head Office" }, Items(Get<ComboBox>(form, "comboBoxPOSHO")));
                Assert.Equal(databases, Items(Get<ComboBox>(form, "comboBoxDatabase")));
                // Switching to Head Office must leave the database list as it was.
                Get<ComboBox>(form, "comboBoxPOSHO").SelectedIndex = 1;
                Assert.Equal(databases, Items(Get<ComboBox>(form, "comboBoxDatabase")));
                // Choosing the second entry fills the grid with that database's tables.
                Get<ComboBox>(form, "comboBoxDatabase").SelectedIndex = 1;
                List<string> tables = Tables(form);
                Assert.Superset(new HashSet<string> { "Item", "ItemGroup", "SalesBill", "StockLog", "SysParam", "tmppricemaster" }, new HashSet<string>(tables));
                // With checkBoxRemoveTables ticked, the four names in tmpTables are left out, yet
                // tmppricemaster stays listed.
                Assert.Empty(tables.Intersect(tmpTables));
                // Unticking it re-lists the tables, which must then hold every earlier name plus
                // all of tmpTables, still ticked and sorted as Tables checks.
                Get<CheckBox>(form, "checkBoxRemoveTables").Checked = false;
                Assert.Superset(new HashSet<string>(tables.Concat(tmpTables)), new HashSet<string>(Tables(form)));
            });
            // None of these steps may raise a message box.
            Assert.Empty(_messages);
        }

        /// <summary>
        /// The settings sit at a fixed place (CommonApplicationData is /usr/share on Mono) that the
        /// other tests need, so the program runs in a mount namespace of its own (root), where an
        /// empty folder hides them, with an empty registry. It logs the message just before it
        /// shows it.
        /// </summary>
        [Fact]
        public void WithoutSettingsTheProgramSaysShoperIsNotPresent()
        {
            // Several build outputs may hold the program; the one written last is the one run.
            string exe = Directory.GetFiles(Path.Combine(SqlServerStandIn.RepoRoot, "001_DataTransferUtility", "src", "bin"), "DataTransferUtility.exe", SearchOption.AllDirectories)
                .OrderByDescending(File.GetLastWriteTimeUtc).First();
            string log;
            // A form is created only to read the detail log's file name; the log path is then
            // taken relative to the program's own folder.
            using (DataTransfer names = new DataTransfer())
            {
                log = Path.Combine(Path.GetDirectoryName(exe), "Share", "Log", names.strDetLogFileName);
            }
            // Only text appended after this offset counts, so a message left in the log by an
            // earlier run cannot pass the test.
            long start = File.Exists(log) ? new FileInfo(log).Length : 0;
            // unshare -m gives the shell a mount namespace whose tmpfs over SettingsFolder hides
            // the settings from this process alone, and exec replaces the shell with mono, so the
            // started process is the program itself.
            ProcessStartInfo info = new ProcessStartInfo("unshare", "-m sh -c 'mount -t tmpfs none " + SqlServerStandIn.SettingsFolder + " && exec mono \"" + exe + "\"'");
            info.UseShellExecute = false;
            // Points Mono's registry at a new folder name, so the program sees an empty registry.
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Path.GetTempPath(), "no-registry-" + Guid.NewGuid().ToString("N"));
            using (Process program = Process.Start(info))
            {
                try
                {
                    // WaitFor polls for up to about 30 seconds for the message in the new part of
                    // the log.
                    Assert.True(WaitFor(() => File.Exists(log) && ReadFrom(log, start).Contains("Shoper is not present in this machine")));
                }
                finally
                {
                    // The program stays open on its message box, so it is killed whether or not
                    // the wait succeeded.
                    if (!program.HasExited)
                    {
                        program.Kill();
                    }
                }
            }
        }

        [Fact]
        public void SqlServerModeNamesEachEmptyFieldThenListsTheDatabasesAndTheirFileFolder()
        {
            Run(form =>
            {
                // Each click with a field still empty must show one message naming that field, in
                // the order server, user id, password; the fourth click, with all three filled in,
                // lists the databases.
                Get<RadioButton>(form, "radioButtonSQLServerDatabases").Checked = true;
                Button find = Get<Button>(form, "buttonFindSQLDatabases");
                find.PerformClick();
                Get<ComboBox>(form, "comboBoxSQLServer").Text = _server.Server;
                find.PerformClick();
                Get<TextBox>(form, "textBoxSQLUserId").Text = SqlServerStandIn.User;
                find.PerformClick();
                Get<TextBox>(form, "textBoxSQLPassword").Text = SqlServerStandIn.Password;
                find.PerformClick();
                List<string> databases = Items(Get<ComboBox>(form, "comboBoxSQLDatabases"));
                Assert.Superset(new HashSet<string> { "ShoperSecurity", "Comp01", "Comp02" }, new HashSet<string>(databases));
                // The system databases are left out of the list.
                Assert.Empty(databases.Intersect(new[] { "master", "tempdb", "model", "msdb" }));
                // Both file folders are set to the server's files folder with a trailing slash,
                // for example <DataFolder>/files/.
                string files = Path.Combine(_server.DataFolder, "files") + "/";
                Assert.Equal(files, Get<TextBox>(form, "textBoxMdfBrowse").Text);
                Assert.Equal(files, Get<TextBox>(form, "textBoxLdfBrowse").Text);
            });
            Assert.Equal(new[] { "Select SQL Server.", "Enter SQL User Id.", "Enter SQL Password." }, _messages);
        }

        [Fact]
        public void TransferCopiesTheTickedTablesIntoANewDatabaseThatTakesTheOldName()
        {
            // Rows are read before the transfer so that both resulting databases can be compared
            // with the starting data.
            string database = CreateShop();
            DataTable[] before = RowQueries.Select(q => Query(database, q)).ToArray();
            Run(form =>
            {
                OpenSqlDatabase(form, database);
                // Sets Audit's check cell to "0", so Audit is left out of the transfer.
                Get<DataGridView>(form, "dataGridViewForTables").Rows.Cast<DataGridViewRow>().Single(r => r.Cells[1].Value.Equals("Audit")).Cells[0].Value = "0";
                Get<Button>(form, "buttonTransfer").PerformClick();
            });
            // Exactly one message is shown: the success text.
            Assert.Equal(new[] { "Database successfully Transferred" }, _messages);
            List<string> databases = Column("master", "SELECT name FROM sys.databases");
            // The original is renamed to a name starting with <name>_old, and no <name>_new
            // database is left behind, because the copy has taken the original name.
            string old = Assert.Single(databases, n => n.StartsWith(database + "_old"));
            Assert.DoesNotContain(databases, n => n.StartsWith(database + "_new"));
            for (int i = 0; i < RowQueries.Length; i++)
            {
                // Tolerance 0 means numbers must match exactly as decimals, for example Price
                // 55.50 on both sides, while strings must be equal.
                AssertSameRows(before[i], Query(old, RowQueries[i]), 0m);
                AssertSameRows(before[i], Query(database, RowQueries[i]), 0m);
            }
            // The old database keeps BillId 2 and 3, while the copy numbers its rows from 1, so
            // identity values are not carried across.
            Assert.Equal(new[] { "2", "3" }, Column(old, "SELECT BillId FROM SalesBill ORDER BY BillId"));
            Assert.Equal(new[] { "1", "2" }, Column(database, "SELECT BillId FROM SalesBill ORDER BY BillId"));
            // The view is recreated in the new database.
            Assert.Equal(new[] { "I001", "I002" }, Column(database, "SELECT ItemCode FROM vwItemPrice ORDER BY ItemCode"));
            // The unticked Audit table does not exist in the new database.
            Assert.Empty(Column(database, "SELECT name FROM sys.objects WHERE name = 'Audit'"));
            // No object named CreateTableScript may remain in the old database.
            Assert.Empty(Column(old, "SELECT name FROM sys.objects WHERE name = 'CreateTableScript'"));
        }

        /// <summary>
        /// The second pass takes the held-back tables in grid order, so Audit comes before the
        /// SalesBill it refers to and fails.
        /// </summary>
        [Fact]
        public void ATableThatFailsIsListedUnderFailedToTransferAndInTheExceptionLog()
        {
            string database = CreateShop();
            Run(form =>
            {
                OpenSqlDatabase(form, database);
                // The log path and its current length are read first, so only lines written by
                // this transfer are searched.
                string log = form.TempDataPath + form.strExcLogFileName;
                long start = new FileInfo(log).Length;
                Get<Button>(form, "buttonTransfer").PerformClick();
                // After a failure the group box heading changes, and the grid lists only the
                // failed tables, still ticked and sorted.
                Assert.Equal("Failed to transfer :", Get<GroupBox>(form, "groupBoxTables").Text);
                Assert.Equal(new[] { "Audit" }, Tables(form));
                Assert.Contains("Error in table: Audit", ReadFrom(log, start));
            });
            Assert.Equal(new[] { "Some tables did not transfer properly.Please view log." }, _messages);
            // The tables that did transfer sit in the database that took the original name, with
            // SalesBill renumbered 1 and 2.
            Assert.Equal(new[] { "1", "2" }, Column(database, "SELECT BillId FROM SalesBill ORDER BY BillId"));
        }

        [Fact]
        public void TheFolderPickersSetTheMdfAndLdfFoldersAndExitClosesTheForm()
        {
            // Two empty temporary folders for the pickers to choose; the Directory.Delete calls
            // below are not recursive, so the folders must stay empty.
            string mdf = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "mdf-" + Guid.NewGuid().ToString("N"))).FullName;
            string ldf = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ldf-" + Guid.NewGuid().ToString("N"))).FullName;
            string firstStart = null;
            try
            {
                Run(form =>
                {
                    TextBox mdfBox = Get<TextBox>(form, "textBoxMdfBrowse"), ldfBox = Get<TextBox>(form, "textBoxLdfBrowse");
                    // The mdf box's starting text is what the first picker is expected to open on.
                    firstStart = mdfBox.Text;
                    _folderToPick = mdf;
                    Get<Button>(form, "buttonMdfBrowse").PerformClick();
                    // Picking an mdf folder fills both boxes with it.
                    Assert.Equal(new[] { mdf, mdf }, new[] { mdfBox.Text, ldfBox.Text });
                    _folderToPick = ldf;
                    Get<Button>(form, "buttonLdfBrowse").PerformClick();
                    // The ldf picker changes only the ldf box.
                    Assert.Equal(new[] { mdf, ldf }, new[] { mdfBox.Text, ldfBox.Text });
                    Get<Button>(form, "buttonExit").PerformClick();
                    // Exit disposes the form, not just hides it.
                    Assert.True(form.IsDisposed);
                });
                // The second picker opened on the ldf box's value, which was mdf by then.
                Assert.Equal(new[] { firstStart, mdf }, _pickerStarts);
            }
            finally
            {
                Directory.Delete(mdf);
                Directory.Delete(ldf);
            }
        }

        [Fact]
        public void ARenameThatFailsPutsTheDatabaseBackIntoMultiUserMode()
        {
            // A second database already holds the name the rename will aim for, so the rename
            // fails.
            string database = CreateShop(), taken = "Taken" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Query("master", "CREATE DATABASE " + taken);
            Run(form =>
            {
                // Pooling is off, so this connection really closes when disposed.
                using (SqlConnection master = new SqlConnection(_server.ConnectionString("master") + ";Pooling=false"))
                {
                    master.Open();
                    // Calls the private renamingDatabases directly with the open master
                    // connection; it must report the failure by returning false rather than by
                    // throwing.
                    Assert.Equal(false, typeof(DataTransfer).GetMethod("renamingDatabases", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { database, taken, master }));
                }
            });
            // Even after the failed rename, the database must be back in MULTI_USER access.
            Assert.Equal(new[] { "MULTI_USER" }, Column("master", "SELECT user_access_desc FROM sys.databases WHERE name = '" + database + "'"));
        }

        /// <summary>
        /// xdg-open takes its choice for the log from a private XDG folder that names xmore
        /// (Debian x11-apps) for text files.
        /// </summary>
        [Fact]
        public void ViewLogOpensTheDetailLogInTheDesktopsTextViewer()
        {
            // The temporary folder serves as both the config and the data home, holding the xmore
            // desktop entry and the default-application list for text/plain and text/x-log.
            string xdg = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "xdg-" + Guid.NewGuid().ToString("N"))).FullName;
            Directory.CreateDirectory(Path.Combine(xdg, "applications"));
            File.WriteAllText(Path.Combine(xdg, "applications", "xmore.desktop"), "[Desktop Entry]\nType=Application\nName=xmore\nExec=xmore %f\nMimeType=text/plain;text/x-log;\n");
            File.WriteAllText(Path.Combine(xdg, "mimeapps.list"), "[Default Applications]\ntext/plain=xmore.desktop\ntext/x-log=xmore.desktop\n");
            // These are set on the test process, so the program started from the form inherits
            // them.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", xdg);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", xdg);
            string log = null;
            Process viewer = null;
            try
            {
                Run(form =>
                {
                    log = Path.GetFullPath(form.TempDataPath + form.strDetLogFileName);
                    LinkLabel link = Get<LinkLabel>(form, "linkLabelViewLog");
                    // OnLinkClicked is protected, so reflection raises LinkClicked with the
                    // label's first link, as a user click would.
                    typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
                });
                // Polls for an xmore process whose /proc command line holds the full log path;
                // viewer keeps that process so finally can kill it.
                Assert.True(WaitFor(() => (viewer = Process.GetProcessesByName("xmore").FirstOrDefault(p => File.ReadAllText("/proc/" + p.Id + "/cmdline").Contains(log))) != null));
                Assert.Empty(_messages);
            }
            finally
            {
                // Cleared so that later tests in the same process are not steered to xmore.
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
                if (viewer != null)
                {
                    viewer.Kill();
                }
                Directory.Delete(xdg, true);
            }
        }

        /// <summary>
        /// Runs steps against a new, shown DataTransfer on a thread of its own and rethrows any
        /// failure on the calling thread.
        /// </summary>
        private void Run(Action<DataTransfer> steps)
        {
            ExceptionDispatchInfo failure = null;
            Thread thread = new Thread(() =>
            {
                try
                {
                    using (DataTransfer form = new DataTransfer())
                    using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer())
                    {
                        // Every 50 ms that the form's thread pumps messages, including inside a
                        // modal box opened by a click, Dismiss clears whatever dialog is open.
                        timer.Interval = 50;
                        timer.Tick += delegate { Dismiss(); };
                        timer.Start();
                        form.Show();
                        // Lets the form handle the messages of being shown before the steps touch
                        // it.
                        Application.DoEvents();
                        steps(form);
                    }
                }
                catch (Exception e)
                {
                    // The exception is captured rather than left to escape, since an exception on
                    // this thread would not reach the test; Throw below keeps its original stack.
                    failure = ExceptionDispatchInfo.Capture(e);
                }
            });
            // A background thread, so a form stuck past the timeout cannot keep the process alive.
            thread.IsBackground = true;
            // Windows Forms expects a single-threaded apartment.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Three minutes bound the whole run, including any transfer.
            Assert.True(thread.Join(TimeSpan.FromMinutes(3)), "The form's steps did not end within 3 minutes.");
            if (failure != null)
            {
                failure.Throw();
            }
        }

        /// <summary>
        /// Runs on the form's thread, called from the timer.
        /// </summary>
        private void Dismiss()
        {
            // Copies the visible forms first, since closing one changes Application.OpenForms.
            foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToArray())
            {
                // Mono's message box form has a private msgbox_text field, and the folder picker's
                // form holds its dialog in a private owner field; these fields tell the two apart.
                FieldInfo text = open.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                FieldInfo owner = open.GetType().GetField("owner", BindingFlags.NonPublic | BindingFlags.Instance);
                FolderBrowserDialog picker = owner == null ? null : owner.GetValue(open) as FolderBrowserDialog;
                if (text != null)
                {
                    _messages.Add((string)text.GetValue(open));
                    open.Close();
                }
                else if (picker != null)
                {
                    // Records where the picker opened, then selects _folderToPick and confirms
                    // with the picker's private okButton.
                    _pickerStarts.Add(picker.SelectedPath);
                    picker.SelectedPath = _folderToPick;
                    Get<Button>(picker, "okButton").PerformClick();
                }
            }
        }

        /// <summary>
        /// Fills in the SQL Server fields, lists the databases and selects the given one, which
        /// loads its tables into the grid.
        /// </summary>
        private void OpenSqlDatabase(DataTransfer form, string database)
        {
            Get<RadioButton>(form, "radioButtonSQLServerDatabases").Checked = true;
            Get<ComboBox>(form, "comboBoxSQLServer").Text = _server.Server;
            Get<TextBox>(form, "textBoxSQLUserId").Text = SqlServerStandIn.User;
            Get<TextBox>(form, "textBoxSQLPassword").Text = SqlServerStandIn.Password;
            Get<Button>(form, "buttonFindSQLDatabases").PerformClick();
            Get<ComboBox>(form, "comboBoxSQLDatabases").SelectedItem = database;
        }

        /// <summary>
        /// A database of its own per test: ItemGroup; Item and SalesBill with foreign keys;
        /// SalesBill with an identity column whose first row is gone; Audit referring to SalesBill;
        /// a view. ItemGroup has an ntext column, Item a DECIMAL(10,2) one.
        /// </summary>
        private string CreateShop()
        {
            // Eight hex digits of a new GUID make the name unique, for example Shop3f9a01bc.
            string database = "Shop" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Query("master", "CREATE DATABASE " + database);
            Query(database, "CREATE TABLE ItemGroup (GroupCode VARCHAR(10) NOT NULL CONSTRAINT PK_ItemGroup PRIMARY KEY, GroupName NVARCHAR(50) NOT NULL, Remarks NTEXT NULL);"
                + "CREATE TABLE Item (ItemCode VARCHAR(20) NOT NULL CONSTRAINT PK_Item PRIMARY KEY, GroupCode VARCHAR(10) NOT NULL CONSTRAINT FK_Item_ItemGroup FOREIGN KEY REFERENCES ItemGroup (GroupCode), Price DECIMAL(10,2) NOT NULL);"
                + "CREATE TABLE SalesBill (BillId INT IDENTITY(1,1) NOT NULL CONSTRAINT PK_SalesBill PRIMARY KEY, ItemCode VARCHAR(20) NOT NULL CONSTRAINT FK_SalesBill_Item FOREIGN KEY REFERENCES Item (ItemCode), Qty INT NOT NULL);"
                + "CREATE TABLE Audit (BillId INT NOT NULL CONSTRAINT FK_Audit_SalesBill FOREIGN KEY REFERENCES SalesBill (BillId), Note NVARCHAR(50) NULL);"
                + "INSERT INTO ItemGroup VALUES ('G1', N'Grocery', N'Daily use'); INSERT INTO ItemGroup VALUES ('G2', N'Dairy', N'Fresh');"
                + "INSERT INTO Item VALUES ('I001', 'G1', 55.50); INSERT INTO Item VALUES ('I002', 'G2', 24.00);"
                + "INSERT INTO SalesBill (ItemCode, Qty) VALUES ('I001', 2); INSERT INTO SalesBill (ItemCode, Qty) VALUES ('I002', 1);"
                + "INSERT INTO SalesBill (ItemCode, Qty) VALUES ('I001', 3); DELETE FROM SalesBill WHERE BillId = 1;"
                + "INSERT INTO Audit VALUES (2, N'checked')");
            // CREATE VIEW must be the first statement of its batch in SQL Server, so it goes in a
            // separate call.
            Query(database, "CREATE VIEW vwItemPrice AS SELECT ItemCode, Price FROM Item");
            return database;
        }

        /// <summary>
        /// Runs sql on the named database and returns any rows; the unpooled connection really
        /// closes on dispose, leaving no session open on the database.
        /// </summary>
        private DataTable Query(string database, string sql)
        {
            using (SqlConnection connection = new SqlConnection(_server.ConnectionString(database) + ";Pooling=false"))
            using (SqlCommand command = new SqlCommand(sql, connection))
            {
                connection.Open();
                DataTable table = new DataTable();
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    // Statements such as CREATE or INSERT return no columns, so Load is skipped
                    // and an empty table comes back.
                    if (reader.FieldCount > 0)
                    {
                        table.Load(reader);
                    }
                }
                return table;
            }
        }

        /// <summary>
        /// Returns the first column of each row as a string, with DBNull becoming an empty string.
        /// </summary>
        private List<string> Column(string database, string sql)
        {
            return Query(database, sql).Rows.Cast<DataRow>().Select(r => Convert.ToString(r[0])).ToList();
        }

        /// <summary>
        /// Row counts must match; then each cell of expected is compared with the same cell of
        /// actual: strings exactly, any other value as a decimal within tolerance, so 55.50 and
        /// 55.5 count as equal at 0.
        /// </summary>
        private static void AssertSameRows(DataTable expected, DataTable actual, decimal tolerance)
        {
            Assert.Equal(expected.Rows.Count, actual.Rows.Count);
            for (int row = 0; row < expected.Rows.Count; row++)
            {
                for (int column = 0; column < expected.Columns.Count; column++)
                {
                    object value = expected.Rows[row][column];
                    if (!(value is string))
                    {
                        Assert.InRange(Convert.ToDecimal(actual.Rows[row][column]), Convert.ToDecimal(value) - tolerance, Convert.ToDecimal(value) + tolerance);
                    }
                    else
                    {
                        Assert.Equal(value, actual.Rows[row][column]);
                    }
                }
            }
        }

        /// <summary>The grid's table names, after checking that every row is ticked and the list sorted.</summary>
        private static List<string> Tables(DataTransfer form)
        {
            DataGridViewRow[] rows = Get<DataGridView>(form, "dataGridViewForTables").Rows.Cast<DataGridViewRow>().ToArray();
            List<string> names = rows.Select(r => r.Cells[1].Value.ToString()).ToList();
            // A ticked check cell holds the bool true.
            Assert.All(rows, r => Assert.Equal(true, r.Cells[0].Value));
            // A sorted list is one equal to its own current-culture ordering.
            Assert.Equal(names.OrderBy(n => n, StringComparer.CurrentCulture), names);
            return names;
        }

        private static List<string> Items(ComboBox combo)
        {
            return combo.Items.Cast<object>().Select(i => i.ToString()).ToList();
        }

        /// <summary>
        /// Reads a private instance field by name; this is how the tests reach the form's controls
        /// and the picker's OK button.
        /// </summary>
        private static T Get<T>(object owner, string field)
        {
            return (T)owner.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>
        /// Returns the file's text from offset on; FileShare.ReadWrite lets it open a log that the
        /// form or another process still holds open for writing.
        /// </summary>
        private static string ReadFrom(string path, long offset)
        {
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (StreamReader reader = new StreamReader(stream))
            {
                stream.Seek(offset, SeekOrigin.Begin);
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Checks condition up to 300 times, 100 ms apart (about 30 seconds), then returns one last
        /// check, so a condition met only at the end still passes.
        /// </summary>
        private static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 300 && !condition(); i++)
            {
                Thread.Sleep(100);
            }
            return condition();
        }
    }
}
