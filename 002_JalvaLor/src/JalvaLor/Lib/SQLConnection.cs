namespace JalvaLor.Lib
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Data.SqlClient;
	using System.Text;
	using System.Text.RegularExpressions;
	using System.Threading;

	using JalvaLor.Lib.Cryptography;

	public class SQLConnection : IDisposable
	{
		#region Constants

		/// <summary>
		/// Use for infinite time wait.
		/// </summary>
		public const int INFINITE = 0;

		#endregion

		#region Fields

		private int _commandTimeOut = 15;

		private SqlCommand _command;

		private SqlConnection _connection;

		private string _connectionString;

		private SqlDataReader _reader;

		private bool _reExecute;

		private bool _sustainBroken;

		private bool _persist;

		#endregion

		#region Constructors

		/// <param name="shoperType">The shoper type.</param>
		public SQLConnection(ShoperType shoperType)
		{
			// ShoperType.None has no server settings to read.
			if (shoperType == ShoperType.None)
			{
				throw new SQLException("Parameter: shoper type cannot be NONE.");
			}

			try
			{
				ShoperParams shoperParams = new ShoperParams(shoperType);

				// The stored password is decrypted inside GetConnectionString.
				_connectionString = GetConnectionString(
					shoperParams.SQLServerName,
					shoperParams.SecurityDBName,
					shoperParams.SQLUserName,
					shoperParams.SQLPassword,
					shoperParams.IsWindowsAuthenticate,
					string.Empty);
			}
			catch (FormatException exception)
			{
				throw new SQLException("Invalid connection string format.", exception);
			}

			InitializeVariables();
		}

		/// <param name="connection">The SQL connection.</param>
		public SQLConnection(SqlConnection connection)
		{
			if (connection == null)
			{
				throw new SQLException("Parameter: connection cannot be null.");
			}

			InitializeVariables();

			_connection = connection;
		}

		/// <param name="connection">The SQL connection.</param>
		/// <param name="persist">if set to <c>true</c> [persist].</param>
		public SQLConnection(SqlConnection connection, bool persist)
		{
			if (connection == null)
			{
				throw new SQLException("Parameter: connection cannot be null.");
			}

			// Must be set before use; Dispose then leaves a persisted connection open for its
			// owner.
			_persist = persist;
			InitializeVariables();

			_connection = connection;
		}

		/// <param name="connectionString">The connection string.</param>
		public SQLConnection(string connectionString)
		{
			if (string.IsNullOrEmpty(connectionString))
			{
				throw new SQLException("Parameter: connectionString cannot be null.");
			}

			// Square brackets are stripped from the whole string, including any bracketed value
			// such as a password.
			_connectionString = connectionString.Replace("[", string.Empty).Replace("]", string.Empty);

            InitializeVariables();
        }

		/// <param name="connectionString">The connection string.</param>
		/// <param name="initialCatalog">The initial catalog.</param>
		public SQLConnection(string connectionString, string initialCatalog)
		{
			if (string.IsNullOrEmpty(connectionString))
			{
				throw new SQLException("Parameter: connectionString cannot be null.");
			}

			try
			{
				SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(connectionString);

				if (!string.IsNullOrEmpty(initialCatalog))
				{
					builder.InitialCatalog = initialCatalog;
				}

				_connectionString = builder.ConnectionString;
			}
			catch (FormatException exception)
			{
				throw new SQLException("Invalid connection string format.", exception);
			}

			InitializeVariables();
		}

        /// <summary>
        /// Constructor using provider name and connection string.
        /// </summary>
        /// <param name="providerName">The provider name.</param>
        /// <param name="connectionString">The connection string.</param>
        public SQLConnection(DBProvider providerName, string connectionString)
            : this(connectionString)
        {
        }

        /// <summary>
        /// Constructor using provider name and connection string.
        /// </summary>
        /// <param name="providerName">The provider name.</param>
        /// <param name="connectionString">The connection string.</param>
        /// <param name="dbName">Name of the database.</param>
        public SQLConnection(DBProvider providerName, string connectionString, string dbName)
            : this(connectionString, dbName)
        {
        }
		#endregion
		
		#region Properties

		/// <summary>
		/// The connection timeout.
		/// </summary>
		public int CommandTimeOut
		{
			get
			{
				return _commandTimeOut;
			}

			set
			{
				_commandTimeOut = value;
			}
		}

		public SqlConnection Connection
		{
			get
			{
				return _connection;
			}

			set
			{
				_connection = value;
			}
		}

		/// <summary>
		/// Reading this property clears the flag, so each retry request triggers exactly one more
		/// loop pass.
		/// </summary>
		private bool ReExecute
		{
			get
			{
				if (_reExecute)
				{
					_reExecute = !_reExecute;
					return !_reExecute;
				}

				return _reExecute;
			}
		}

		public bool SustainBroken
		{
			get
			{
				return _sustainBroken;
			}

			set
			{
				_sustainBroken = value;
			}
		}

        #endregion

		/// <returns>boolean result</returns>
		public bool BuildConnection()
		{
			if (Connection.State != ConnectionState.Open)
			{
				try
				{
					Connection.Open();
				}
				catch (SqlException exception)
				{
					SqlExceptionHandler(exception);
					// The handler returns only once the connection is open, so nothing is run again.
					_reExecute = false;
				}
			}

			return true;
		}

		/// <param name="databaseName">Name of the database.</param>
		public void ChangeDatabase(string databaseName)
		{
			do
			{
				try
				{
					if (Connection.Database != databaseName)
					{
						Connection.ChangeDatabase(databaseName);
					}
				}
				catch (SqlException exception)
				{
					SqlExceptionHandler(exception);
				}
			}
			while (ReExecute);
		}

		/// <param name="tableName">Name of the table.</param>
		/// <param name="columnName">Name of the column.</param>
		public bool CheckColumnExist(string tableName, string columnName)
		{
			bool isColumnExisting = false;

			if (CheckTableExist(tableName))
			{
				///
				/// Retrive all column names from the table.
				string[] columnNames = GetColumnNames(tableName);

				///
				/// Weaher the given table has given column.
				foreach (string name in columnNames)
				{
					if (name.Equals(columnName, StringComparison.InvariantCultureIgnoreCase))
					{
						isColumnExisting = true;
						break;
					}
				}
			}

			return isColumnExisting;
		}

		/// <summary>
		/// CheckTableExist
		/// </summary>
		/// <param name="tableName">table name</param>
		/// <returns>When exist - true, when not exist - fasle</returns>
		public bool CheckTableExist(string tableName)
		{
			string query = null;

			if (!string.IsNullOrEmpty(tableName))
			{
				// Names containing '#' are looked up in tempdb, as "#t" becomes "tempdb..#t".
				// OBJECT_ID returns DBNull when missing, whose ToString is empty.
				if (tableName.Contains("#"))
				{
					if (!tableName.Contains(".."))
					{
						tableName = ".." + tableName;
					}

					query = "SELECT OBJECT_ID('tempdb" + tableName.Replace("'", "''") + "')";
				}
				else
				{
					query = "SELECT OBJECT_ID(N'" + tableName.Replace("'", "''") + "')";
				}

				object value = ExecuteScalar(query);

				if (!string.IsNullOrEmpty(value.ToString()))
				{
					return true;
				}
			}

			return false;
		}

		public void Close()
		{
			Dispose();
		}

		/// <param name="columnNames">Name of the column.</param>
		/// <param name="tableName">Name of the table.</param>
		public void DropColumns(string[] columnNames, string tableName)
		{
			StringBuilder queryBuilder = new StringBuilder();

			///
			/// Delete the given column from the given table.
			queryBuilder.Append("ALTER TABLE " + tableName + " DROP");

			foreach (string name in columnNames)
			{
				queryBuilder.Append(" Column " + name + ",");
			}

			string query = queryBuilder.ToString();
			// Drops the trailing comma, as "ALTER TABLE t DROP Column a, Column b".
			query = query.Substring(0, query.Length - 1);

			ExecuteNonQuery(query);
		}

		/// <param name="tableName">Name of the table.</param>
		public void DropTable(string tableName)
		{
			if (CheckTableExist(tableName))
			{
				string query = "Drop Table " + tableName;
				ExecuteNonQuery(query);
			}
		}

        /// <summary>
        /// Executes the query which dont return anything.
        /// </summary>
        /// <param name="query">The SQL query.</param>
        /// <returns>Query result</returns>
        public int ExecuteNonQuery(string query)
		{
			int noOfRows;

			// On an SqlException the handler either throws or sets the retry flag; continue then
			// jumps to the while test, and 0 is returned only if no retry was requested.
			do
			{
				PrepareCommandObject(CommandType.Text, query);

				try
				{
					noOfRows = _command.ExecuteNonQuery();
				}
				catch (SqlException exception)
				{
					SqlExceptionHandler(exception);
					continue;
				}

				return noOfRows;
			}
			while (ReExecute);

			return 0;
		}

		public DataTable ExecuteQueryReturnDataTable(string query)
		{
			DataTable table = new DataTable("Table");
			table.Load(ExecuteQueryReturnDBReader(query));
			return table;
		}

		public DataTable ExecuteQueryReturnDataTable(string query, string tableName)
		{
			DataTable table = ExecuteQueryReturnDataTable(query);

			if (!string.IsNullOrEmpty(tableName))
			{
				table.TableName = tableName;
			}

			return table;
		}

		public SqlDataReader ExecuteQueryReturnDBReader(string query)
		{
			// Any earlier reader is disposed first, because the connection can hold only one open
			// reader unless MARS is enabled.
			do
			{
				if (_reader != null)
				{
					_reader.Dispose();
				}

				PrepareCommandObject(CommandType.Text, query);

				try
				{
					_reader = _command.ExecuteReader();
				}
				catch (SqlException exception)
				{
					SqlExceptionHandler(exception);
					continue;
				}
			}
			while (ReExecute);

			// The reader stays owned by this object and is disposed by the next reader call or by
			// Dispose; callers must not keep it across calls.
			return _reader;
		}

		public List<string> ExecuteQueryReturnList(string query)
		{
			List<string> columns = new List<string>();
			DataTable table = ExecuteQueryReturnDataTable(query);

			if (table.Rows.Count > 0)
			{
				foreach (DataRow row in table.Rows)
				{
					columns.Add(Convert.ToString(row[0]));
				}
			}

			return columns;
		}

		public object ExecuteScalar(string query)
		{
			object result = null;

			// If the handler returns without asking for a retry, result stays null.
			do
			{
				PrepareCommandObject(CommandType.Text, query);

				try
				{
					result = _command.ExecuteScalar();
				}
				catch (SqlException exception)
				{
					SqlExceptionHandler(exception);
				}
			}
			while (ReExecute);

			return result;
		}

		public void ExecuteStoredProc(string procName)
		{
			do
			{
				
				PrepareCommandObject(CommandType.StoredProcedure, procName);
				
				///
				/// Execute.
				try
				{
					_command.ExecuteScalar();
				}
				catch (SqlException exception)
				{
					SqlExceptionHandler(exception);
					continue;
				}
			}
			while (ReExecute);
		}

		public void ExecuteStoredProc(string procName, SqlParameter[] parameters)
		{
			do
			{
				
				PrepareCommandObject(CommandType.StoredProcedure, procName);
				
				///
				/// Add parameter array to the SQLCommand object.
				if (parameters != null)
				{
					AddParameters(parameters);
				}

				///
				/// Execute.
				try
				{
					_command.ExecuteScalar();
				}
				catch (SqlException exception)
				{
					SqlExceptionHandler(exception);
					continue;
				}
				finally
				{
					///
					/// Remove the parameters.
					if (_command.Parameters.Count > 0)
					{
						_command.Parameters.Clear();
					}
				}
			}
			while (ReExecute);
		}

		public void ExportData(string destinationDatabaseName, string sourceTableName, string destinationTableName)
		{
			///
			/// Folowing Query have to be executed from sql query.
			/// SELECT * INTO [Destination_Databasename]..Destination_Tablename FROM Source_Tablename

			StringBuilder exportQueryBuilder = new StringBuilder();

			exportQueryBuilder.Append("SELECT * INTO [");
			exportQueryBuilder.Append(destinationDatabaseName);
			exportQueryBuilder.Append("]..");
			exportQueryBuilder.Append(destinationTableName);
			exportQueryBuilder.Append(" FROM ");
			exportQueryBuilder.Append(sourceTableName);

			ExecuteNonQuery(exportQueryBuilder.ToString());
		}

		public void ExportDataToRemote(string serverName, string userName, string password,
			string sourceTableName, string databaseName, string destinationTableName)
		{
			SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
			builder.DataSource = serverName;
			builder.InitialCatalog = databaseName;
			builder.UserID = userName;
			builder.Password = password;

			SqlConnection remoteConnection = new SqlConnection(builder.ToString());

			try
			{
				remoteConnection.Open();
			}
			catch (SqlException exception)
			{
				SqlExceptionHandlerOutsideLoop(exception);
			}

			SqlBulkExportTableCopy(Connection, remoteConnection,
				sourceTableName, destinationTableName, databaseName);

			remoteConnection.Close();
		}

		/// <param name="tableName">Name of the table.</param>
		/// <returns>columns</returns>
		public string[] GetColumnNames(string tableName)
		{
			bool isTempTable = false;
			List<string> columns = new List<string>();

			if (tableName.StartsWith("#"))
			{
				isTempTable = true;
			}

			string columnNamesQuery = "SELECT COLUMN_NAME AS ColumnName FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = '" + tableName.Replace("'", "''") + "'";

			// tempdb lists a local temp table under its name padded with '_' to 116 characters and
			// followed by a 12-digit suffix, so it is matched by that shape.
			if (isTempTable && !tableName.StartsWith("##"))
			{
				columnNamesQuery = "SELECT COLUMN_NAME AS ColumnName FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME LIKE '"
					+ Regex.Replace(tableName.PadRight(116, '_'), @"[\\_%\[]", @"\$0").Replace("'", "''") + "____________' ESCAPE '\\'";
			}

			// A temp table is read from tempdb, then the previous database is restored.
			string currentDatabase = _connection.Database;

			if (isTempTable)
			{
				ChangeDatabase("tempdb");
			}

			DataTable result = ExecuteQueryReturnDataTable(columnNamesQuery);
			if (isTempTable)
			{
				ChangeDatabase(currentDatabase);
			}

			foreach (DataRow row in result.Rows)
			{
				columns.Add(Convert.ToString(row[0]));
			}

			return columns.ToArray();
		}

		public void RenameColumns(KeyValuePair<string, string>[] columnRenames, string tableName)
		{
			string originalDatabase = null;

			// On a non-tempdb connection, a leading ".." is removed and the rename runs inside
			// tempdb; finally restores the database even if a rename fails.
			if (tableName.Contains("#") && !Connection.Database.Equals("tempdb"))
			{
				/// 
				/// Remove ".." from the temp database name.
				if (tableName.StartsWith(".."))
				{
					tableName = tableName.Substring(2);
				}

				originalDatabase = Connection.Database;
				ChangeDatabase("tempdb");
			}

			try
			{
				foreach (KeyValuePair<string, string> pair in columnRenames)
				{
					string renameQuery = "sp_RENAME '" + tableName.Replace("'", "''") + "." + pair.Key.Replace("'", "''") + "', '" + pair.Value.Replace("'", "''") + "' , 'COLUMN'";

					ExecuteNonQuery(renameQuery);
				}
			}
			finally
			{
				/// Switch back to the original database.
				if (!string.IsNullOrEmpty(originalDatabase))
				{
					ChangeDatabase(originalDatabase);
				}
			}
		}

		public void SqlBulkTempTableCopy(SQLConnection sourceConnection, string sourceTableName, string destinationTableName)
		{
			SqlBulkCopy sqlBulkCopy = new SqlBulkCopy(Connection);

			string selectQuery = "SELECT * FROM " + sourceTableName;

			SqlDataReader sqlReader = sourceConnection.ExecuteQueryReturnDBReader(selectQuery);

			if (!CheckTableExist(destinationTableName))
			{
				DataTable schemaTable = sqlReader.GetSchemaTable();

				// Drops the first two characters, so the name is expected as "..#name".
				string realTableName = destinationTableName.Remove(0, 2);
				CreateTableFromSchema(Connection, "tempdb", realTableName, schemaTable);
			}

			sqlBulkCopy.DestinationTableName = destinationTableName;

			try
			{
				sqlBulkCopy.BulkCopyTimeout = _commandTimeOut;
				sqlBulkCopy.WriteToServer(sqlReader);
			}
			catch (SqlException exception)
			{
				SqlExceptionHandlerOutsideLoop(exception);
			}
			finally
			{
				if (sqlReader != null)
				{
					sqlReader.Dispose();
				}

				if (sqlBulkCopy != null)
				{
					sqlBulkCopy.Close();
				}
			}
		}

		public void WriteTable(string database, string tableName, DataTable sourceTable)
		{
			if (!CheckTableExist(tableName))
			{
				CreateTable(database, tableName, sourceTable);
			}

			// Parameters are @v0..@vN in column order, so ItemArray indexes match parameter
			// indexes.
			SqlCommand sqlCommand = PrepareCommand(sourceTable, tableName);

			try
			{
				sqlCommand.Connection = _connection;

				///
				/// Prepare the command single time; execute multiple times.
				sqlCommand.Prepare();

				///
				/// Map the paramaters to the table columns.
				/// Assign the column value to the corresponding parameter.
				/// Execute the command.
				foreach (DataRow row in sourceTable.Rows)
				{
					for (int count = 0; count < row.ItemArray.Length; count++)
					{
						sqlCommand.Parameters[count].Value = row.ItemArray[count];
					}

					sqlCommand.ExecuteNonQuery();
				}
			}
			catch (InvalidOperationException exception)
			{
				throw new SQLException(exception.Message, exception);
			}
			catch (SqlException exception)
			{
				SqlExceptionHandlerOutsideLoop(exception);
			}
			catch (Exception exception)
			{
				throw new SQLException(exception.Message, exception);
			}
		}

		public static string GetConnectionString(string server, string database, string userId, string password, bool isWindowsAuthenticate, string applicationName)
		{
			SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
			builder.DataSource = server;
			builder.InitialCatalog = database;

			// With Windows authentication, or with both user and password empty, integrated
			// security is used and no password is decrypted.
			if (isWindowsAuthenticate || (string.IsNullOrEmpty(userId) && string.IsNullOrEmpty(password)))
			{
				builder.IntegratedSecurity = true;
			}
			else
			{
				builder.UserID = userId;
				// The password argument is expected in encrypted form.
				builder.Password = ShoperType3Algorithm.Decrypt(password);
			}

			builder.ApplicationName = string.IsNullOrEmpty(applicationName) ? "ShoperLib" : applicationName;

			return builder.ToString();
		}

		#region Static helper methods

		/// <summary>
		/// Scripts the clean.
		/// </summary>
		/// <param name="scriptData">The input.</param>
		/// <returns>modified input</returns>
		public static string ScriptClean(string scriptData)
		{
			// Only a GO that stands on a line of its own separates batches.
			scriptData = Regex.Replace(scriptData, @"^\s*GO\s*$", string.Empty, RegexOptions.Multiline);
			scriptData = Regex.Replace(scriptData, @"([/*][*]).*([*][/])", string.Empty);
			scriptData = Regex.Replace(scriptData, @"\s{2,}", " ");

			return scriptData;
		}

		/// <summary>
		/// Every single quote is doubled: "O'Neil" becomes "O''Neil" and "O''Neil" becomes
		/// "O''''Neil".
		/// </summary>
		public static string GetSqlValidString(string value)
		{
			///
			/// Whether the value has special charcters or not.
			if (!string.IsNullOrEmpty(value))
			{
				///
				/// Adding single quote to the store it in sqlserver.
				if (value.Contains("'"))
				{
					value = value.Replace("'", "''");
				}
			}

			return value;
		}

		#endregion

		#region Private Methods

		private void AddParameters(SqlParameter[] parameters)
		{
			if (_command.Parameters.Count > 0)
			{
				_command.Parameters.Clear();
			}

			_command.Parameters.AddRange(parameters);
		}

		/// <summary>
		/// Unlisted types give null, which leaves the column without a type in the CREATE
		/// statement. Int16 and Byte widen to int, Int64 is bigint, Guid is uniqueidentifier, and
		/// all floating types become money.
		/// </summary>
		private string ConvertToSqlDataType(string type, int columnSize)
		{
			string value = null;

			switch (type)
			{
				case "System.Int32":
				case "System.Int16":
				case "System.Byte":
					{
						value = " [int] ";
						break;
					}

				case "System.Int64":
					{
						value = " [bigint] ";
						break;
					}

				case "System.Guid":
					{
						value = " [uniqueidentifier] ";
						break;
					}

				case "System.String":
					{
						///
						/// Temporary arrangement until VS fix the DataTable unwanted c8lumn size problem.
						if (columnSize == -1)
						{
							// A size of -1 becomes varchar(256).
							columnSize = 256;
						}

						value = " [varchar] (" + columnSize + ") ";
						break;
					}

				case "System.Single":
				case "System.Double":
				case "System.Decimal":
					{
						value = " [money] ";
						break;
					}

				case "System.DateTime":
					{
						value = " [datetime] ";
						break;
					}

				case "System.Boolean":
					{
						value = " [bit] ";
						break;
					}
			}

			return value;
		}

        /// <summary>
        /// Gets real DBType according to the given CLSType.
        /// </summary>
        /// <param name="type">.net data type.</param>
        /// <returns>SQL type</returns>
        private SqlDbType ConvertToSqlDataType(string type)
        {
            // Unlisted types default to Int.
            SqlDbType value = SqlDbType.Int;

            switch (type)
            {
                case "System.Int32":
                    {
                        value = SqlDbType.Int;
                        break;
                    }

                case "System.String":
                    {
                        value = SqlDbType.VarChar;
                        break;
                    }

                case "System.Int64":
                    {
                        value = SqlDbType.BigInt;
                        break;
                    }

                case "System.Guid":
                    {
                        value = SqlDbType.UniqueIdentifier;
                        break;
                    }

                case "System.Single":
                    {
                        value = SqlDbType.Real;
                        break;
                    }

                case "System.Double":
                    {
                        value = SqlDbType.Float;
                        break;
                    }

                case "System.Decimal":
                    {
                        value = SqlDbType.Money;
                        break;
                    }

                case "System.DateTime":
                    {
                        value = SqlDbType.DateTime;
                        break;
                    }

                case "System.Boolean":
                    {
                        value = SqlDbType.Bit;
                        break;
                    }
            }

            return value;
        }

		private void CreateTable(string databaseName, string tableName, DataTable dataTable)
		{
			StringBuilder createBuilder = new StringBuilder();

			createBuilder.Append("CREATE TABLE [");
			createBuilder.Append(databaseName);
			createBuilder.Append("]..");
			createBuilder.Append(tableName);
			createBuilder.Append(" ( ");

			foreach (DataColumn column in dataTable.Columns)
			{
				createBuilder.Append("[");
				createBuilder.Append(column.ColumnName);
				createBuilder.Append("] ");
				createBuilder.Append(ConvertToSqlDataType(column.DataType.ToString(), column.MaxLength));

				if (column.AllowDBNull)
				{
					createBuilder.Append("NULL,");
				}
				else
				{
					createBuilder.Append("NOT NULL,");
				}
			}

			///
			/// Delete the last comma added.
			createBuilder = createBuilder.Remove(createBuilder.Length - 1, 1);

			createBuilder.Append(")");

			ExecuteNonQuery(createBuilder.ToString());
		}

		private void CreateTableFromSchema(SqlConnection connection, string databaseName,
			string tableName, DataTable schemaTable)
		{
			StringBuilder createBuilder = new StringBuilder();

			createBuilder.Append("CREATE TABLE ");
			createBuilder.Append(databaseName);
			createBuilder.Append("..");
			createBuilder.Append(tableName);
			createBuilder.Append(" ( ");

			foreach (DataRow row in schemaTable.Rows)
			{
				createBuilder.Append("[");
				createBuilder.Append(row["ColumnName"]);
				createBuilder.Append("] ");
				createBuilder.Append(ConvertToSqlDataType(row["DataType"].ToString(), Convert.ToInt32(row["ColumnSize"])));

				if (Convert.ToBoolean(row["AllowDBNull"]))
				{
					createBuilder.Append("NULL,");
				}
				else
				{
					createBuilder.Append("NOT NULL,");
				}
			}

			///
			/// Delete the last comma added.
			createBuilder = createBuilder.Remove(createBuilder.Length - 1, 1);

			createBuilder.Append(")");

			try
			{
				using (SqlCommand sqlCommand = new SqlCommand(createBuilder.ToString(), connection))
				{
					sqlCommand.ExecuteNonQuery();
				}
			}
			catch (SqlException exception)
			{
				SqlExceptionHandlerOutsideLoop(exception);
			}
		}

		private void InitializeVariables()
		{
			_command = new SqlCommand();
			_connection = new SqlConnection();
			_connection.ConnectionString = _connectionString;
		}

		/// <summary>
		/// Swaps the database name inside the connection string for master, so the check needs a
		/// connection that is closed at entry. An SqlException is treated as "present" so waiting
		/// goes on.
		/// </summary>
		private bool IsDbPresent()
		{
			string connectString = Connection.ConnectionString;
			string databaseName = Connection.Database;
			string masterDatabase = "master";

			// Plain text replace: every occurrence of the database name in the string changes,
			// including in the server or user name.
			Connection.ConnectionString = Connection.ConnectionString.Replace(databaseName, masterDatabase);

			try
			{
				Connection.Open();
				string query = "SELECT [name] FROM master..sysdatabases WHERE [name] = '" + databaseName.Replace("'", "''") + "'";

				object value = ExecuteScalar(query);

				// This early return leaves the connection open and keeps the master connection
				// string.
				if (value == null || string.IsNullOrEmpty(value.ToString()))
				{
					return false;
				}

				Connection.Close();
			}
			catch (SqlException)
			{
				/// 
				/// Waiting for server.
			}

			Connection.ConnectionString = connectString;
			return true;
		}

		private SqlCommand PrepareCommand(DataTable dataTable, string destinationTableName)
		{
			///
			/// The query will be "INSERT INTO Table1 (v0, v1, v2, v3, ...) VALUES (@v0, @v1, @v2, @v3,...)
			StringBuilder commandBuilder = new StringBuilder();

			///
			/// Build Insert into clause
			commandBuilder.Append("INSERT INTO " + destinationTableName + "(");
			foreach (DataColumn column in dataTable.Columns)
			{
				commandBuilder.Append("[" + column.ColumnName + "], ");
			}

			///
			/// Remove last two characters ", "
			commandBuilder = commandBuilder.Remove(commandBuilder.Length - 2, 2);
			commandBuilder.Append(") VALUES (");

			for (int count = 0; count < dataTable.Columns.Count; count++)
			{
				commandBuilder.Append("@v" + count + ", ");
			}

			///
			/// Remove last two characters ", "
			commandBuilder = commandBuilder.Remove(commandBuilder.Length - 2, 2);
			commandBuilder.Append(")");

			SqlCommand sqlCommand = new SqlCommand(commandBuilder.ToString());

			for (int count = 0; count < dataTable.Columns.Count; count++)
			{
				sqlCommand.Parameters.Add("@v" + count,
					ConvertToSqlDataType(dataTable.Columns[count].DataType.ToString()),
					dataTable.Columns[count].MaxLength);
			}

			return sqlCommand;
		}


        private void PrepareCommandObject()
		{
			_command = _connection.CreateCommand();

			///
			/// Tune up the time.
			_command.CommandTimeout = _commandTimeOut;

			///
			/// Assign the SQL connection to the command object.
			_command.Connection = Connection;
		}

		private void PrepareCommandObject(CommandType commandType, string commandText)
		{
			PrepareCommandObject();

			///
			/// The CommandType property is used to indicate how CommandText is interpreted.
			_command.CommandType = commandType;

			///
			/// Text command yo run against the data source.
			_command.CommandText = commandText;
		}

		/// <summary>
		/// Marks the statement for re-execution even if reopening failed and the handler returned.
		/// </summary>
		private bool RefreshConnection()
		{
			try
			{
				///
				/// Re-open the connection.
				if (Connection.State == ConnectionState.Closed)
				{
					Connection.Open();
				}
			}
			catch (SqlException exception)
			{
				SqlExceptionHandler(exception);
			}

			_reExecute = true;
			return true;
		}

		private void SqlBulkExportTableCopy(SqlConnection sourceConnection, SqlConnection destinationConnection,
					string sourceTableName, string destinationTableName, string destinationDatabaseName)
		{
			SqlBulkCopy sqlBulkCopy = new SqlBulkCopy(destinationConnection);
			sqlBulkCopy.DestinationTableName = destinationDatabaseName + ".." + destinationTableName;

			///
			/// Existance checking command.
			SqlCommand checkExistenceCommand = new SqlCommand("SELECT OBJECT_ID(N'" + (destinationDatabaseName + ".." + destinationTableName).Replace("'", "''") + "')", destinationConnection);
			checkExistenceCommand.CommandTimeout = _commandTimeOut;

			object tableObjectId = checkExistenceCommand.ExecuteScalar();

			string selectQuery = "SELECT * FROM " + sourceTableName;

			SqlCommand sourceCommand = new SqlCommand(selectQuery, sourceConnection);
			sourceCommand.CommandTimeout = _commandTimeOut;

			SqlDataReader sourceReader = sourceCommand.ExecuteReader();
			DataTable schemaTable = sourceReader.GetSchemaTable();
			DataTable dataTable = new DataTable();

			///
			/// Populate from the sql reader to data table when copy is happening on same server.
			if (sourceConnection.DataSource.Equals(destinationConnection.DataSource, StringComparison.InvariantCultureIgnoreCase))
			{
				dataTable.Load(sourceReader);
				sourceReader.Dispose();
			}

			// OBJECT_ID yields DBNull when the table is missing, so an empty string triggers
			// creation from the source schema.
			if (string.IsNullOrEmpty(tableObjectId.ToString()))
			{
				CreateTableFromSchema(destinationConnection, destinationDatabaseName, destinationTableName, schemaTable);
			}

			try
			{
				sqlBulkCopy.BulkCopyTimeout = _commandTimeOut;

				///
				/// Populate from the data table when copy is happening on same server.
				if (sourceConnection.DataSource.Equals(destinationConnection.DataSource, StringComparison.InvariantCultureIgnoreCase))
				{
					sqlBulkCopy.WriteToServer(dataTable);
				}
				else
				{
					sqlBulkCopy.WriteToServer(sourceReader);
				}
			}
			catch (SqlException exception)
			{
				SqlExceptionHandlerOutsideLoop(exception);
			}
			finally
			{
				///
				/// To ensure to dispose created objects.
				if (sourceCommand != null)
				{
					sourceCommand.Dispose();
				}

				if (checkExistenceCommand != null)
				{
					checkExistenceCommand.Dispose();
				}

				if (sourceReader != null)
				{
					sourceReader.Dispose();
				}

				///
				/// Close the SQL connection to release the connection resource.
				if (sqlBulkCopy != null)
				{
					sqlBulkCopy.Close();
				}
			}
		}

		/// <summary>
		/// For a statement that is not in a retry loop: the handler throws or reopens the
		/// connection, and as nothing is run again here, its retry request is dropped and the
		/// caller is told.
		/// </summary>
		private void SqlExceptionHandlerOutsideLoop(SqlException exception)
		{
			SqlExceptionHandler(exception);
			_reExecute = false;
			throw new SQLException(exception.Message, exception);
		}

		/// <param name="exception">The SQL exception.</param>
		private void SqlExceptionHandler(SqlException exception)
		{
			switch (exception.Number)
			{
				///
				/// Invalid Database name passed.
				/// Login faild.
				/// The major reason is sql server is not running.
				case -2:
				case 2:
				case 904:
				case 921:
				case 922:
				case 945:
				case 4060:
				case 10061:
				case 17142:
                    {
						WaitAndConnect();
						break;
					}

				// These numbers, and any not listed, are rethrown at once and never retried.
				case 208:
				case 911:
				default:
					{
						throw new SQLException(exception.Message, exception);
					}

				case 232:
				case 233:
				case 10054:
					{
							// With SustainBroken set, a broken link is reopened and the caller's
							// loop runs the statement again; otherwise the caller gets an
							// SQLException whose Number is 232, whichever of 232, 233 or 10054 was
							// raised.
							if (_sustainBroken)
							{
								RefreshConnection();
							}
							else
							{
								string message = "Connection with SQL server " + exception.Server + " has broken, please resend the rule.";
								SQLException newException = new SQLException(message, exception);
								newException.Number = 232;

								throw newException;
							}

						break;
					}
			}
		}

		/// <summary>
		/// Loops until the connection opens or an SQLException is thrown, sleeping retryCount * 5
		/// seconds each pass: 5, 10, ... 85 seconds for counts 1 to 17, then 90 seconds at count
		/// 18.
		/// </summary>
		private bool WaitAndConnect()
		{
			int retryCount = 1;
			string databaseName = Connection.Database;

			while (true)
			{
				///
				/// This proc will execute in infinite times.
				Thread.Sleep(retryCount * 5000);

				try
				{
					if (Connection.State != ConnectionState.Open)
					{
						Connection.Open();
					}
				}
				catch (SqlException exception)
				{
					///
					/// Stop retry to connet the server after 18 minutes.
					if (retryCount == 180)
					{
						string message = "SQL server " + exception.Server + " is not running, please start and resend the rule.";
						throw new SQLException(message, exception);
					}

					///
					/// If connection is broken, check the server's status
					/// for every 18 seconds.
					if (retryCount < 18)
					{
						retryCount++;
					}
						///
						/// When more than 18 seconds are spent, check the
						/// database's status for every 180 seconds.
					else
					{
						///
						/// If the database is not present, throw exception.
						if (!IsDbPresent())
						{
							string message = "Fail to open connection as the database " + databaseName + " is invalid.";
							throw new SQLException(message);
						}

						// Setting the count to 180 makes the next failure throw, after a final
						// sleep of 900 seconds.
						retryCount = 180;
					}

					continue;
				}

				break;
			}

			// Set only after a successful open, so the caller's do/while runs the failed statement
			// once more.
			_reExecute = true;
			return true;
		}

		public StringBuilder ExecuteQueryReturnStringBuilder(string query)
		{
			StringBuilder builder = new StringBuilder();

			SqlDataReader reader = null;

			// Split on every ';', including one inside a string literal; only the last reader is
			// disposed here, the earlier ones by the next reader call.
			string[] queries = query.Split(
				new Char[] { ';' },
				 StringSplitOptions.RemoveEmptyEntries);

			foreach (string tempQuery in queries)
			{
				reader = ExecuteQueryReturnDBReader(tempQuery);

				while (reader.Read())
				{
					builder.Append(reader.GetString(0));
				}
			}

			if (reader != null)
			{
				reader.Dispose();
			}

			return builder;
		}

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			// Closing errors are ignored so Dispose does not throw.
			if (!_persist && _connection != null && _connection.State != ConnectionState.Closed)
			{
				try
				{
					_connection.Close();
				}
				catch
				{
				}
			}

			if (_command != null)
			{
				_command.Dispose();
			}

			if (_reader != null)
			{
				_reader.Dispose();
			}
		}

		~SQLConnection()
		{
			Dispose(false);
		}

		#endregion
	}
}
