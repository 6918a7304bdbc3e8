#region References

using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;

#endregion References

namespace JalvaLor.Lib.Formaters
{
	/// <summary>
	/// The Data Formater which writes the Data in a Csv Format
	/// </summary>
	public class CsvFormater
	{
		#region Public Methods

		/// <summary>
		/// For processing the Data for Writing inside the file
		/// </summary>
		/// <param name="builder">The StringBuilder using which the Data
		/// String is Built</param>
		/// <param name="table">DataTable containing the SqlData</param>
		/// <param name="columnLimiter">The Column Limiter</param>
		/// <param name="rowLimiter">The Row Limiter</param>
		public static void ProcessData(StringBuilder builder, DataTable table, string columnLimiter, string rowLimiter)
		{
			if (table == null)
			{
				throw new LibException("Parameter : table cannot be null.");
			}
			// A null builder is replaced by a local one the caller never sees, so nothing reaches
			// the caller; pass a builder in to get output.
			if (builder == null)
			{
				builder = new StringBuilder();
			}
			if (string.IsNullOrEmpty(columnLimiter) == true)
			{
				columnLimiter = ",";
			}
			if (string.IsNullOrEmpty(rowLimiter) == true)
			{
				rowLimiter = Environment.NewLine;
			}

			// The last column gets the row delimiter in place of the column delimiter, so no line
			// ends with a trailing separator. A table with no columns throws at the index of -1
			// below.
			for (int loop = 0; loop < table.Columns.Count - 1; loop++)
			{
				builder.Append(table.Columns[loop].ColumnName + columnLimiter);
			}
			builder.Append(table.Columns[table.Columns.Count-1].ColumnName + rowLimiter);

			foreach (DataRow row in table.Rows)
			{				
				for (int loop = 0; loop < row.ItemArray.Length - 1; loop++)
				{
					// Values are not quoted or escaped, so a value that contains the delimiter or
					// a newline will shift its columns.
					builder.Append(row[loop] + columnLimiter);
				}
				builder.Append(row[row.ItemArray.Length-1] + rowLimiter);
			}
		}

		/// <summary>
		/// For processing the Data for Writing inside the file
		/// </summary>
		/// <param name="adapter">For appending the Data which will be later
		/// written to the file</param>
		/// <param name="reader">The Sql Data from which the Data has to be
		/// taken</param>
		/// <param name="columnLimiter">The Column Limiter</param>
		/// <param name="rowLimiter">The Row Limiter</param>
		public void ProcessData(StringAdapter adapter, SqlDataReader reader, string columnLimiter, string rowLimiter)
		{
			if (reader == null)
			{
				throw new LibException("Parameter : reader cannot be null.");
			}
			if (adapter == null)
			{
				adapter = new StringAdapter();
			}
			if (string.IsNullOrEmpty(columnLimiter) == true)
			{
				columnLimiter = ",";
			}
			if (string.IsNullOrEmpty(rowLimiter) == true)
			{
				rowLimiter = Environment.NewLine;
			}

			DataTable schemaTable = null;

			try
			{
				schemaTable = reader.GetSchemaTable();

				// The header comes from the schema table's ColumnName rows, in reader column
				// order.
				for (int loop = 0; loop < schemaTable.Rows.Count - 1; loop++)
				{
					adapter.Append(schemaTable.Rows[loop]["ColumnName"].ToString() + columnLimiter);
				}
				adapter.Append(schemaTable.Rows[schemaTable.Rows.Count - 1]["ColumnName"].ToString() + rowLimiter);

				while (reader.Read())
				{
					for (int loop = 0; loop < reader.FieldCount - 1; loop++)
					{
						adapter.Append(reader.GetValue(loop).ToString() + columnLimiter);
					}
					// DBNull values are written as empty text.
					adapter.Append(reader.GetValue(reader.FieldCount - 1) + rowLimiter);
				}
			}
			finally
			{
				// Only the schema table is disposed here; the reader is left open for the caller.
				if (schemaTable != null)
				{
					schemaTable.Dispose();
				}
			}
		}

		#endregion Public Methods

	}//end of class Csv Formater

}//end of namespace
