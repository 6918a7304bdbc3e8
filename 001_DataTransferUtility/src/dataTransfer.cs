/*
 * Rebuilds a SQL Server database: each ticked table is scripted from it, a fresh database is
 * created in the chosen MDF and LDF folders, definitions and rows are copied, programmable objects
 * follow, and the two databases then swap names. Candidates come from the installed POS/HO setup
 * via ShoperParams or from a server the user names. They sit in _dtDatabases as connection string,
 * display text and type, which FillTables and Transfer look up by the combo box text. Transfer
 * calls TransferTables twice so tables without foreign keys are created first. Everything runs on
 * the UI thread, with Application.DoEvents keeping the form painted during long loops.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Windows.Forms;
using JalvaLor.Lib;
using System.Drawing;
using System.Text;
using System.Reflection;
using System.Diagnostics;

namespace DataTransferUtility
{
    public partial class DataTransfer : Form
    {
        /// <summary>
        /// One row per selectable database, with columns added by initialiseDatagrid in this order:
        /// connection string (0), display text (1) and type "POS", "HO" or "SQL" (2). FillTables
        /// and Transfer find a connection string by comparing the display text with the combo box
        /// text and stop at the first match, so two rows with the same display text resolve to the
        /// earlier one.
        /// </summary>
        DataTable _dtDatabases;
        /// <summary>
        /// Every log line of the form goes through this object; it is built in the constructor only
        /// after createLogFiles has set the folder and file names.
        /// </summary>
        private CommonProcess _cmnProObj;
        /// <summary>
        /// Both log names are set once, in createLogFiles, and carry the day's short date, so a run
        /// on a later day writes to new files while runs on the same day share them.
        /// </summary>
        private string _strDetLogFileName;
        private string _strExcLogFileName;

        public string strExcLogFileName
        {
            get { return _strExcLogFileName; }
            set { _strExcLogFileName = value; }
        }

        public string strDetLogFileName
        {
            get { return _strDetLogFileName; }
            set { _strDetLogFileName = value; }
        }
        /// <summary>
        /// Folder of the log files, ending in a backslash, so linkLabelViewLog_LinkClicked can
        /// append strDetLogFileName directly to it.
        /// </summary>
        private string _TempDataPath;
        
        public string TempDataPath
        {
            get { return _TempDataPath; }
            set { _TempDataPath = value; }
        }

        /// <summary>
        /// Initialises a new instance of DataTransfer class
        /// </summary>
        public DataTransfer()
        {
            //Intialise the Form Objects.
            InitializeComponent();
            // _dtDatabases exists from here on, but has no columns until DataTransfer_Load calls
            // initialiseDatagrid.
            _dtDatabases = new DataTable();
            //Create the Log Files.
            createLogFiles();
            // The log folder and names are set just above, before CommonProcess is given this
            // form, whose public properties expose them; writeLogIntro below is then the first
            // WriteLog call.
            _cmnProObj = new CommonProcess(this);
            //First write to log file the start time of the program.
            writeLogIntro();
        }

        /// <summary>
        /// To explain the log entries in the file.
        /// </summary>
        private void writeLogIntro()
        {
            // Two blank lines and a separator mark where this run's entries begin, whatever the
            // file already holds from earlier runs that day.
            _cmnProObj.WriteLog("", "B");
            _cmnProObj.WriteLog("", "B");
            _cmnProObj.WriteLog("==========================================================================================================", "B");
            _cmnProObj.WriteLog("Process Start Date/Time: " + DateTime.Now.ToString(), "B");
            _cmnProObj.WriteLog("", "B");
        }

        /// <summary>
        /// Creates Log Files.
        /// Detailed Log File name is created as DataTransferDetail_[todaysdate(ddmmyyyy)].Log
        /// Exception Log file name is created as DataTransferException_[todaysdate(ddmmyyyy)].Log
        /// if Share directory does not exist,it creates it.
        /// if Log directory does not exist,it creates it.
        /// </summary>
        private void createLogFiles()
        {
            string strLogDir;
            string[] strDate;
            string strLogDate;
            // Logs are kept under Share\Log beside the running assembly rather than in the working
            // directory, so their place does not depend on how the program was started.
            string executableLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            //To check if there exists a folder Share in the current directory,else it creates one
            if (!Directory.Exists(executableLocation + @"\Share"))
            {
                Directory.CreateDirectory(executableLocation + @"\Share");
            }
            //To check if there exists a Log folder in the current Share directory,else it creates one
            if (!Directory.Exists(executableLocation + @"\Share\Log"))
            {
                Directory.CreateDirectory(executableLocation + @"\Share\Log");
            }

            strLogDir = executableLocation + @"\Share\Log\";
            strLogDate = DateTime.Today.ToShortDateString();
            // Removing the '/' separators turns the short date into digits for the file name; a
            // culture whose short date uses another separator, such as '.' or '-', keeps that
            // character, because only '/' is split out.
            strDate = strLogDate.Split('/');
            strLogDate = string.Join("",strDate);
            // The trailing backslash in strLogDir lets callers append a file name without adding
            // one.
            TempDataPath = strLogDir;
            //Here all the Logs are appended,so date of the day is added in the end of log file names.
            //So as to create a Log file on each day.
            //Each day it is reset.
            strDetLogFileName = "DataTransferDetail_" + strLogDate + ".log";
            strExcLogFileName = "DataTransferException_" + strLogDate + ".log";
        }

        /// <summary>
        /// On Click of transfer button,first it begins the transfer process
        /// </summary>
        private void buttonTransfer_Click(object sender, EventArgs e)
        {
            // validationFoldersExist both checks and creates the two folders; an empty or invalid
            // path makes CreateDirectory throw, which it reports as false, so this message is
            // shown and nothing is transferred.
            if (!validationFoldersExist())
            {
                System.Windows.Forms.MessageBox.Show("MDF LDF folders cannot be created.Specify a different path", "Data Transfer", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1);
            }
            else
            {
                // Transfer's DeactivateActivateControls(true) does not touch this button; it is
                // enabled again by the grid's RowsAdded and RowsRemoved handlers or by
                // createDatabase's error path.
                buttonTransfer.Enabled = false;
                progressBarTransfer.Minimum = 0;
                // Maximum counts every grid row, ticked or not, while TransferTables steps the bar
                // once per ticked table over both passes. With three rows of which two are ticked,
                // the bar ends at 2 of 3.
                progressBarTransfer.Maximum = dataGridViewForTables.Rows.Count;
                progressBarTransfer.Value = 0;
                Transfer();
            }
        }

        /// <summary>
        /// Checks if MDF and LDF folders were created.
        /// </summary>
        /// <returns></returns>
        private bool validationFoldersExist()
        {
            // The MDF folder is created before the LDF folder; if the second creation throws, the
            // first folder stays on disk and false is returned.
            try
            {
                //checking if mdf folder exists.
                if (!(Directory.Exists(textBoxMdfBrowse.Text)))
                {
                    Directory.CreateDirectory(textBoxMdfBrowse.Text);
                }
                //checking if ldf folder exists.
                if (!(Directory.Exists(textBoxLdfBrowse.Text)))
                {
                    Directory.CreateDirectory(textBoxLdfBrowse.Text);
                }
                // Written only after both folders exist, so these detail-log lines record the
                // folders that were present when the transfer began.
                _cmnProObj.WriteLog("Mdf file path " +textBoxMdfBrowse.Text, "D");
                _cmnProObj.WriteLog("----------------------------------------------------------------------------------------------------------", "D");
                _cmnProObj.WriteLog("Ldf file path " + textBoxLdfBrowse.Text, "D");
                _cmnProObj.WriteLog("----------------------------------------------------------------------------------------------------------", "D");
                return true;
            }
            catch (Exception ex)
            {
                _cmnProObj.WriteLog("Error while creating mdf and ldf files " + ex.Message, "B");
                _cmnProObj.WriteLog("----------------------------------------------------------------------------------------------------------", "B");
                return false;
            }
        }

        /// <summary>
        /// Loads all the tables from old database on selection of database from the drop down.
        /// </summary>
        /// <returns></returns>
        private bool FillTables()
        {
            // Declared outside the try so finally can close it on every path, including an
            // exception thrown after it was built.
            SQLConnection oldDatabaseConnection = null;
            string oldConnectionString = null;
            try
            {
                //setting the Cursor to wait.
                Cursor.Current = Cursors.WaitCursor;
                labelStatusBar.Text = "Fetching tables from selected database";
                // The checked radio button decides which combo box names the database, because the
                // POS/HO list and the SQL Server list are separate controls.
                string selectedDatabase = radioButtonShoperDatabases.Checked ? comboBoxDatabase.Text.Trim() : comboBoxSQLDatabases.Text.Trim();
                foreach (DataRow row in _dtDatabases.Rows)
                {
                    // Matches on the display text in column 1; if nothing matches,
                    // oldConnectionString stays null and is passed on as it is.
                    if (row[1].ToString() == selectedDatabase)
                    {
                        oldConnectionString = row[0].ToString();
                        break;
                    }
                }
                //Connection to old database is made.
                labelStatusBar.Text = "Connecting to database " + selectedDatabase;
                // When the connection is not open nothing is listed: the grid keeps its previous
                // rows and the method still returns true.
                oldDatabaseConnection = new SQLConnection(DBProvider.MSSQL, oldConnectionString);
                oldDatabaseConnection.BuildConnection();
                //Check if old database is opened.
                if (oldDatabaseConnection.Connection.State == ConnectionState.Open)
                {
                    //Tables present in all databases.
                    //Fetch the tables in old database with type as USER_TABLE in a List of string.
                    List<String> tables = new List<string>();
                    // Cleared before querying so a reload, such as one triggered by
                    // checkBoxRemoveTables, replaces the list instead of adding to it; each clear
                    // raises RowsRemoved.
                    dataGridViewForTables.Rows.Clear();
                    if (checkBoxRemoveTables.CheckState == CheckState.Unchecked)
                    {
                        // Only user tables from sys.objects are listed; views, triggers, functions
                        // and procedures are handled later by ViewsTriggersFunctionProceduresCopy.
                        tables = oldDatabaseConnection.ExecuteQueryReturnList("SELECT name FROM sys.objects WHERE type_desc ='USER_TABLE'");
                    }
                    else if (checkBoxRemoveTables.CheckState == CheckState.Checked)
                    {
                        // Names starting with Tmp, bak, xtmp or temp are left out; whether these
                        // LIKE patterns ignore case depends on the collation of the old database.
                        tables = oldDatabaseConnection.ExecuteQueryReturnList("SELECT name FROM sys.objects WHERE type_desc ='USER_TABLE' AND name NOT LIKE 'Tmp%' AND NAME NOT LIKE 'bak%' AND NAME NOT LIKE 'xtmp%' AND NAME NOT LIKE 'temp%'");
                        //This is the only table that has to be taken from all tmp tables.(tmp prefix are used by other tables also)
                        if (!(oldDatabaseConnection.ExecuteScalar("SELECT COUNT(name) FROM sys.objects WHERE type_desc ='USER_TABLE' AND name ='tmppricemaster'").ToString().Equals("0")))
                        {
                            // The count query is run first so the name is added only when the
                            // table exists; its name is read back from the catalog as a single
                            // value.
                            tables.Add(oldDatabaseConnection.ExecuteQueryReturnStringBuilder("SELECT name FROM sys.objects WHERE type_desc ='USER_TABLE' AND name ='tmppricemaster'").ToString());
                        }
                    }
                    //Table information is stored in databases.
                    //The tables are filled in the data grid view of the form.
                    foreach (string tableName in tables)
                    {
                        // The tick cell gets the bool true, which Transfer accepts alongside the
                        // column's TrueValue "1"; every Add raises RowsAdded, which enables
                        // buttonTransfer.
                        dataGridViewForTables.Rows.Add(true, tableName);
                    }
                    // Sorting on the name column (index 1) merges the rows from both queries into
                    // one ascending list, and Transfer later walks the rows in this order, so it
                    // is also the order tables are sent to TransferTables.
                    dataGridViewForTables.Sort(dataGridViewForTables.Columns[1], ListSortDirection.Ascending);
                }
                //All the table names are entered into the datagridview view on the form.
                labelStatusBar.Text = "Transfer Database.";
                //setting the Cursor to default.
                Cursor.Current = Cursors.Default;
                return true;
            }
            catch (Exception ex)
            {
                _cmnProObj.WriteLog("Error while fetching tables from selected database" + ex.Message, "B");
                _cmnProObj.WriteLog("----------------------------------------------------------------------------------------------------------", "B");
                return false;
            }
            finally
            {
                // The null check covers failures that happen before the connection object exists;
                // the state check avoids closing one that is already closed.
                if (oldDatabaseConnection != null && oldDatabaseConnection.Connection.State != ConnectionState.Closed)
                {
                    oldDatabaseConnection.Close();
                }
            }
        }

        /// <summary>
        /// It transfers database
        /// It first establishes access to old database
        /// Creates the new database.
        /// copies the table structure to new database.
        /// copies the data to new database.
        /// renames the database.
        /// Remove function to remove tables.
        /// </summary>
        /// <returns></returns>
        private bool Transfer()
        {
            // All three connections are declared outside the try so the finally block can close
            // whichever were built, also on the early returns.
            SQLConnection connectionOldSql = null, connectionNewSql = null, masterDatabaseConnection = null;
            try
            {
                string oldConnectionString = "";
                Cursor.Current = Cursors.WaitCursor;
                //disables all form controls.
                DeactivateActivateControls(false);
                //Displaying labels to show progress.
                labelTables.Visible = true;
                labelTotalNumber.Visible = true;
                labelTotalTables.Visible = true;
                labelTransferedNumber.Visible = true;
                labelTransferedTables.Visible = true;
                labelTotalNumber.Visible = true;
                labelFailedNumber.Visible = true;
                labelFailedTables.Visible = true;
                labelTransferedNumber.Text = "0";
                labelFailedNumber.Text = "0";

                //List Of Tables in originalDb not transferred.
                List<String> originalDbTablesNotTransferred = new List<string>();
                // The total shows every grid row, matching the progress bar's Maximum, not only
                // the ticked ones.
                labelTotalNumber.Text = Convert.ToString(dataGridViewForTables.Rows.Count);
                labelStatusBar.Text = "Transfering Data";

                // Resolved the same way as in FillTables, so the database scripted here is the one
                // whose tables are listed.
                string selectedDatabase = radioButtonShoperDatabases.Checked ? comboBoxDatabase.Text.Trim() : comboBoxSQLDatabases.Text.Trim();
                _cmnProObj.WriteLog(Environment.NewLine + "**********************************************************************************************************" + Environment.NewLine, "B");
                _cmnProObj.WriteLog(DateTime.Now.ToString() + "  Transferring database" + selectedDatabase, "B");

                //Fetching the old connection String.
                foreach (DataRow row in _dtDatabases.Rows)
                {
                    if (selectedDatabase == row.ItemArray[1].ToString())
                    {
                        oldConnectionString = row.ItemArray[0].ToString();
                        break;
                    }
                }

                // The database name is whatever follows the last '='. For
                // "server=S;uid=u;pwd=p;database=Sales" this gives "Sales"; for the SQL Server
                // branch's "database= Sales" the Trim drops the space. Both connection-string
                // builders in this form put the database key last, which this relies on.
                string oldDatabaseName = oldConnectionString.Substring(oldConnectionString.LastIndexOf("=") + 1).Trim();

                // The new name is the old one plus "_new" and DateTime.Now text with '/', ':' and
                // spaces stripped, so a database Sales gets a name such as Sales_new followed by
                // digits of the current date and time. Other separators of the current culture,
                // such as '.' or '-', stay in the name.
                string newDatabaseName = oldDatabaseName + "_new" + DateTime.Now.ToString().Replace("/", "").Replace(":", "").Replace(" ", "").Trim();

                labelStatusBar.Text = "Connecting to old database" + oldDatabaseName;
                //Connection to old database is made.
                connectionOldSql = new SQLConnection(DBProvider.MSSQL, oldConnectionString);
                connectionOldSql.BuildConnection();
                //Check if old database is opened.
                if (connectionOldSql.Connection.State == ConnectionState.Open)
                {
                    SqlConnection oldDatabaseConnectionSql = connectionOldSql.Connection;
                    // CreateTableScript must exist in the old database before any table is
                    // scripted; a failure here ends the transfer before a new database is created.
                    bool storedProcedureCreation = StoredProcedureForScripting(oldDatabaseConnectionSql);
                    if (!storedProcedureCreation)
                    {
                        return false;
                    }
                    //connection is made to master database of old databases server connection.
                    // Only the database name after the last '=' changes, as for the master connection below.
                    string newConnectionString = oldConnectionString.Substring(0, oldConnectionString.LastIndexOf("=") + 1) + newDatabaseName;
                    // This object only holds the new connection string; createDatabase builds the
                    // connection after the database exists.
                    connectionNewSql = new SQLConnection(DBProvider.MSSQL, newConnectionString);

                    // createDatabase runs CREATE DATABASE through the old database's connection,
                    // which is possible because the statement acts on the server, not on the
                    // current database; it returns null on every failure.
                    connectionNewSql = createDatabase(newDatabaseName, connectionNewSql,oldDatabaseConnectionSql);
                    //Checking if new database connection has been made.
                    if (connectionNewSql == null)
                    {
                        _cmnProObj.WriteLog("Connection to database " + newDatabaseName + " did not establish", "D");
                        _cmnProObj.WriteLog("----------------------------------------------------------------------------------------------------------", "D");
                        return false;
                    }
                    SqlConnection newDatabaseConnectionSql = connectionNewSql.Connection;
                    List<string> tableNames = new List<string>();
                    // Pass 0 creates and fills every table whose script has no FOREIGN KEY text
                    // and returns the others unchanged as deferredTables, which the second call
                    // then creates in list order. After both passes the helper procedure is
                    // dropped, then views, triggers, functions and procedures are copied, once all
                    // tables exist in the new database.
                    List<string> deferredTables;

                    //Create a list of tables to be transferred.
                    foreach (DataGridViewRow row in dataGridViewForTables.Rows)
                    {
                        // Accepts both tick values in use: the bool true written by FillTables and
                        // checkAll_CheckedChanged, and the string "1" that the column's TrueValue
                        // stores when the user clicks a box.
                        if (row.Cells[0].Value.Equals(true) || row.Cells[0].Value.Equals("1"))
                        {
                            tableNames.Add(row.Cells[1].Value.ToString());
                        }
                    }
                    //Call a function to transer tables from old database to new one.
                    //Send tables having no Forign Key Constrints.
                    deferredTables = TransferTables(tableNames, newDatabaseConnectionSql, connectionOldSql, oldDatabaseName, 0, originalDbTablesNotTransferred);
                    // Second pass (pass 1): the held-back tables are created in list order
                    // whether or not they contain a foreign key. A table that references another
                    // held-back table later in the list fails and is logged.
                    TransferTables(deferredTables, newDatabaseConnectionSql, connectionOldSql, oldDatabaseName, 1, originalDbTablesNotTransferred);
                    //stored procedure deletion.
                    deleteStoredProcedure(oldDatabaseConnectionSql);
                    //Copy views,triggers and functions related to the selected tables.
                    ViewsTriggersFunctionProceduresCopy(newDatabaseConnectionSql, connectionOldSql);
                    // Both data connections close before the renames, and the renames run through
                    // master, so this program holds no session inside either database while it is
                    // switched to single-user mode.
                    connectionNewSql.Close();
                    connectionOldSql.Close();
                    // Same prefix rule as newConnectionString: everything up to and including the
                    // last '=' is kept and "master" appended.
                    string masterConnectionString = oldConnectionString.Substring(0, oldConnectionString.LastIndexOf("=") + 1) + "master";
                    masterDatabaseConnection = new SQLConnection(DBProvider.MSSQL, masterConnectionString);
                    masterDatabaseConnection.BuildConnection();
                    //Check if master  database is opened.
                    if (masterDatabaseConnection.Connection.State == ConnectionState.Open)
                    {
                        // The old database is renamed first to free its name; if that fails, the
                        // method returns and the new database keeps its "_new" name. Only after it
                        // succeeds does the new database take the original name, e.g. Sales
                        // becomes Sales_old plus the time digits and Sales_new plus digits becomes
                        // Sales.
                        SqlConnection masterDatabaseConnectionSql = masterDatabaseConnection.Connection;
                        //rename old database and new database.
                        bool renameOldDb = renamingDatabases(oldDatabaseName, oldDatabaseName + "_old" + DateTime.Now.ToString().Replace("/", "").Replace(":", "").Replace(" ", ""), masterDatabaseConnectionSql);
                        if (!renameOldDb)
                        {
                            return false;
                        }
                        // The old database already carries its "_old" name here, so a failure at
                        // this step leaves no database under the original name.
                        bool renameNewDb = renamingDatabases(newDatabaseName, oldDatabaseName, masterDatabaseConnectionSql);
                        if (!renameNewDb)
                        {
                            return false;
                        }
                        masterDatabaseConnection.Close();
                    }
                    _cmnProObj.WriteLog(DateTime.Now.ToString() + "  Database Transfered " + oldDatabaseName, "B");
                    _cmnProObj.WriteLog(Environment.NewLine + "**********************************************************************************************************" + Environment.NewLine, "B");
                    Cursor.Current = Cursors.Default;
                    // The status line reports the database under its original name, which after
                    // the renames belongs to the rebuilt copy.
                    labelStatusBar.Text = "Database " + oldDatabaseName + " Transfered";
                    //some tables needed to be transferred later.
                    if (Convert.ToInt32(labelFailedNumber.Text) > 0)
                    {
                        // With failed tables the grid is rebuilt from
                        // originalDbTablesNotTransferred and disabled, so it reports failures
                        // rather than offering a selection; the adds raise RowsAdded, which
                        // enables buttonTransfer again.
                        dataGridViewForTables.Rows.Clear();
                        foreach (string tableName in originalDbTablesNotTransferred)
                        {
                            dataGridViewForTables.Rows.Add(true, tableName);
                        }
                        groupBoxTables.Text = "Failed to transfer :";
                        dataGridViewForTables.Enabled = false;
                        System.Windows.Forms.MessageBox.Show("Some tables did not transfer properly.Please view log.", "Data Transfer", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show("Database successfully Transferred", "Data Transfer", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                    }
                    // The link appears after every completed transfer, with or without failed
                    // tables, so the detail log can be opened.
                    linkLabelViewLog.Visible = true;
                }
                else
                {
                    _cmnProObj.WriteLog("Connection to database " + oldDatabaseName + " did not establish", "D");
                    _cmnProObj.WriteLog("----------------------------------------------------------------------------------------------------------", "D");
                }
            }
            catch (Exception ex)
            {
                _cmnProObj.WriteLog(ex.Message, "B");
                _cmnProObj.WriteLog("----------------------------------------------------------------------------------------------------------", "B");
                return false;
            }
            finally
            {
                // Runs even on the early returns above, so the form never stays locked and no
                // connection stays open.
                DeactivateActivateControls(true);
                // Every connection that was built is closed here, including those already closed
                // in the try block.
                foreach (SQLConnection connection in new[] { connectionOldSql, connectionNewSql, masterDatabaseConnection })
                {
                    if (connection != null) connection.Close();
                }
            }
            return true;
        }

        /// <summary>
        /// It deactivates and activates controls depending on the state of controls boolean value.
        /// </summary>
        /// <param name="stateOfControls"></param>
        private void DeactivateActivateControls(bool stateOfControls)
        {
            try
            {
                // buttonExit and buttonTransfer are not in this list; disabling groupBoxTables
                // also disables the grid and the select-all check box placed inside it.
                groupBoxDatabaseDetails.Enabled = stateOfControls;
                groupBoxSelectDatabases.Enabled = stateOfControls;
                groupBoxSQLDatabases.Enabled = stateOfControls;
                groupBoxTables.Enabled = stateOfControls;
                groupBoxReconstructedDatabase.Enabled = stateOfControls;
                checkBoxRemoveTables.Enabled = stateOfControls;
                linkLabelViewLog.Enabled = stateOfControls;
            }
            catch (Exception ex)
            {
                _cmnProObj.WriteLog("Error in Activating Deactivating state of controls: " + ex.Message, "B");
                _cmnProObj.WriteLog("----------------------------------------------------------------------------------------------------------", "B");
            }
        }

        /// <summary>
        /// It copies views,triggers,functions and stored procedures.
        /// If triggers,functions and views are associated with tables which
        /// had been transferred ,the functions and views should be transferred too.
        /// </summary>
        /// <param name="connectionNewSql"></param>
        /// <param name="connectionOld"></param>
        private void ViewsTriggersFunctionProceduresCopy(SqlConnection connectionNewSql, SQLConnection connectionOld)
        {
            try
            {
                // Transfer calls this after deleteStoredProcedure, so when the drop succeeded
                // CreateTableScript is no longer in sys.objects and is not copied to the new
                // database.
                _cmnProObj.WriteLog("Copying Views, Triggers and Functions.", "D");
                _cmnProObj.WriteLog("\n----------------------------------------------------------------------------------------------------------","D");
                List<String> objectsToBeMoved = new List<string>();
                // Types FN, V, TR and P cover scalar functions, views, triggers and stored
                // procedures; table-valued functions (IF, TF) are not in the list. Objects are
                // created in the order the query returns them, so one that depends on an object
                // not yet created fails and is logged by its own catch.
                objectsToBeMoved = connectionOld.ExecuteQueryReturnList("SELECT\tname FROM sys.objects WHERE type IN ('FN','V','TR','P')");
                //The query returns the names of functions,views and triggers.
                foreach (string objectName in objectsToBeMoved)
                {
                    try
                    {
                        // DoEvents and Refresh repaint the status label between objects, since the
                        // loop runs on the UI thread and would otherwise freeze the form.
                        Application.DoEvents();
                        this.Refresh();
                        labelStatusBar.Text = "Transferring object " + objectName + " ...";
                        // sp_helptext returns the stored definition text; doubling single quotes
                        // keeps a name such as Item's inside the string literal.
                        string query = connectionOld.ExecuteQueryReturnStringBuilder("sp_helptext @objname = '" + objectName.Replace("'", "''") + "'").ToString();
                        _cmnProObj.WriteLog("Script for object(trigger,view or function) :" + objectName + " created succesfully.\nQuery : " + query + "\n", "D");
                        // The definition runs unchanged on the new database, so it keeps every
                        // name it used in the old one.
                        ExecuteQuery(query, connectionNewSql);
                        _cmnProObj.WriteLog("Object : " + objectName + " Transfered succesfully.", "D");
                        _cmnProObj.WriteLog("\n----------------------------------------------------------------------------------------------------------", "D");
                        labelStatusBar.Text = "Object " + objectName + " Transfered";
                        Application.DoEvents();
                        this.Refresh();
                    }
                    catch (Exception ex)
                    {
                        _cmnProObj.WriteLog("Error in Copying Views, Triggers and Functions: " + objectName + " " + ex.Message, "B");
                        _cmnProObj.WriteLog("----------------------------------------------------------------------------------------------------------", "B");
                    }
                }
            }
            catch (Exception ex)
            {
                _cmnProObj.WriteLog("Error in finding and copying Functions,Views or Triggers: " + ex.Message,"B");
                _cmnProObj.WriteLog("----------------------------------------------------------------------------------------------------------","B");
            }
        }

        /// <summary>
        /// With pass 0 it transfers tables without foreign keys and returns the others, deferred.
        /// With pass 1 it transfers the deferred tables in list order.
        /// </summary>
        /// <param name="tables"></param>
        /// <param name="connectionNewSql"></param>
        /// <param name="connectionOld"></param>
        /// <param name="oldDbName"></param>
        /// <param name="pass"></param>
        /// <param name="tablesNotTransferred"></param>
        /// <returns></returns>
        private List<string> TransferTables(List<string> tables, SqlConnection connectionNewSql, SQLConnection connectionOld, string oldDbName, int pass, List<string> tablesNotTransferred)
        {
            //Will store tables having foreign key constraints in oldDatabase.
            List<string> tablesToBeTransferredLater = new List<string>();
            // The outer catch handles failures outside the per-table try, such as in the status or
            // progress updates; it ends the loop, and the tables deferred so far are still
            // returned.
            try
            {
                foreach (string tableName in tables)
                {
                    //updating to the user the table being transfered.
                    labelStatusBar.Refresh();
                    // Each table is then scripted by EXEC CreateTableScript with single quotes
                    // doubled, so a name like Item's stays inside the string literal.
                    labelStatusBar.Text = "Transfering " + tableName + "...";
                    //Query to get the scripts for the required table.
                    try
                    {
                        //Runs the store procedure created earlier ,to return all create scripts 
                        //(Table,its foreign key constraints,primary key constraints etc.)

                        //In this create script there can be tables that have Forign Key constraints and table to which they are dependent are 
                        //not yet transferred we transfer those table first as there is no harm in doing so.

                        string creationScript = connectionOld.ExecuteQueryReturnStringBuilder("EXEC CreateTableScript '" + tableName.Replace("'", "''") + "'").ToString();

                        // This unbraced if governs only the nested if. With pass 1 every table
                        // falls straight through to creation.
                        if (pass == 0)//Transfer tables that are not dependent on other tables.
                            //Dependency is more of kind forign key constraint is on other table.
                            if (creationScript.Contains("FOREIGN KEY"))//If contains tables with forign key then transfer Those tables later.
                            {
                                // continue skips both creation and the progress step, so a
                                // deferred table advances the bar once, in pass 1.
                                tablesToBeTransferredLater.Add(tableName);
                                continue;
                            }


                        // Removes the length that the script prints for columns reported with
                        // length 2147483647 (text, image) or 1073741823 (ntext), leaving just the
                        // type name.
                        creationScript = creationScript.Replace("(2147483647)", "").Replace("(1073741823)", "");
                        // Character columns with maximum length -1, the max types, are printed as
                        // VARCHAR(-1); the trailing space in the match is the one before NULL or
                        // NOT NULL. NVARCHAR(-1) contains the same text and becomes Nvarchar(max),
                        // which SQL Server accepts because type names ignore case.
                        creationScript = creationScript.Replace("VARCHAR(-1) ", "varchar(max) ");

                        // The script is logged before it runs, so a failing script can be read in
                        // the detail log. If it fails, nothing below runs for this table and it is
                        // counted as failed, since the data copy needs the table to exist.
                        _cmnProObj.WriteLog("Script for table :" + tableName + " created succesfully." + Environment.NewLine + Environment.NewLine
                            + "Query : " + creationScript + Environment.NewLine + Environment.NewLine, "D");

                        //Run the script received in the above step.
                        ExecuteQuery(creationScript, connectionNewSql);

                        //Adding success a log message of success.
                        _cmnProObj.WriteLog("Table :" + tableName + " created succesfully " + Environment.NewLine + Environment.NewLine, "D");

                        //Removing non necessary data to execute the query.
                        //Procedure returns the scripts along with the data creation scripts
                        //for identity fields.
                        //Identity values are inserted by default to the main tables.
                        string selectColumns = RemoveIdentityColumnData(creationScript);

                        //Query to insert data from the old database to the newly created tables.
                        //Dynamic script.
                        string quotedTable = "[" + tableName.Replace("]", "]]") + "]";
                        // selectColumns is "*" when the script has no IDENTITY, otherwise a list
                        // without the identity column. With table Item, old database Sales and
                        // "[Name]" this builds INSERT INTO [Item] SELECT [Name] FROM
                        // [Sales].dbo.[Item]. Without a column list on the target, SQL Server
                        // fills the new table's non-identity columns in order and the identity
                        // column takes fresh values from its seed. The source is read by
                        // three-part name through the new connection, so both databases must be on
                        // the same server.
                        string dataTransferQuery = "INSERT INTO " + quotedTable + " SELECT " + selectColumns + " FROM [" + oldDbName.Replace("]", "]]") + "].dbo." + quotedTable + "";

                        //Calling query
                        ExecuteQuery(dataTransferQuery, connectionNewSql);

                        //log message for transfer of data.
                        _cmnProObj.WriteLog("Data in table : " + tableName + " Transfered succesfully." + Environment.NewLine + Environment.NewLine
                            + "Query : " + dataTransferQuery, "D");
                        // The data copy is logged only after it succeeded; a failed copy goes to
                        // the catch and its table is counted as failed even though the table
                        // itself was created.
                        _cmnProObj.WriteLog("\n----------------------------------------------------------------------------------------------------------", "D");
                        //updating number of tables transfered.
                        labelTransferedNumber.Text = Convert.ToString(Convert.ToInt32(labelTransferedNumber.Text) + 1);
                    }
                    catch (Exception ex)
                    {
                        //Logging error messages.
                        tablesNotTransferred.Add(tableName);
                        _cmnProObj.WriteLog("Error in table: " + tableName + Environment.NewLine + ex.Message, "B");
                        _cmnProObj.WriteLog("----------------------------------------------------------------------------------------------------------", "B");
                        //Updating failed tables.
                        labelFailedNumber.Text = Convert.ToString(Convert.ToInt32(labelFailedNumber.Text) + 1);
                    }
                    //updating Cursor status and progressbar status.
                    Cursor.Current = Cursors.WaitCursor;
                    // Steps once for every table handled in this pass, whether it succeeded or
                    // failed.
                    progressBarTransfer.Value += 1;
                    Application.DoEvents();
                    this.Refresh();
                }
            }
            catch (Exception ex)
            {
                _cmnProObj.WriteLog(ex.Message, "B");
                _cmnProObj.WriteLog("----------------------------------------------------------------------------------------------------------", "B");
            }
            // Only pass 0 adds to this list, so the second call's return value is empty and
            // Transfer ignores it.
            return tablesToBeTransferredLater;
        }

        /// <summary>
        /// It removes identity column data .
        /// </summary>
        /// <param name="originalScript"></param>
        /// <returns></returns>
        private string RemoveIdentityColumnData(string originalScript)
        {
            // Built up piece by piece only when the script contains IDENTITY; otherwise it becomes
            // "*".
            string columnList = null;
            try
            {
                
                //It gets the data in specific format in the form of create scripts.
                //Here it checks if there is any Identity Column or not for identity column it does not 
                //return a create script hence the code will remove the identity column from column list.
                //So that it can be inserted directly omitting identity column.

                if (originalScript.Contains("IDENTITY"))
                {
                    // Splitting on both newline forms handles the CHAR(10) the procedure puts
                    // before each column row, whatever separates the returned rows; the empty
                    // pieces that creates hold no ']' and are skipped. Element 0 is the CREATE
                    // TABLE header, which contains ']' and is skipped by its text.
                    string[] scriptLines = originalScript.Split(new[] { Environment.NewLine, "\n", "\r\n" }, StringSplitOptions.None);

                    foreach (string line in scriptLines)
                    {
                        // The comparison is by text, so any later line equal to the header is
                        // skipped as well, and so is a line without ']', such as a lone '('.
                        if (line != scriptLines[0] && (!line.Contains("IDENTITY")) && line.Contains("]"))
                        {
                            // i walks the line from its first character; column lines begin with
                            // the bracketed column name, which this loop relies on.
                            int i = 0;
                            // Copies the line up to its first ']', so "[Name] VARCHAR(50) NULL ,"
                            // yields "[Name" and then "]," is appended.
                            while (line[i] != ']')
                            {
                                columnList += line[i];
                                i++;
                            }
                            columnList += "],";
                        }
                    }
                    // Drops the final comma: "[A],[B]," becomes "[A],[B]". Traced: lines "[Id] INT
                    // IDENTITY(1,1) NOT NULL ," and "[Name] VARCHAR(50) NULL " give "[Name]",
                    // since the IDENTITY line is skipped.
                    columnList = columnList.Remove(columnList.Length - 1, 1);
                }
                else
                //All values are returned and there is no identity for identity column it does not return scripts.
                {
                    // Without an identity column every column can be copied by position, as the
                    // new table was created from the same script and has the same columns in the
                    // same order.
                    columnList = "*";
                }
            }
            catch (Exception ex)
            {
                _cmnProObj.WriteLog(ex.Message, "B");
                _cmnProObj.WriteLog("----------------------------------------------------------------------------------------------------------", "B");
            }
            // On an exception the catch has logged it and whatever was built so far is returned.
            return columnList;
        }

        /// <summary>
        /// It renames old database to a dummy name and the makes the new database as old one.
        /// It just changes the name by releasing all connections and then resetting the name.
        /// </summary>
        /// <param name="oldName"></param>
        /// <param name="newName"></param>
        /// <param name="connection"></param>
        /// <returns></returns>
        private bool renamingDatabases(string oldName, string newName, SqlConnection connection)
        {
            try
            {
                // Used for both renames in Transfer: first old name to "_old" name, then "_new"
                // name to the original name.
                labelStatusBar.Text = "Renaming" + oldName + " database";
                // SINGLE_USER WITH ROLLBACK IMMEDIATE rolls back and disconnects every other
                // session in the database so the rename can get exclusive access.
                ExecuteQuery("ALTER DATABASE [" + oldName.Replace("]", "]]") + "] SET SINGLE_USER WITH ROLLBACK IMMEDIATE", connection);
                //Renaming a database to another by releasing connections and setting connections again.
                _cmnProObj.WriteLog("Renaming " + oldName + " database ", "D");
                _cmnProObj.WriteLog("----------------------------------------------------------------------------------------------------------","D");
                // Quotes are doubled to keep both names inside the string literals. ExecuteScalar
                // gives null when the call returns no rows, and Convert.ToBoolean(null) is false,
                // so renamed is true; a failed rename surfaces as an exception and reaches the
                // catch instead.
                bool renamed = !Convert.ToBoolean(new SqlCommand("EXEC sp_renameDB '" + oldName.Replace("'", "''") + "','" + newName.Replace("'", "''") + "'", connection).ExecuteScalar());
                // Multi-user mode is restored under the new name, which the database carries once
                // the rename succeeded.
                ExecuteQuery("ALTER DATABASE [" + newName.Replace("]", "]]") + "] SET MULTI_USER", connection);
                return renamed;
            }
            catch (Exception ex)
            {
                _cmnProObj.WriteLog("Error in renaming " + oldName + " database " + ex.Message, "B");
                _cmnProObj.WriteLog("----------------------------------------------------------------------------------------------------------","B");
                // A failed rename leaves the old name in place, so multi-user mode is restored
                // under it.
                try
                {
                    // Errors from this restore are swallowed so the method still reports the
                    // original failure by returning false.
                    ExecuteQuery("ALTER DATABASE [" + oldName.Replace("]", "]]") + "] SET MULTI_USER", connection);
                }
                catch
                {
                }
                return false;
            }
        }

        /// <summary>
        /// It executes a normal query.
        /// </summary>
        /// <param name="query"></param>
        /// <param name="connection"></param>
        /// <returns></returns>
        internal static int ExecuteQuery(string query, SqlConnection connection)
        {
            // Returns the affected-row count from ExecuteNonQuery; callers in this form ignore it.
            int retValue = 0;
            SqlCommand sqlCmd = null;
            try
            {
                //Execute the query and return the value.
                sqlCmd = new SqlCommand(query, connection);
                // Every statement run through this method uses the timeout constant defined on
                // SQLConnection, including CREATE DATABASE and whole-table copies.
                sqlCmd.CommandTimeout = SQLConnection.INFINITE;
                // ExecuteNonQuery gives the rows affected for INSERT, UPDATE and DELETE and -1 for
                // other statements such as CREATE or ALTER.
                retValue = sqlCmd.ExecuteNonQuery();
            }
            catch
            {
                // Rethrows unchanged, so each caller's own catch decides whether a failure is
                // logged, counted as a failed table or ends the run; finally still disposes the
                // command.
                throw;
            }
            finally
            {
                if (sqlCmd != null) sqlCmd.Dispose();
            }
            return retValue;
        }

        /// <summary>
        /// It deletes a stored Procedure.
        /// </summary>
        /// <param name="conn"></param>
        private void deleteStoredProcedure(SqlConnection conn)
        {
            try
            {
                // Runs on the old database's connection, the one StoredProcedureForScripting used.
                // A failure is only logged; the procedure then stays behind and the next run
                // reuses it, since the creation step skips an existing one.
                labelStatusBar.Text = "Deleting Stored Procedure";
                //Deleting the stored procedure  created from the database for creating table creation script.
                _cmnProObj.WriteLog("Deleting stored procedure from old database ", "D");
                _cmnProObj.WriteLog("----------------------------------------------------------------------------------------------------------", "D");
                ExecuteQuery("DROP PROCEDURE CreateTableScript", conn);
            }
            catch (Exception ex)
            {
                _cmnProObj.WriteLog("Error in deleting the stored Procedue" + ex.Message, "B");
                _cmnProObj.WriteLog("----------------------------------------------------------------------------------------------------------", "B");
            }
        }

        /// <summary>
        /// It creates a new Database.
        /// </summary>
        /// <param name="databaseName"></param>
        /// <param name="connectionNew"></param>
        /// <returns></returns>
        private SQLConnection createDatabase(string databaseName, SQLConnection connectionNew, SqlConnection connectionOldSql)
        {
            try
            {
                // Called from Transfer with the "_new" name; the connection passed in already
                // holds the new database's connection string.
                labelStatusBar.Text = "Creating new database" + databaseName;
                //Creating new database on the server and connecting to it.
                _cmnProObj.WriteLog("Creating new database", "D");
                _cmnProObj.WriteLog("----------------------------------------------------------------------------------------------------------","D");
                // Single quotes are doubled for the string literals, while ']' is doubled
                // separately for the bracketed database name below.
                string literalName = databaseName.Replace("'", "''");
                // For name Sales_new123 and MDF folder D:\Db this gives data file NAME
                // 'Sales_new123_dat' with FILENAME 'D:\Db\Sales_new123.mdf', and the log file
                // likewise 'Sales_new123_log' in the LDF folder.
                string script = " CREATE DATABASE [" + databaseName.Replace("]", "]]") + "] ON ( NAME = '" +
                    literalName +
                    "_dat', FILENAME = '" +
                    textBoxMdfBrowse.Text.Replace("'", "''") +
                    @"\" + literalName + @".mdf') LOG ON "
                    + " ( NAME = '" + literalName + "_log', FILENAME = '" +
                    textBoxLdfBrowse.Text.Replace("'", "''") +
                    @"\" + literalName + ".ldf')";
                // Runs on the old database's connection because the new database does not exist
                // yet to connect to.
                ExecuteQuery(script, connectionOldSql);
                // Built only now, after CREATE DATABASE, because its connection string names the
                // database just created.
                connectionNew.BuildConnection();
                if ((connectionNew.Connection.State == ConnectionState.Open))
                {
                    return connectionNew;
                }
                return null;
            }
            catch (Exception ex)
            {
                _cmnProObj.WriteLog("Error in creating new database" + ex.Message, "B");
                _cmnProObj.WriteLog("----------------------------------------------------------------------------------------------------------","B");
                System.Windows.Forms.MessageBox.Show("New database can't be created" + Environment.NewLine + ex.Message, "Data Transfer", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                labelStatusBar.Text = "Check log for errors";
                // Transfer's finally does not re-enable buttonTransfer, so it is re-enabled here
                // when tables are still listed, allowing a retry with other folders.
                if (dataGridViewForTables.Rows.Count > 0)
                    buttonTransfer.Enabled = true;
                return null;
            }
        }

        /// <summary>
        /// Intialises the form.
        /// </summary>
        private void DataTransfer_Load(object sender, EventArgs e)
        {
            try
            {
                // The form's controls and CommonProcess already exist, since both are set up in
                // the constructor before Load fires.
                _cmnProObj.WriteLog("Loading form", "D");
                _cmnProObj.WriteLog("----------------------------------------------------------------------------------------------------------","B");
                // Must run before the radio button is checked below, because checking it starts
                // FindDatabases, which adds rows to the columns created here.
                initialiseDatagrid();
                CenterToScreen();
                // Setting Checked raises radioButtonShoperDatabases_CheckedChanged, which loads
                // the POS/HO databases when the form opens.
                radioButtonShoperDatabases.Checked = true;
            }
            catch (Exception ex)
            {
                _cmnProObj.WriteLog("Error in loading Form" + ex.Message, "B");
                _cmnProObj.WriteLog("----------------------------------------------------------------------------------------------------------","B");
            }
        }

        /// <summary>
        /// It initialises the data grid view of the form.
        /// </summary>
        /// <returns></returns>
        private bool initialiseDatagrid()
        {
            // The three _dtDatabases columns are added in the order that fixes the indexes used
            // elsewhere: row[0] connection string, row[1] display text, row[2] type. Adding a
            // column name twice throws, so this runs once per form.
            try
            {
                //Initialising the DataTable.
                _dtDatabases.Columns.Add("connectionString");
                _dtDatabases.Columns.Add("DatabaseInfo");
                _dtDatabases.Columns.Add("TypeOfDatabase");

                //Intialising the datagrid.
                dataGridViewForTables.AllowUserToResizeRows = false;
                dataGridViewForTables.AllowUserToResizeColumns = false;
                dataGridViewForTables.AllowUserToAddRows = false;
                dataGridViewForTables.AllowUserToDeleteRows = false;

                //Checkbox for datagrid.
                DataGridViewCheckBoxColumn checkBoxColumn = new DataGridViewCheckBoxColumn();
                // With TrueValue "1" and FalseValue "0", a click by the user stores a string,
                // while code writes bools; Transfer checks for both forms.
                checkBoxColumn.TrueValue = "1";
                checkBoxColumn.FalseValue = "0";
                checkBoxColumn.ReadOnly = false;
                checkBoxColumn.Width = 40;
                // The tick column is added first and so has index 0, with the name column at index
                // 1; FillTables, Transfer and checkAll_CheckedChanged use these indexes.
                dataGridViewForTables.Columns.Add(checkBoxColumn);

                // A plain CheckBox placed over the tick column's header, at (5,3) inside the grid,
                // serves as the select-all box; as a child of the grid it is disabled along with
                // groupBoxTables.
                CheckBox checkAll = new CheckBox();
                checkAll.Size = new Size(18, 18);
                checkAll.Location = new Point(5, 3);
                checkAll.CheckedChanged += new EventHandler(checkAll_CheckedChanged);
                dataGridViewForTables.Controls.Add(checkAll);
                checkBoxColumn.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
                // Setting the state raises checkAll_CheckedChanged. The grid is still empty at this
                // point.
                checkAll.CheckState = CheckState.Checked;

                //Name of the table column.
                DataGridViewColumn columnTableName = new DataGridViewColumn();

                // The name column is read-only, so users can change only the tick cells.
                columnTableName.Name = "TableName";
                columnTableName.HeaderText = "Name";
                columnTableName.ReadOnly = true;
                columnTableName.CellTemplate = new DataGridViewTextBoxCell();
                dataGridViewForTables.Columns.Add(columnTableName);
                return true;
            }
            catch (Exception ex)
            {
                _cmnProObj.WriteLog("Error while initialising Datatables." + ex.Message, "B");
                _cmnProObj.WriteLog("----------------------------------------------------------------------------------------------------------", "B");
                return false;
            }
        }

        /// <summary>
        /// It method is used when we check all check boxes.(to check all values)
        /// </summary>
        private void checkAll_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                Boolean isChecked = false;
                // The cast is guarded: if the sender is not a CheckBox, isChecked stays false and
                // every row is unticked.
                CheckBox headerCheckBox = sender as CheckBox;
                if (headerCheckBox != null)
                {
                    isChecked = headerCheckBox.Checked;
                }

                // Runs over the rows present at the moment; rows added later by FillTables get
                // true from their own Add call regardless of the header box.
                for (int rowIndex = 0; rowIndex < dataGridViewForTables.RowCount; rowIndex++)
                {
                    // Writes bool values, which Transfer accepts as ticked.
                    dataGridViewForTables[0, rowIndex].Value = isChecked;
                }
                // EndEdit commits a cell the user was editing, so the grid shows the values
                // written in the loop.
                dataGridViewForTables.EndEdit();
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, "Data Transfer", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error, System.Windows.Forms.MessageBoxDefaultButton.Button1);
            }
        }

        /// <summary>
        /// It is used when Shoper Database Details radio button is selected (Retrieves POS,HO databases)
        /// </summary>
        /// <returns></returns>
        private bool FindDatabases()
        {
            try
            {
                // ClearFields empties _dtDatabases and every list first, so calling this again, as
                // each switch back to this radio button does, does not duplicate rows.
                ClearFields();
                //function for finding databases and inserting them into the combo box of the form.
                labelStatusBar.Text = "Loading Databases";
                // posPresent and hoPresent become true only when a branch yields at least one
                // company database, not merely when the branch is installed.
                bool posPresent = false;
                bool hoPresent = false;
                if (ShoperParams.IsPosInstalled)
                {
                    //Adding POS databases.
                    ShoperParams pos = new ShoperParams(ShoperType.POS);
                    //adding security database.
                    string securityConnectionString = "server=" + pos.SQLServerName + ";uid="
                        + pos.SQLUserName + ";pwd=" + pos.SQLPassword + ";database=" + pos.SecurityDBName + "";
                    // The security database row is added before its connection is tried, so it is
                    // listed even when the company list cannot be read.
                    _dtDatabases.Rows.Add(securityConnectionString, "Security Database ( " + pos.SecurityDBName.ToString() + " )", "POS");
                    SQLConnection sqlObjSecurity = new SQLConnection(DBProvider.MSSQL, securityConnectionString);
                    sqlObjSecurity.SustainBroken = true;
                    sqlObjSecurity.BuildConnection();
                    // The company list is read only when the connection reports Open; otherwise
                    // this branch contributes just the security row.
                    if (sqlObjSecurity.Connection.State == ConnectionState.Open)
                    {
                        DataTable dtSecurityCompany = sqlObjSecurity.ExecuteQueryReturnDataTable("SELECT Nm,DbName FROM vaCompany ");
                        foreach (DataRow dr in dtSecurityCompany.Rows)
                        {
                            string companyConnectionString = "server=" + pos.SQLServerName + ";uid="
                                + pos.SQLUserName + ";pwd=" + pos.SQLPassword + ";database=" + dr.ItemArray[1].ToString() + "";
                            // Company rows come from vaCompany: Nm becomes the display text and
                            // DbName the database in the connection string, giving display text
                            // like "Main ( Co01 )".
                            _dtDatabases.Rows.Add(companyConnectionString, dr.ItemArray[0].ToString() + " ( " + dr.ItemArray[1].ToString() + " )", "POS");
                            posPresent = true;
                        }
                        sqlObjSecurity.Close();
                    }
                    _cmnProObj.WriteLog("POS databases added", "D");
                    _cmnProObj.WriteLog("----------------------------------------------------------------------------------------------------------","D");
                }
                // The HO branch builds its rows the same way as the POS branch, from its own
                // ShoperParams values.
                if (ShoperParams.IsHoInstalled)
                {
                    //Adding HO databases.
                    ShoperParams ho = new ShoperParams(ShoperType.HO);
                    //adding security database.
                    string securityConnectionString = "server=" + ho.SQLServerName + ";uid="
                        + ho.SQLUserName + ";pwd=" + ho.SQLPassword + ";database=" + ho.SecurityDBName + "";
                    _dtDatabases.Rows.Add(securityConnectionString, "Security Database ( " + ho.SecurityDBName.ToString() + " )", "HO");
                    SQLConnection sqlObjSecurity = new SQLConnection(DBProvider.MSSQL, securityConnectionString);
                    sqlObjSecurity.SustainBroken = true;
                    sqlObjSecurity.BuildConnection();
                    if (sqlObjSecurity.Connection.State == ConnectionState.Open)
                    {
                        DataTable dtSecurityCompany = sqlObjSecurity.ExecuteQueryReturnDataTable("SELECT Nm,DbName FROM vaCompany ");
                    
                        foreach (DataRow dr in dtSecurityCompany.Rows)
                        {
                            string companyConnectionString = "server=" + ho.SQLServerName + ";uid="
                                + ho.SQLUserName + ";pwd=" + ho.SQLPassword + ";database=" + dr.ItemArray[1].ToString() + "";
                            _dtDatabases.Rows.Add(companyConnectionString, dr.ItemArray[0].ToString() + " ( " + dr.ItemArray[1].ToString() + " )", "HO");
                            hoPresent = true;
                            sqlObjSecurity.Close();
                        }
                    }

                    _cmnProObj.WriteLog("HO databases added", "D");
                    _cmnProObj.WriteLog("----------------------------------------------------------------------------------------------------------", "D");
                }
                // No rows means neither branch is installed, because an installed branch always
                // adds its security row.
                if (_dtDatabases.Rows.Count == 0)
                {
                    _cmnProObj.WriteLog("Shoper is not present in this machine", "D");
                    _cmnProObj.WriteLog("----------------------------------------------------------------------------------------------------------","D");
                    System.Windows.Forms.MessageBox.Show("Shoper is not present in this machine", "Data Transfer", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                    return false;
                }
                // comboBoxDatabase first gets every row; the comboBoxPOSHO selection below
                // replaces them with one branch's rows. If neither branch found company rows,
                // comboBoxPOSHO stays empty and this full list, with nothing selected, is what
                // remains.
                foreach (DataRow dr in _dtDatabases.Rows)
                {
                    comboBoxDatabase.Items.Add(dr.ItemArray[1].ToString());
                }
                // The filter check box becomes visible only once a database list has loaded;
                // ClearFields hides it again.
                checkBoxRemoveTables.Visible = true;
                checkBoxRemoveTables.TabStop = true;
                // Setting SelectedIndex raises comboBoxPOSHO_SelectedIndexChanged, which refills
                // comboBoxDatabase, sets the MDF and LDF folders and, by selecting the first
                // database, leads to FillTables.
                if (posPresent && hoPresent)
                {
                    comboBoxPOSHO.Items.Add("Point Of Sale");
                    comboBoxPOSHO.Items.Add("Head Office");
                    comboBoxPOSHO.SelectedIndex = 0;
                }
                else if (posPresent)
                {
                    comboBoxPOSHO.Items.Add("Point Of Sale");
                    comboBoxPOSHO.SelectedIndex = 0;
                }
                else if (hoPresent)
                {
                    comboBoxPOSHO.Items.Add("Head Office");
                    comboBoxPOSHO.SelectedIndex = 0;
                }
                labelStatusBar.Text = "Databases Loaded";
            }
            catch (Exception ex)
            {
                _cmnProObj.WriteLog("Error in loading Databases for Transfer." + ex.Message, "B");
                _cmnProObj.WriteLog("----------------------------------------------------------------------------------------------------------","B");
                return false;
            }
            return true;
        }

        /// <summary>
        /// It creates a new Stored procedure if needed.
        /// </summary>
        /// <returns></returns>
        private bool StoredProcedureForScripting(SqlConnection oldDatabaseConnectionSql)
        {
            try
            {
                labelStatusBar.Text = "Creating Stored Procedure for Scripting procedure";
                //Creating temporary stored procedure to create creation scripts.
                _cmnProObj.WriteLog("Creating Stored Procedure for Scripting procedure", "D");
                _cmnProObj.WriteLog("----------------------------------------------------------------------------------------------------------","B");
                // An existing procedure named CreateTableScript is reused as it stands, without
                // comparing its text; only a missing one is created.
                SqlCommand procedureCountCommand = new SqlCommand("select count(name) from sys.objects where type_desc ='SQL_STORED_PROCEDURE' AND name IN ('CreateTableScript')", oldDatabaseConnectionSql);
                if (Convert.ToInt32(procedureCountCommand.ExecuteScalar()) == 0)
                {

                    // The procedure text is built line by line and sent as one batch; CREATE PROC
                    // must be the first statement of its batch, which it is here.
                    StringBuilder sqlScript = new StringBuilder();
                    sqlScript.Append("CREATE proc CreateTableScript" + Environment.NewLine);
                    sqlScript.Append("(" + Environment.NewLine);
                    sqlScript.Append("@TableName SYSNAME," + Environment.NewLine);
                    sqlScript.Append("@IncludeConstraints BIT = 1," + Environment.NewLine);
                    sqlScript.Append("@IncludeIndexes BIT = 1," + Environment.NewLine);
                    sqlScript.Append("@NewTableName SYSNAME = NULL," + Environment.NewLine);
                    sqlScript.Append("@UseSystemDataTypes BIT = 0" + Environment.NewLine);
                    sqlScript.Append(")" + Environment.NewLine);
                    sqlScript.Append("AS" + Environment.NewLine);
                    sqlScript.Append("BEGIN" + Environment.NewLine);
                    sqlScript.Append("SET NOCOUNT ON;" + Environment.NewLine);
                    // @MainDefinition holds what the final SELECT returns; @Definition collects
                    // the output rows with an identity DefinitionID that fixes their order.
                    sqlScript.Append("DECLARE @MainDefinition TABLE" + Environment.NewLine);
                    sqlScript.Append("(" + Environment.NewLine);
                    sqlScript.Append("FieldValue NVARCHAR(500)" + Environment.NewLine);
                    sqlScript.Append(")" + Environment.NewLine);
                    sqlScript.Append("DECLARE @DBName SYSNAME" + Environment.NewLine);
                    sqlScript.Append("DECLARE @ClusteredPK BIT" + Environment.NewLine);
                    sqlScript.Append("DECLARE @TableSchema NVARCHAR(255)" + Environment.NewLine);
                    sqlScript.Append("SET @DBName = DB_NAME(DB_ID())" + Environment.NewLine);
                    sqlScript.Append("SELECT @TableName = name FROM sysobjects WHERE id = OBJECT_ID(@TableName)" + Environment.NewLine);
                    // @ShowFields gets one row per column of @TableName, in ordinal order, with
                    // type, length, precision, nullability, default and identity details.
                    sqlScript.Append("DECLARE @ShowFields TABLE" + Environment.NewLine);
                    sqlScript.Append("(" + Environment.NewLine);
                    sqlScript.Append("FieldID INT IDENTITY(1,1)," + Environment.NewLine);
                    sqlScript.Append("DatabaseName VARCHAR(100)," + Environment.NewLine);
                    sqlScript.Append("TableOwner VARCHAR(100)," + Environment.NewLine);
                    sqlScript.Append("TableName VARCHAR(100)," + Environment.NewLine);
                    sqlScript.Append("FieldName VARCHAR(100)," + Environment.NewLine);
                    sqlScript.Append("ColumnPosition INT," + Environment.NewLine);
                    sqlScript.Append("ColumnDefaultValue VARCHAR(100)," + Environment.NewLine);
                    sqlScript.Append("ColumnDefaultName VARCHAR(100)," + Environment.NewLine);
                    sqlScript.Append("IsNullable BIT," + Environment.NewLine);
                    sqlScript.Append("DataType VARCHAR(100)," + Environment.NewLine);
                    sqlScript.Append("MaxLength INT," + Environment.NewLine);
                    sqlScript.Append("NumericPrecision INT," + Environment.NewLine);
                    sqlScript.Append("NumericScale INT," + Environment.NewLine);
                    sqlScript.Append("DomainName VARCHAR(100)," + Environment.NewLine);
                    sqlScript.Append("FieldListingName VARCHAR(110)," + Environment.NewLine);
                    sqlScript.Append("FieldDefinition CHAR(1)," + Environment.NewLine);
                    sqlScript.Append("IdentityColumn BIT," + Environment.NewLine);
                    sqlScript.Append("IdentitySeed INT," + Environment.NewLine);
                    sqlScript.Append("IdentityIncrement INT," + Environment.NewLine);
                    sqlScript.Append("IsCharColumn BIT" + Environment.NewLine);
                    sqlScript.Append(")" + Environment.NewLine);
                    sqlScript.Append("DECLARE @HoldingArea TABLE" + Environment.NewLine);
                    sqlScript.Append("(" + Environment.NewLine);
                    sqlScript.Append("FldID SMALLINT IDENTITY(1,1)," + Environment.NewLine);
                    sqlScript.Append("Flds VARCHAR(4000)," + Environment.NewLine);
                    sqlScript.Append("FldValue CHAR(1) DEFAULT(0)" + Environment.NewLine);
                    sqlScript.Append(")" + Environment.NewLine);
                    sqlScript.Append("DECLARE @PKObjectID TABLE" + Environment.NewLine);
                    sqlScript.Append("(" + Environment.NewLine);
                    sqlScript.Append("ObjectID INT" + Environment.NewLine);
                    sqlScript.Append(")" + Environment.NewLine);
                    sqlScript.Append("DECLARE @Uniques TABLE" + Environment.NewLine);
                    sqlScript.Append("(" + Environment.NewLine);
                    sqlScript.Append("ObjectID INT" + Environment.NewLine);
                    sqlScript.Append(")" + Environment.NewLine);
                    sqlScript.Append("DECLARE @HoldingAreaValues TABLE" + Environment.NewLine);
                    sqlScript.Append("(" + Environment.NewLine);
                    sqlScript.Append("FldID SMALLINT IDENTITY(1,1)," + Environment.NewLine);
                    sqlScript.Append("Flds VARCHAR(4000)," + Environment.NewLine);
                    sqlScript.Append("FldValue CHAR(1) DEFAULT(0)" + Environment.NewLine);
                    sqlScript.Append(")" + Environment.NewLine);
                    sqlScript.Append("DECLARE @Definition TABLE" + Environment.NewLine);
                    sqlScript.Append("(" + Environment.NewLine);
                    sqlScript.Append("DefinitionID SMALLINT IDENTITY(1,1)," + Environment.NewLine);
                    sqlScript.Append("FieldValue NVARCHAR(500)" + Environment.NewLine);
                    sqlScript.Append(")" + Environment.NewLine);
                    // Column metadata comes from INFORMATION_SCHEMA.COLUMNS joined to sys.columns,
                    // sys.identity_columns, sys.types and the default constraint objects.
                    sqlScript.Append("INSERT INTO @ShowFields" + Environment.NewLine);
                    sqlScript.Append("(" + Environment.NewLine);
                    sqlScript.Append("DatabaseName," + Environment.NewLine);
                    sqlScript.Append("TableOwner," + Environment.NewLine);
                    sqlScript.Append("TableName," + Environment.NewLine);
                    sqlScript.Append("FieldName," + Environment.NewLine);
                    sqlScript.Append("ColumnPosition," + Environment.NewLine);
                    sqlScript.Append("ColumnDefaultValue," + Environment.NewLine);
                    sqlScript.Append("ColumnDefaultName," + Environment.NewLine);
                    sqlScript.Append("IsNullable," + Environment.NewLine);
                    sqlScript.Append("DataType," + Environment.NewLine);
                    sqlScript.Append("MaxLength," + Environment.NewLine);
                    sqlScript.Append("NumericPrecision," + Environment.NewLine);
                    sqlScript.Append("NumericScale," + Environment.NewLine);
                    sqlScript.Append("DomainName," + Environment.NewLine);
                    sqlScript.Append("FieldListingName," + Environment.NewLine);
                    sqlScript.Append("FieldDefinition," + Environment.NewLine);
                    sqlScript.Append("IdentityColumn," + Environment.NewLine);
                    sqlScript.Append("IdentitySeed," + Environment.NewLine);
                    sqlScript.Append("IdentityIncrement," + Environment.NewLine);
                    sqlScript.Append("IsCharColumn" + Environment.NewLine);
                    sqlScript.Append(")" + Environment.NewLine);
                    sqlScript.Append("SELECT" + Environment.NewLine);
                    sqlScript.Append("DB_NAME()," + Environment.NewLine);
                    sqlScript.Append("TABLE_SCHEMA," + Environment.NewLine);
                    sqlScript.Append("TABLE_NAME," + Environment.NewLine);
                    sqlScript.Append("COLUMN_NAME," + Environment.NewLine);
                    sqlScript.Append("CAST(ORDINAL_POSITION AS INT)," + Environment.NewLine);
                    sqlScript.Append("COLUMN_DEFAULT," + Environment.NewLine);
                    sqlScript.Append("dobj.name AS ColumnDefaultName," + Environment.NewLine);
                    sqlScript.Append("CASE WHEN c.IS_NULLABLE = 'YES' THEN 1 ELSE 0 END," + Environment.NewLine);
                    sqlScript.Append("DATA_TYPE," + Environment.NewLine);
                    sqlScript.Append("CAST(CHARACTER_MAXIMUM_LENGTH AS INT)," + Environment.NewLine);
                    sqlScript.Append("CAST(NUMERIC_PRECISION AS INT)," + Environment.NewLine);
                    sqlScript.Append("CAST(NUMERIC_SCALE AS INT)," + Environment.NewLine);
                    sqlScript.Append("DOMAIN_NAME," + Environment.NewLine);
                    sqlScript.Append("COLUMN_NAME + ',','' AS FieldDefinition," + Environment.NewLine);
                    sqlScript.Append("CASE WHEN ic.object_id IS NULL THEN 0 ELSE 1 END AS IdentityColumn," + Environment.NewLine);
                    sqlScript.Append("CAST(ISNULL(ic.seed_value,0) AS INT) AS IdentitySeed," + Environment.NewLine);
                    sqlScript.Append("CAST(ISNULL(ic.increment_value,0) AS INT) AS IdentityIncrement," + Environment.NewLine);
                    sqlScript.Append("CASE WHEN st.collation_name IS NOT NULL THEN 1 ELSE 0 END AS IsCharColumn" + Environment.NewLine);
                    sqlScript.Append("FROM" + Environment.NewLine);
                    sqlScript.Append("INFORMATION_SCHEMA.COLUMNS c" + Environment.NewLine);
                    sqlScript.Append("JOIN sys.columns sc ON c.TABLE_NAME = OBJECT_NAME(sc.object_id) AND c.COLUMN_NAME = sc.Name" + Environment.NewLine);
                    sqlScript.Append("LEFT JOIN sys.identity_columns ic ON c.TABLE_NAME = OBJECT_NAME(ic.object_id) AND c.COLUMN_NAME = ic.Name" + Environment.NewLine);
                    // Joining sys.types on the domain or data type name gives IsCharColumn, set
                    // when the type has a collation, that is for character types.
                    sqlScript.Append("JOIN sys.types st ON COALESCE(c.DOMAIN_NAME,c.DATA_TYPE) = st.name" + Environment.NewLine);
                    sqlScript.Append("LEFT OUTER JOIN sys.objects dobj ON dobj.object_id = sc.default_object_id AND dobj.type = 'D'" + Environment.NewLine);
                    sqlScript.Append("WHERE c.TABLE_NAME = @TableName" + Environment.NewLine);
                    sqlScript.Append("ORDER BY" + Environment.NewLine);
                    sqlScript.Append("c.TABLE_NAME, c.ORDINAL_POSITION" + Environment.NewLine);
                    sqlScript.Append("SELECT TOP 1 @TableSchema = TableOwner" + Environment.NewLine);
                    sqlScript.Append("FROM @ShowFields" + Environment.NewLine);
                    sqlScript.Append("INSERT INTO @HoldingArea (Flds) VALUES('(')" + Environment.NewLine);
                    sqlScript.Append("INSERT INTO @Definition(FieldValue)" + Environment.NewLine);
                    // First output row: "CREATE TABLE " plus schema and bracketed name, e.g.
                    // "CREATE TABLE dbo.[Item]"; @NewTableName could replace the name, but
                    // TransferTables passes only @TableName.
                    sqlScript.Append("VALUES ('CREATE TABLE ' + CASE WHEN @NewTableName IS NOT NULL THEN CHAR(91) + @NewTableName + CHAR(93) ELSE @TableSchema + '.' + CHAR(91) +@TableName+CHAR(93) END)" + Environment.NewLine);
                    sqlScript.Append("INSERT INTO @Definition(FieldValue)" + Environment.NewLine);
                    sqlScript.Append("VALUES('(')" + Environment.NewLine);
                    sqlScript.Append("INSERT INTO @Definition(FieldValue)" + Environment.NewLine);
                    sqlScript.Append("SELECT" + Environment.NewLine);
                    // Each column row starts with CHAR(10) and the bracketed name, then the
                    // upper-case type with length for character columns, precision and scale for
                    // decimal and numeric, any IDENTITY(seed,increment), NULL or NOT NULL and a
                    // named default. Examples: "[Id] INT IDENTITY(1,1) NOT NULL ," and "[Price]
                    // DECIMAL(10,2) NOT NULL ,".
                    sqlScript.Append("CHAR(10) + CHAR(91) + FieldName + CHAR(93) + ' ' +" + Environment.NewLine);
                    sqlScript.Append("CASE" + Environment.NewLine);
                    sqlScript.Append("WHEN DomainName IS NOT NULL AND @UseSystemDataTypes = 0 THEN" + Environment.NewLine);
                    sqlScript.Append("DomainName + CASE WHEN IsNullable = 1 THEN ' NULL ' ELSE ' NOT NULL ' END" + Environment.NewLine);
                    sqlScript.Append("ELSE UPPER(DataType) +" + Environment.NewLine);
                    sqlScript.Append("CASE WHEN IsCharColumn = 1 THEN '(' + CAST(MaxLength AS VARCHAR(10)) + ')' ELSE '' END +" + Environment.NewLine);
                    sqlScript.Append("CASE WHEN DataType IN ('decimal','numeric') THEN '(' + CAST(NumericPrecision AS VARCHAR(10)) + ',' + CAST(NumericScale AS VARCHAR(10)) + ')' ELSE '' END +" + Environment.NewLine);
                    sqlScript.Append("CASE WHEN IdentityColumn = 1 THEN" + Environment.NewLine);
                    sqlScript.Append("' IDENTITY(' + CAST(IdentitySeed AS VARCHAR(5))+ ',' + CAST(IdentityIncrement AS VARCHAR(5)) + ')' ELSE '' END +" + Environment.NewLine);
                    sqlScript.Append("CASE WHEN IsNullable = 1 THEN ' NULL ' ELSE ' NOT NULL ' END +" + Environment.NewLine);
                    sqlScript.Append("CASE WHEN ColumnDefaultName IS NOT NULL AND @IncludeConstraints = 1 THEN" + Environment.NewLine);
                    sqlScript.Append("'CONSTRAINT [' + ColumnDefaultName + '] DEFAULT' + ColumnDefaultValue ELSE '' END" + Environment.NewLine);
                    sqlScript.Append("END +" + Environment.NewLine);
                    // Every column row except the one with the highest FieldID ends in a comma;
                    // the constraint rows that follow bring their own leading comma.
                    sqlScript.Append("CASE WHEN FieldID = (SELECT MAX(FieldID) FROM @ShowFields) THEN '' ELSE ',' END" + Environment.NewLine);
                    sqlScript.Append("FROM @ShowFields" + Environment.NewLine);
                    sqlScript.Append("IF @IncludeConstraints = 1" + Environment.NewLine);
                    sqlScript.Append("BEGIN" + Environment.NewLine);
                    sqlScript.Append("INSERT INTO @Definition(FieldValue)" + Environment.NewLine);
                    sqlScript.Append("SELECT" + Environment.NewLine);
                    // Foreign key rows read ",CONSTRAINT [name] FOREIGN KEY (cols) REFERENCES
                    // [table](cols)"; this is the text TransferTables searches for when deferring
                    // a table.
                    sqlScript.Append("',CONSTRAINT [' + name + '] FOREIGN KEY (' + ParentColumns + ') REFERENCES [' + ReferencedObject + '](' + ReferencedColumns + ')'" + Environment.NewLine);
                    sqlScript.Append("FROM" + Environment.NewLine);
                    sqlScript.Append("(" + Environment.NewLine);
                    sqlScript.Append("SELECT" + Environment.NewLine);
                    sqlScript.Append("ReferencedObject = OBJECT_NAME(fk.referenced_object_id), ParentObject = OBJECT_NAME(parent_object_id),fk.name," + Environment.NewLine);
                    // Column lists are joined with FOR XML PATH into "a,b," and cut with REVERSE
                    // and SUBSTRING from position 2: ",b,a" loses its first character to "b,a",
                    // which reverses back to "a,b".
                    sqlScript.Append("REVERSE(SUBSTRING(REVERSE((" + Environment.NewLine);
                    sqlScript.Append("SELECT cp.name + ','" + Environment.NewLine);
                    sqlScript.Append("FROM" + Environment.NewLine);
                    sqlScript.Append("sys.foreign_key_columns fkc" + Environment.NewLine);
                    sqlScript.Append("JOIN sys.columns cp ON fkc.parent_object_id = cp.object_id AND fkc.parent_column_id = cp.column_id" + Environment.NewLine);
                    sqlScript.Append("WHERE fkc.constraint_object_id = fk.object_id" + Environment.NewLine);
                    sqlScript.Append("FOR XML PATH('')" + Environment.NewLine);
                    sqlScript.Append(")), 2, 8000)) ParentColumns," + Environment.NewLine);
                    sqlScript.Append("REVERSE(SUBSTRING(REVERSE((" + Environment.NewLine);
                    sqlScript.Append("SELECT cr.name + ','" + Environment.NewLine);
                    sqlScript.Append("FROM" + Environment.NewLine);
                    sqlScript.Append("sys.foreign_key_columns fkc" + Environment.NewLine);
                    sqlScript.Append("JOIN sys.columns cr ON fkc.referenced_object_id = cr.object_id AND fkc.referenced_column_id = cr.column_id" + Environment.NewLine);
                    sqlScript.Append("WHERE fkc.constraint_object_id = fk.object_id" + Environment.NewLine);
                    sqlScript.Append("FOR XML PATH('')" + Environment.NewLine);
                    sqlScript.Append(")), 2, 8000)) ReferencedColumns" + Environment.NewLine);
                    sqlScript.Append("FROM sys.foreign_keys fk" + Environment.NewLine);
                    sqlScript.Append(") a" + Environment.NewLine);
                    sqlScript.Append("WHERE ParentObject = @TableName" + Environment.NewLine);
                    sqlScript.Append("INSERT INTO @Definition(FieldValue)" + Environment.NewLine);
                    // Check constraints are copied with their stored definition text.
                    sqlScript.Append("SELECT',CONSTRAINT [' + name + '] CHECK ' + definition FROM sys.check_constraints" + Environment.NewLine);
                    sqlScript.Append("WHERE OBJECT_NAME(parent_object_id) = @TableName" + Environment.NewLine);
                    sqlScript.Append("INSERT INTO @PKObjectID(ObjectID)" + Environment.NewLine);
                    sqlScript.Append("SELECT DISTINCT" + Environment.NewLine);
                    sqlScript.Append("PKObject = cco.object_id" + Environment.NewLine);
                    sqlScript.Append("FROM" + Environment.NewLine);
                    sqlScript.Append("sys.key_constraints cco" + Environment.NewLine);
                    sqlScript.Append("JOIN sys.index_columns cc ON cco.parent_object_id = cc.object_id AND cco.unique_index_id = cc.index_id" + Environment.NewLine);
                    sqlScript.Append("JOIN sys.indexes i ON cc.object_id = i.object_id AND cc.index_id = i.index_id" + Environment.NewLine);
                    sqlScript.Append("WHERE" + Environment.NewLine);
                    sqlScript.Append("OBJECT_NAME(parent_object_id) = @TableName AND" + Environment.NewLine);
                    sqlScript.Append("i.type = 1 AND" + Environment.NewLine);
                    sqlScript.Append("is_primary_key = 1" + Environment.NewLine);
                    sqlScript.Append("INSERT INTO @Uniques(ObjectID)" + Environment.NewLine);
                    sqlScript.Append("SELECT DISTINCT" + Environment.NewLine);
                    sqlScript.Append("PKObject = cco.object_id" + Environment.NewLine);
                    sqlScript.Append("FROM" + Environment.NewLine);
                    sqlScript.Append("sys.key_constraints cco" + Environment.NewLine);
                    sqlScript.Append("JOIN sys.index_columns cc ON cco.parent_object_id = cc.object_id AND cco.unique_index_id = cc.index_id" + Environment.NewLine);
                    sqlScript.Append("JOIN sys.indexes i ON cc.object_id = i.object_id AND cc.index_id = i.index_id" + Environment.NewLine);
                    sqlScript.Append("WHERE" + Environment.NewLine);
                    sqlScript.Append("OBJECT_NAME(parent_object_id) = @TableName AND" + Environment.NewLine);
                    sqlScript.Append("i.type = 2 AND" + Environment.NewLine);
                    sqlScript.Append("is_primary_key = 0 AND" + Environment.NewLine);
                    sqlScript.Append("is_unique_constraint = 1" + Environment.NewLine);
                    sqlScript.Append("SET @ClusteredPK = CASE WHEN @@ROWCOUNT > 0 THEN 1 ELSE 0 END" + Environment.NewLine);
                    // Primary key and unique constraint rows list their bracketed key columns with
                    // ASC or DESC.
                    sqlScript.Append("INSERT INTO @Definition(FieldValue)" + Environment.NewLine);
                    sqlScript.Append("SELECT ',CONSTRAINT ' + name + CASE type WHEN 'PK' THEN" + Environment.NewLine);
                    sqlScript.Append("' PRIMARY KEY ' + CASE WHEN pk.ObjectID IS NULL THEN ' NONCLUSTERED ' ELSE ' CLUSTERED ' END" + Environment.NewLine);
                    sqlScript.Append("WHEN 'UQ' THEN ' UNIQUE ' END + CASE WHEN u.ObjectID IS NOT NULL THEN ' NONCLUSTERED ' ELSE '' END + '(' +" + Environment.NewLine);
                    sqlScript.Append("REVERSE(SUBSTRING(REVERSE((" + Environment.NewLine);
                    sqlScript.Append("SELECT" + Environment.NewLine);
                    sqlScript.Append("CHAR(91) + c.name +CHAR(93) + + CASE WHEN cc.is_descending_key = 1 THEN ' DESC' ELSE ' ASC' END + ','" + Environment.NewLine);
                    sqlScript.Append("FROM" + Environment.NewLine);
                    sqlScript.Append("sys.key_constraints ccok" + Environment.NewLine);
                    sqlScript.Append("LEFT JOIN sys.index_columns cc ON ccok.parent_object_id = cc.object_id AND cco.unique_index_id = cc.index_id" + Environment.NewLine);
                    sqlScript.Append("LEFT JOIN sys.columns c ON cc.object_id = c.object_id AND cc.column_id = c.column_id" + Environment.NewLine);
                    sqlScript.Append("LEFT JOIN sys.indexes i ON cc.object_id = i.object_id AND cc.index_id = i.index_id" + Environment.NewLine);
                    sqlScript.Append("WHERE" + Environment.NewLine);
                    sqlScript.Append("i.object_id = ccok.parent_object_id AND" + Environment.NewLine);
                    sqlScript.Append("ccok.object_id = cco.object_id" + Environment.NewLine);
                    sqlScript.Append("FOR XML PATH('')" + Environment.NewLine);
                    sqlScript.Append(")), 2, 8000)) + ')'" + Environment.NewLine);
                    sqlScript.Append("FROM" + Environment.NewLine);
                    sqlScript.Append("sys.key_constraints cco" + Environment.NewLine);
                    sqlScript.Append("LEFT JOIN @PKObjectID pk ON cco.object_id = pk.ObjectID" + Environment.NewLine);
                    sqlScript.Append("LEFT JOIN @Uniques u ON cco.object_id = u.objectID" + Environment.NewLine);
                    sqlScript.Append("WHERE" + Environment.NewLine);
                    sqlScript.Append("OBJECT_NAME(cco.parent_object_id) = @TableName" + Environment.NewLine);
                    sqlScript.Append("END" + Environment.NewLine);
                    sqlScript.Append("INSERT INTO @Definition(FieldValue)" + Environment.NewLine);
                    // Closing parenthesis of CREATE TABLE; the index and extended property rows
                    // after it are separate statements in the same script.
                    sqlScript.Append("VALUES(')')" + Environment.NewLine);
                    sqlScript.Append("IF @IncludeIndexes = 1" + Environment.NewLine);
                    sqlScript.Append("BEGIN" + Environment.NewLine);
                    sqlScript.Append("INSERT INTO @Definition(FieldValue)" + Environment.NewLine);
                    sqlScript.Append("SELECT" + Environment.NewLine);
                    // Indexes are scripted as CREATE plus type_desc plus INDEX, leaving out those
                    // that back primary keys and unique constraints, which the constraint rows
                    // already create.
                    sqlScript.Append("ISNULL(('CREATE ' + type_desc + ' INDEX [' + [name] COLLATE SQL_Latin1_General_CP1_CI_AS + '] ON [' + OBJECT_NAME(object_id) + '] (' +" + Environment.NewLine);
                    sqlScript.Append("REVERSE(SUBSTRING(REVERSE((" + Environment.NewLine);
                    sqlScript.Append("SELECT name + CASE WHEN sc.is_descending_key = 1 THEN ' DESC' ELSE ' ASC' END + ','" + Environment.NewLine);
                    sqlScript.Append("FROM" + Environment.NewLine);
                    sqlScript.Append("sys.index_columns sc" + Environment.NewLine);
                    sqlScript.Append("JOIN sys.columns c ON sc.object_id = c.object_id AND sc.column_id = c.column_id" + Environment.NewLine);
                    sqlScript.Append("WHERE" + Environment.NewLine);
                    sqlScript.Append("OBJECT_NAME(sc.object_id) = @TableName AND" + Environment.NewLine);
                    sqlScript.Append("sc.object_id = i.object_id AND" + Environment.NewLine);
                    sqlScript.Append("sc.index_id = i.index_id" + Environment.NewLine);
                    sqlScript.Append("ORDER BY index_column_id ASC" + Environment.NewLine);
                    sqlScript.Append("FOR XML PATH('')" + Environment.NewLine);
                    sqlScript.Append(")), 2, 8000)) + ')' ),'')" + Environment.NewLine);
                    sqlScript.Append("FROM sys.indexes i" + Environment.NewLine);
                    sqlScript.Append("WHERE" + Environment.NewLine);
                    sqlScript.Append("OBJECT_NAME(object_id) = @TableName" + Environment.NewLine);
                    sqlScript.Append("AND CASE WHEN @ClusteredPK = 1 AND is_primary_key = 1 AND type = 1 THEN 0 ELSE 1 END = 1" + Environment.NewLine);
                    sqlScript.Append("AND is_unique_constraint = 0" + Environment.NewLine);
                    sqlScript.Append("AND is_primary_key = 0" + Environment.NewLine);
                    sqlScript.Append("END" + Environment.NewLine);
                    sqlScript.Append("INSERT INTO @Definition(FieldValue)" + Environment.NewLine);
                    // Column descriptions and other extended properties become
                    // sp_addextendedproperty calls on schema dbo.
                    sqlScript.Append("SELECT 'EXEC sys.sp_addextendedproperty @name=N'''+name+''', @value=N'''+CONVERT(varchar(100),value)+''' , @level0type=N''SCHEMA'',@level0name=N''dbo'', @level1type=N''TABLE'',@level1name=N'''+@TableName+'''," + Environment.NewLine);
                    sqlScript.Append("@level2type=N''COLUMN'',@level2name=N'''+objName+''''" + Environment.NewLine);
                    sqlScript.Append("FROM ::fn_listextendedproperty(NULL, 'SCHEMA'," + Environment.NewLine);
                    sqlScript.Append("'dbo', 'TABLE', @TableName, 'COLUMN', NULL) WHERE CONVERT(varchar(100),value)<>''" + Environment.NewLine);
                    sqlScript.Append(Environment.NewLine);
                    // Copying in DefinitionID order makes the final SELECT return the rows in the
                    // order they were added.
                    sqlScript.Append("INSERT INTO @MainDefinition(FieldValue)" + Environment.NewLine);
                    sqlScript.Append("SELECT FieldValue FROM @Definition" + Environment.NewLine);
                    sqlScript.Append("ORDER BY DefinitionID ASC" + Environment.NewLine);
                    sqlScript.Append("SELECT * FROM @MainDefinition" + Environment.NewLine);
                    sqlScript.Append("END");
                    // Created through the old database's connection because the procedure reads
                    // that database's catalog views when it runs.
                    ExecuteQuery(sqlScript.ToString(), oldDatabaseConnectionSql);
                }
                return true;
            }
            catch (Exception ex)
            {
                _cmnProObj.WriteLog("Error in making stored procedure for creating scripts " + ex.Message, "B");
                _cmnProObj.WriteLog("----------------------------------------------------------------------------------------------------------","B");
                return false;
            }
        }

        /// <summary>
        /// onClick of exit button closes the form.
        /// </summary>
        private void buttonExit_Click(object sender, EventArgs e)
        {
            try
            {
                _cmnProObj.WriteLog("Exiting Process", "B");
                _cmnProObj.WriteLog("----------------------------------------------------------------------------------------------------------","B");
                Close();
            }
            catch (Exception ex)
            {
                _cmnProObj.WriteLog("Error in exiting form." + ex.Message, "B");
                _cmnProObj.WriteLog("----------------------------------------------------------------------------------------------------------","B");
            }
        }

        /// <summary>
        /// On Selection of database from drop down.
        /// </summary>
        private void comboBoxDatabase_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Re-enables the grid, which Transfer disables when it lists failed tables, and
                // zeroes the counters before the next database's tables load.
                dataGridViewForTables.Enabled = true;
                labelTransferedNumber.Text = "0";
                labelFailedNumber.Text = "0";
                labelTotalNumber.Text = "0";
                linkLabelViewLog.Visible = true;
                progressBarTransfer.Value = 0;
                // Skips FillTables while the list is empty, such as right after ClearFields.
                if (comboBoxDatabase.Items.Count > 0)
                {
                    //Fill the tables.
                    FillTables();
                }
            }
            catch (Exception ex)
            {
                _cmnProObj.WriteLog("Error while setting index of combobox for database." + ex.Message, "B");
                _cmnProObj.WriteLog("----------------------------------------------------------------------------------------------------------","B");
            }
        }

        /// <summary>
        /// On Change of HO/POS selction from drop down.
        /// It appends all HO databases or POS databases to the combo box.
        /// </summary>
        private void comboBoxPOSHO_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Rows are chosen by the type column: "Head Office" keeps HO rows and "Point Of
                // Sale" keeps POS rows, the same strings FindDatabases wrote.
                if (comboBoxPOSHO.Text == "Head Office")
                {
                    comboBoxDatabase.Items.Clear();
                    foreach (DataRow row in _dtDatabases.Rows)
                    {
                        if (row[2].ToString() == "HO")
                        {
                            comboBoxDatabase.Items.Add(row.ItemArray[1].ToString());
                        }
                    }
                    //setting the mdf and ldf paths to the HO databases.
                    SetMDFPath(ShoperType.HO);
                }
                else if (comboBoxPOSHO.Text == "Point Of Sale")
                {
                    comboBoxDatabase.Items.Clear();
                    foreach (DataRow row in _dtDatabases.Rows)
                    {
                        if (row[2].ToString() == "POS")
                        {
                            comboBoxDatabase.Items.Add(row.ItemArray[1].ToString());
                        }
                    }
                    //setting the mdf and ldf paths to the POS databases.
                    SetMDFPath(ShoperType.POS);
                }
                // Raises comboBoxDatabase_SelectedIndexChanged and so FillTables for the branch's
                // first database; each listed branch has at least its security row, so the list is
                // not empty here.
                comboBoxDatabase.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                _cmnProObj.WriteLog("Error while setting index of combobox for database." + ex.Message, "B");
                _cmnProObj.WriteLog("----------------------------------------------------------------------------------------------------------","B");
            }
        }

        /// <summary>
        /// It opens up a dialog box to let you choose the folder path for MDF file.
        /// The selected LDF path is same as the MDF file path initially,but can be chaged later.
        /// </summary>
        private void buttonMdfBrowse_Click(object sender, EventArgs e)
        {
            try
            {
                // The dialog starts from the current MDF text; a cancel leaves both boxes
                // unchanged.
                FolderBrowserDialog dialog = new FolderBrowserDialog();

                //If the user tries to change MDF path,the mdf selcted is by default like the ldf path.
                dialog.SelectedPath = textBoxMdfBrowse.Text;
                // RootFolder keeps browsing under My Computer.
                dialog.RootFolder = Environment.SpecialFolder.MyComputer;

                DialogResult dialogResult = dialog.ShowDialog();
                if (dialogResult == DialogResult.OK)
                {
                    textBoxMdfBrowse.Text = dialog.SelectedPath;
                    // Choosing an MDF folder also overwrites the LDF folder, so a separate LDF
                    // folder has to be picked afterwards.
                    textBoxLdfBrowse.Text = dialog.SelectedPath;
                }
            }
            catch (Exception ex)
            {
                _cmnProObj.WriteLog("Error while selecting MDF Path." + ex.Message, "B");
                _cmnProObj.WriteLog("----------------------------------------------------------------------------------------------------------","B");
            }
        }

        /// <summary>
        /// It opens up a dialog box to let you choose the folder path for LDF file.
        /// </summary>
        private void buttonLdfBrowse_Click(object sender, EventArgs e)
        {
            try
            {
                FolderBrowserDialog dialog = new FolderBrowserDialog();
                dialog.SelectedPath = textBoxLdfBrowse.Text;
                dialog.RootFolder = Environment.SpecialFolder.MyComputer;

                DialogResult dialogResult = dialog.ShowDialog();
                if (dialogResult == DialogResult.OK)
                {
                    textBoxLdfBrowse.Text = dialog.SelectedPath;
                }
            }
            catch (Exception ex)
            {
                _cmnProObj.WriteLog("Error while selecting LDF Path." + ex.Message, "B");
                _cmnProObj.WriteLog("----------------------------------------------------------------------------------------------------------","B");
            }
        }

        /// <summary>
        /// Enters to the folder path in MDF to LDF path.
        /// </summary>
        private void textBoxMdfBrowse_Leave(object sender, EventArgs e)
        {
            // Runs whenever focus leaves the MDF box, even without a change, so an LDF folder
            // chosen earlier is replaced by the MDF text.
            textBoxLdfBrowse.Text = textBoxMdfBrowse.Text;
        }

        /// <summary>
        /// Opens the detailed log file.
        /// </summary>
        private void linkLabelViewLog_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                // Mono's shell execute fails for a log file, so on Unix xdg-open starts the desktop's
                // viewer; GetFullPath gives it '/' separators.
                if (Environment.OSVersion.Platform == PlatformID.Unix)
                    Process.Start("xdg-open", "\"" + Path.GetFullPath(TempDataPath + strDetLogFileName) + "\"");
                else
                    Process.Start(TempDataPath + strDetLogFileName);
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Log file cannot be opened." + Environment.NewLine + ex.Message, "Data Transfer", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1);
            }
        }

        /// <summary>
        /// Reloads the tables when the remove tables check box is changed.
        /// </summary>
        private void checkBoxRemoveTables_CheckedChanged(object sender, EventArgs e)
        {
            // Reloads the grid with or without the prefix filter; the box is visible only while a
            // database list is loaded.
            FillTables();
        }

        /// <summary>
        /// It sets the MDF and LDF path for the POS/HO according to the radio button 
        /// HO or POS chosen by the user.
        /// </summary>
        private void SetMDFPath(ShoperType shoper)
        {
            try
            {
                ShoperParams shoperParams = new ShoperParams(shoper);
                // The default folder is ShoperAppPath plus \Data for the chosen branch, used for
                // both MDF and LDF.
                textBoxMdfBrowse.Text = shoperParams.ShoperAppPath + @"\Data";
                textBoxLdfBrowse.Text = textBoxMdfBrowse.Text;
            }
            catch (Exception ex)
            {
                _cmnProObj.WriteLog("Error while setting MDF Path." + ex.Message, "B");
                _cmnProObj.WriteLog("----------------------------------------------------------------------------------------------------------","B");
            }
        }

        /// <summary>
        /// It renders each item in the drop down list in the combo box with the database.
        /// </summary>
        private void comboBoxDatabase_DrawItem(object sender, DrawItemEventArgs e)
        {
            try
            {
                // With OwnerDrawFixed the combo box draws no item text itself, so this handler
                // paints each item; Index is -1 when there is no item to draw.
                if (e.Index < 0)
                {
                    return;
                }
                string label = comboBoxDatabase.GetItemText(comboBoxDatabase.Items[e.Index]);
                e.DrawBackground();
                using (SolidBrush brush = new SolidBrush(e.ForeColor))
                {
                    e.Graphics.DrawString(label, e.Font, brush, e.Bounds);
                }

                // While an item is highlighted its full text also shows as a tooltip at the item's
                // lower right, readable even where the 140-pixel box cuts it off.
                if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
                {
                    // Displays the tooltip.
                    toolTipDatabase.Show(label, comboBoxDatabase, e.Bounds.Right, e.Bounds.Bottom);
                }
                e.DrawFocusRectangle();
            }
            catch (Exception ex)
            {
                _cmnProObj.WriteLog("Error while drawing tooltip for database combobox." + ex.Message, "B");
                _cmnProObj.WriteLog("----------------------------------------------------------------------------------------------------------","B");
            }
        }

        /// <summary>
        /// It hides the tool tip for the drop down menu.
        /// </summary>
        private void comboBoxDatabase_DropDownClosed(object sender, EventArgs e)
        {
            try
            {
                // Hides the tooltip that comboBoxDatabase_DrawItem left showing once the list
                // closes.
                toolTipDatabase.Hide(comboBoxDatabase);
            }
            catch (Exception ex)
            {
                _cmnProObj.WriteLog("Error while hiding tooltip for database combobox on drop down closed event." + ex.Message, "B");
                _cmnProObj.WriteLog("----------------------------------------------------------------------------------------------------------","B");
            }
        }

        /// <summary>
        /// It hides the tool tip for the drop down menu.
        /// </summary>
        private void comboBoxDatabase_Leave(object sender, EventArgs e)
        {
            try
            {
                // Hides the same tooltip when focus moves away without the list closing normally.
                toolTipDatabase.Hide(comboBoxDatabase);
            }
            catch (Exception ex)
            {
                _cmnProObj.WriteLog("Error while hiding tooltip for database combobox on leave event." + ex.Message, "B");
                _cmnProObj.WriteLog("----------------------------------------------------------------------------------------------------------","B");
            }
        }

        /// <summary>
        /// A rnders each item in the drop down list in the combo box with the database.
        /// </summary>
        private void comboBoxPOSHO_DrawItem(object sender, DrawItemEventArgs e)
        {
            try
            {
                if (e.Index < 0)
                {
                    return;
                }
                // Drawn like the database list but without a tooltip or focus rectangle.
                string label = comboBoxPOSHO.GetItemText(comboBoxPOSHO.Items[e.Index]);
                e.DrawBackground();
                using (SolidBrush brush = new SolidBrush(e.ForeColor))
                {
                    e.Graphics.DrawString(label, e.Font, brush, e.Bounds);
                }
            }
            catch (Exception ex)
            {
                _cmnProObj.WriteLog("Error while drawing combobox for HO/POS." + ex.Message, "B");
                _cmnProObj.WriteLog("----------------------------------------------------------------------------------------------------------","B");
            }
        }

        /// <summary>
        /// It runs when the SQL Server databases are searched for.
        /// It lists all databases present in sql server.
        /// </summary>
        private void buttonFindSQLDatabases_Click(object sender, EventArgs e)
        {
            string connectionString;
            SqlConnection sqlConnection = null;
            try
            {
                SQLConnection sqlObj;
                DataTable dtSQLDatabases;
                // ValidateEmptyFields returns true when a field is missing; the form is then reset
                // and no server is contacted.
                if (ValidateEmptyFields())
                {
                    ClearFields();
                    return;
                }
                    // The previous list and its rows are dropped only after validation passed.
                    _dtDatabases.Clear();
                    comboBoxSQLDatabases.Items.Clear();
                    // Built with "database= master" as the last key; each database's string is
                    // later derived from it by replacing "master", and Transfer reads the name
                    // after the last '='.
                    connectionString = "server=" + comboBoxSQLServer.Text.Trim() +
                       ";" + "uid=" + textBoxSQLUserId.Text.Trim() + ";" + "pwd=" + textBoxSQLPassword.Text.Trim()
                       + ";" + "database= master";
                    //Making a dummy connection to wait on that database connection
                    //in case the server is very slow to respond.
                    sqlConnection = new SqlConnection(connectionString);
                    // Opening a plain SqlConnection first tests the server and credentials; a
                    // failure shows the server's message to the user and ends the handler.
                    try
                    {
                        sqlConnection.Open();
                    }
                    catch (Exception sqlEx)
                    {
                        ClearFields();
                        _cmnProObj.WriteLog("Error in connecting to SQL Databases." + sqlEx.Message, "B");
                        _cmnProObj.WriteLog("----------------------------------------------------------------------------------------------------------","B");
                        System.Windows.Forms.MessageBox.Show(sqlEx.Message, "Data Transfer", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                        return;
                    }

                    //Closing the dummy connection.
                    if (sqlConnection != null && sqlConnection.State != ConnectionState.Closed)
                    {
                        sqlConnection.Close();
                        sqlConnection.Dispose();
                    }

                    //Actual connection to SQL Server master database.
                    sqlObj = new SQLConnection(DBProvider.MSSQL, connectionString);
                    sqlObj.BuildConnection();
                    // The query on sys.databases leaves out master, tempdb, model, msdb and
                    // resource, so the system databases cannot be chosen for rebuilding.
                    if (sqlObj.Connection.State == ConnectionState.Open)
                    {
                        //All databases except system databases that are present on sql server.
                        dtSQLDatabases = sqlObj.ExecuteQueryReturnDataTable("SELECT name FROM sys.databases WHERE name NOT IN (N'master', N'tempdb', N'model', N'msdb',N'resource')");
                        //The content is filled into the datatable.
                        foreach (DataRow dr in dtSQLDatabases.Rows)
                        {
                            // The display text is the bare database name, which FillTables matches
                            // against comboBoxSQLDatabases.
                            _dtDatabases.Rows.Add(connectionString.Replace("master",dr.ItemArray[0].ToString()), dr.ItemArray[0].ToString(), "SQL");
                        }
                        //Location for the  MDF and LDF files.
                        FindSQLPath(sqlObj);
                        //Closing the connection. 
                        sqlObj.Close();
                    }
                    if (_dtDatabases.Rows.Count == 0)
                    {
                        _cmnProObj.WriteLog("SQL Databases not present in this machine", "D");
                        _cmnProObj.WriteLog("----------------------------------------------------------------------------------------------------------","D");
                        System.Windows.Forms.MessageBox.Show("SQL Databases not present in this machine", "Data Transfer", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                    }
                    else
                    {
                        _cmnProObj.WriteLog("SQL databases added", "D");
                        _cmnProObj.WriteLog("----------------------------------------------------------------------------------------------------------","D");
                        // Setting SelectedIndex to 0 below raises
                        // comboBoxSQLDatabases_SelectedIndexChanged, which loads the first
                        // database's tables at once.
                        foreach (DataRow dr in _dtDatabases.Rows)
                        {
                            comboBoxSQLDatabases.Items.Add(dr.ItemArray[1].ToString());
                        }
                        //Selecting from the SQL databases if several.
                        comboBoxSQLDatabases.SelectedIndex = 0;
                        comboBoxSQLDatabases.Visible = true;
                        labelSQLDatabases.Visible = true;
                        checkBoxRemoveTables.Visible = true;
                        checkBoxRemoveTables.TabStop = true;
                    }
                }
            
            catch (Exception ex)
            {
                _cmnProObj.WriteLog("Error while adding SQL Databases." + ex.Message, "B");
                _cmnProObj.WriteLog("----------------------------------------------------------------------------------------------------------","B");
            }
        }

        /// <summary>
        /// Returns true on error, the reverse of a usual validity test. Fields are checked in the
        /// order server, user, password and only the first gap is reported: with server and user
        /// both empty the message is "Select SQL Server.". Text of spaces only passes here and
        /// becomes empty after the caller's Trim.
        /// </summary>
        private bool ValidateEmptyFields()
        {
            bool hasError = false;
            string errorMsg = "";
            try
            {
                if (string.IsNullOrEmpty(comboBoxSQLServer.Text))
                { 
                    hasError = true;
                    errorMsg = "Select SQL Server.";
                }
                else if (string.IsNullOrEmpty(textBoxSQLUserId.Text))
                {
                    hasError = true;
                    errorMsg = "Enter SQL User Id.";
                }
                else if (string.IsNullOrEmpty(textBoxSQLPassword.Text))
                {
                    hasError = true;
                    errorMsg = "Enter SQL Password.";
                }

                if (hasError)
                {
                    MessageBox.Show(errorMsg, "Data Transfer", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                }
            }
            catch (Exception ex)
            {
                _cmnProObj.WriteLog("Error validating empty fields required for SQL Server connection string." + ex.Message, "B");
                _cmnProObj.WriteLog("----------------------------------------------------------------------------------------------------------", "B");
                hasError = true;
            }
            return hasError;
        }

        /// <summary>
        /// Renders each item in the drop down list in the combo box with the database.
        /// </summary>
        private void comboBoxSQLDatabases_DrawItem(object sender, DrawItemEventArgs e)
        {
            try
            {
                if (e.Index < 0)
                {
                    return;
                }
                string label = comboBoxSQLDatabases.GetItemText(comboBoxSQLDatabases.Items[e.Index]);
                e.DrawBackground();
                using (SolidBrush brush = new SolidBrush(e.ForeColor))
                {
                    e.Graphics.DrawString(label, e.Font, brush, e.Bounds);
                }

                if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
                {
                    // Displays the tooltip.
                    toolTipDatabase.Show(label, comboBoxSQLDatabases, e.Bounds.Right, e.Bounds.Bottom);
                }
                e.DrawFocusRectangle();
            }
            catch (Exception ex)
            {
                _cmnProObj.WriteLog("Error while drawing combobox for SQL Databases." + ex.Message, "B");
                _cmnProObj.WriteLog("----------------------------------------------------------------------------------------------------------","B");
            }
        }

        /// <summary>
        /// It hides the tool tip for the drop down menu.
        /// </summary>
        private void comboBoxSQLDatabases_Leave(object sender, EventArgs e)
        {
            try
            {
                toolTipDatabase.Hide(comboBoxSQLDatabases);
            }
            catch (Exception ex)
            {
                _cmnProObj.WriteLog("Error while hiding tooltip for SQL database combobox on leave event." + ex.Message, "B");
                _cmnProObj.WriteLog("----------------------------------------------------------------------------------------------------------","B");
            }
        }

        /// <summary>
        /// It hides the tool tip for the drop down menu.
        /// </summary>
        private void comboBoxSQLDatabases_DropDownClosed(object sender, EventArgs e)
        {
            try
            {
                toolTipDatabase.Hide(comboBoxSQLDatabases);
            }
            catch (Exception ex)
            {
                _cmnProObj.WriteLog("Error while hiding tooltip for SQL database combobox on drop down closed event." + ex.Message, "B");
                _cmnProObj.WriteLog("----------------------------------------------------------------------------------------------------------","B");
            }
        }

        /// <summary>
        /// It clears the fields and then loads the database and the respective tables.
        /// on selection from combo box.
        /// </summary>
        private void comboBoxSQLDatabases_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Same reset as for the POS/HO list: grid re-enabled and counters zeroed before
                // the tables load.
                dataGridViewForTables.Enabled = true;
                labelTransferedNumber.Text = "0";
                labelFailedNumber.Text = "0";
                labelTotalNumber.Text = "0";
                linkLabelViewLog.Visible = true;
                progressBarTransfer.Value = 0;
                // Runs on every change of selection, including the first one set by
                // buttonFindSQLDatabases_Click.
                FillTables();
            }
            catch (Exception ex)
            {
                _cmnProObj.WriteLog("Error while setting index of combobox for SQLdatabase." + ex.Message, "B");
                _cmnProObj.WriteLog("----------------------------------------------------------------------------------------------------------","B");
            }
        }

        /// <summary>
        /// It brings the group Box Database Details to the Front.
        /// </summary>
        private void radioButtonShoperDatabases_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                // CheckedChanged fires on both buttons when the choice moves, so each handler acts
                // only for the button that became checked.
                if (radioButtonShoperDatabases.Checked)
                {
                    // The two group boxes share one position on the form; BringToFront shows this
                    // one and the other is disabled.
                    groupBoxDatabaseDetails.BringToFront();
                    groupBoxSQLDatabases.Enabled = false;
                    groupBoxDatabaseDetails.Enabled = true;
                    // Re-reads the POS/HO databases on every switch back to this option, replacing
                    // any SQL Server list.
                    FindDatabases();
                }
            }
            catch (Exception ex)
            {
                _cmnProObj.WriteLog("Error while bringing groupBoxDatabaseDetails to the front." + ex.Message, "B");
                _cmnProObj.WriteLog("----------------------------------------------------------------------------------------------------------","B");
            }
        }

        /// <summary>
        /// It brings the group Box SQL Databases to the Front.
        /// </summary>
        private void radioButtonSQLServerDatabases_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (radioButtonSQLServerDatabases.Checked)
                {
                    groupBoxSQLDatabases.BringToFront();
                    groupBoxDatabaseDetails.Enabled = false;
                    groupBoxSQLDatabases.Enabled = true;
                    // ClearFields empties the grid, so the count test below finds no rows and
                    // buttonTransfer ends disabled until a database is loaded.
                    ClearFields();
                    if (dataGridViewForTables.Rows.Count > 0)
                    {
                        buttonTransfer.Enabled = true;
                    }
                    else { buttonTransfer.Enabled = false; }
                    if (comboBoxSQLServer.Items.Count < 0)
                        MessageBox.Show("No SQL Servers are present in the network.", "Data Transfer", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                }
            }
            catch (Exception ex)
            {
                _cmnProObj.WriteLog("Error while bringing groupBoxSQLDatabases to the front." + ex.Message, "B");
                _cmnProObj.WriteLog("----------------------------------------------------------------------------------------------------------", "B");
            }
        }

        /// <summary>
        /// Returns false and leaves both folder boxes as they were when the query fails; the error
        /// is only logged.
        /// </summary>
        private bool FindSQLPath(SQLConnection masterConnection)
        {
            try
            {
                // Takes the folder of master's primary data file (database_id 1, file 1) by
                // cutting physical_name before "master.mdf": "C:\SQL\DATA\master.mdf" gives
                // "C:\SQL\DATA\" with its trailing backslash. LOWER lets the search match whatever
                // case the file name has.
                textBoxMdfBrowse.Text = masterConnection.ExecuteQueryReturnStringBuilder("SELECT SUBSTRING(physical_name, 1,CHARINDEX(N'master.mdf',LOWER(physical_name)) - 1) DataFileLocation" +
                                        "\tFROM master.sys.master_files WHERE database_id = 1 AND FILE_ID = 1").ToString();
                textBoxLdfBrowse.Text = textBoxMdfBrowse.Text;
                return true;
            }
            catch (Exception ex)
            {
                _cmnProObj.WriteLog("Error while finding SQL default path for MDF and LDF files." + ex.Message, "B");
                _cmnProObj.WriteLog("----------------------------------------------------------------------------------------------------------", "B");
                return false;
            }
        }

        /// <summary>
        /// Event fired to check if rows in datagrid vie
        /// </summary>
        private void dataGridViewForTables_RowsRemoved(object sender, DataGridViewRowsRemovedEventArgs e)
        {
            try
            {
                // Only enables the button and never disables it, so removing the last row leaves
                // buttonTransfer as it was.
                if (dataGridViewForTables.Rows.Count > 0)
                {
                    buttonTransfer.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                _cmnProObj.WriteLog("Error while bringing groupBoxSQLDatabases to the front." + ex.Message, "B");
                _cmnProObj.WriteLog("----------------------------------------------------------------------------------------------------------", "B");
            }
        }

        /// <summary>
        /// Event fired when a row is added to the check box enable button transfer
        /// </summary>
        private void dataGridViewForTables_RowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
        {
            try
            {
                // Fires for each Add in FillTables and Transfer, enabling buttonTransfer as soon
                // as any table is listed.
                if (dataGridViewForTables.Rows.Count > 0)
                {
                    buttonTransfer.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                _cmnProObj.WriteLog("Error while bringing groupBoxSQLDatabases to the front." + ex.Message, "B");
                _cmnProObj.WriteLog("----------------------------------------------------------------------------------------------------------", "B");
            }
        }
        
        /// <summary>
        /// To revert to the initial state.
        /// Clears Controls.
        /// </summary>
        private void ClearFields()
        {
            try
            {
                // Returns the form to its state before any database list was loaded; the SQL
                // server, user id and password entries keep what was typed.
                labelTables.Visible = false;
                labelTotalNumber.Visible = false;
                labelTotalTables.Visible = false;
                labelTransferedNumber.Visible = false;
                labelTransferedTables.Visible = false;
                labelTotalNumber.Visible = false;
                labelFailedNumber.Visible = false;
                labelFailedTables.Visible = false;
                progressBarTransfer.Value = 0;
                dataGridViewForTables.Enabled = true;
                // Only rows are removed; _dtDatabases keeps the columns that initialiseDatagrid
                // added once.
                _dtDatabases.Rows.Clear();
                dataGridViewForTables.Rows.Clear();
                textBoxLdfBrowse.Text = "";
                textBoxMdfBrowse.Text = "";
                comboBoxDatabase.Items.Clear();
                comboBoxPOSHO.Items.Clear();
                comboBoxSQLDatabases.Items.Clear();
                labelSQLDatabases.Visible = false;
                comboBoxSQLDatabases.Visible = false;
                checkBoxRemoveTables.Visible = false;
                comboBoxSQLDatabases.TabStop = false;
                checkBoxRemoveTables.TabStop = false;
                groupBoxTables.Text = "Tables in the Selected Database";
            }
            catch (Exception ex)
            {
                _cmnProObj.WriteLog("Error while clearing Field values." + ex.Message, "B");
                _cmnProObj.WriteLog("----------------------------------------------------------------------------------------------------------", "B");
            }
        }

        /// <summary>
        /// Renders each item in the drop down list in the combo box with the database.
        /// </summary>
        private void comboBoxSQLServer_DrawItem(object sender, DrawItemEventArgs e)
        {
            try
            {
                if (e.Index < 0)
                {
                    return;
                }
                string label = comboBoxSQLServer.GetItemText(comboBoxSQLServer.Items[e.Index]);
                e.DrawBackground();
                using (SolidBrush brush = new SolidBrush(e.ForeColor))
                {
                    e.Graphics.DrawString(label, e.Font, brush, e.Bounds);
                }

                if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
                {
                    // Displays the tooltip.
                    toolTipDatabase.Show(label, comboBoxSQLServer, e.Bounds.Right, e.Bounds.Bottom);
                }
                e.DrawFocusRectangle();
            }
            catch (Exception ex)
            {

                _cmnProObj.WriteLog("Error while drawing combobox for SQLServer database." + ex.Message, "B");
                _cmnProObj.WriteLog("----------------------------------------------------------------------------------------------------------","B");
            }
        }

        /// <summary>
        /// It finds all SQL servers in the network and the local networks.
        /// </summary>
        /// <returns></returns>
        private bool SQLFindServers()
        {
            try
            {
                // The list is rebuilt from scratch on every call, which comboBoxSQLServer_DropDown
                // makes each time the list opens.
                comboBoxSQLServer.Items.Clear();
                labelStatusBar.Text = "Fetching SQL Servers....";
                Cursor.Current = Cursors.WaitCursor;
                // GetDataSources asks the local network for visible SQL Server instances and waits
                // for replies, under the wait cursor; a server that does not answer can still be
                // typed, as this combo box keeps its default editable style.
                System.Data.Sql.SqlDataSourceEnumerator instance = System.Data.Sql.SqlDataSourceEnumerator.Instance;
                DataTable dataSources = instance.GetDataSources();
                if (dataSources.Rows.Count > 0)
                {
                    foreach (DataRow row in dataSources.Rows)
                    {
                        // A default instance appears as the server name alone, a named instance as
                        // "SERVER\INSTANCE".
                        comboBoxSQLServer.Items.Add(String.IsNullOrEmpty(row["InstanceName"].ToString()) ? row["ServerName"].ToString() : row["ServerName"].ToString() + "\\" + row["InstanceName"].ToString());
                    }
                    // Setting Sorted after adding also sorts the items already in the list.
                    comboBoxSQLServer.Sorted = true;
                }
                else
                {
                    _cmnProObj.WriteLog("No SQL Servers are present in the network.", "B");
                    _cmnProObj.WriteLog("----------------------------------------------------------------------------------------------------------", "B");
                }
                Cursor.Current = Cursors.Default;
                labelStatusBar.Text = "Select Database";
                return true;
            }
            catch (Exception ex)
            {
                _cmnProObj.WriteLog("Error in finding SQL Server Instances." + ex.Message, "B");
                _cmnProObj.WriteLog("----------------------------------------------------------------------------------------------------------","B");
                return false;
            }
        }

        /// <summary>
        /// It lists out all SQL servers.
        /// </summary>
        private void comboBoxSQLServer_DropDown(object sender, EventArgs e)
        {
            // Searches the network each time the list opens, so opening it can pause the form.
            SQLFindServers();
        }

        /// <summary>
        /// It hides the tool tip for the drop down menu.
        /// </summary>
        private void comboBoxSQLServer_Leave(object sender, EventArgs e)
        {
            try
            {
                toolTipDatabase.Hide(comboBoxSQLServer);
            }
            catch (Exception ex)
            {
                _cmnProObj.WriteLog("Error while hiding tooltip for SQL Server combobox on leave event." + ex.Message, "B");
                _cmnProObj.WriteLog("----------------------------------------------------------------------------------------------------------", "B");
            }
        }

        /// <summary>
        /// On changing the selection.
        /// </summary>
        private void comboBoxSQLServer_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Any change of server discards the loaded databases and tables, since they came from
            // the previous server.
            ClearFields();
            if (comboBoxSQLServer.Items.Count < 0)
                MessageBox.Show("No SQL Servers are present in the network.", "Data Transfer", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1);
        }
    }
}
