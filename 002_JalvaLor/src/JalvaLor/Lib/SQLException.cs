/*
 * Library exception that can carry a SQL Server error number. Wrapping a SqlException copies its
 * Number. The settable Number lets the connection handler assign one itself; otherwise it stays 0.
 */
namespace JalvaLor.Lib
{
	using System;
	using System.Data.SqlClient;

	public class SQLException : Exception
	{
		#region Fields

		private int _number;

		#endregion

		#region Constructor

		public SQLException()
			: base()
        {
		}

		public SQLException(string message)
			: base(message)
		{
		}

		public SQLException(string message, Exception inner)
			: base(message, inner)
		{
		}

		public SQLException(string message, SqlException inner)
			: base(message, inner)
		{
			_number = inner.Number;
		}

		#endregion

		#region Properties

		public int Number
		{
			get
			{
				return _number;
			}

			set
			{
				_number = value;
			}
		}

		#endregion
	}
}
