#region References

using System;

#endregion References

namespace JalvaLor.Lib.Configuration
{
	/// <summary>
	/// To hold all settings associated with BalloonTip.
	/// </summary>
	public class BalloonTipConfig : IConfig
	{
		#region IConfig Members

		/// <summary>
		/// De-serialization is not supported.
		/// </summary>
		/// <param name="xml"></param>
		/// <returns></returns>
		public bool DeSerialize(string xml)
		{
			// Deserialize is not supported and always throws.
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// Serialization is not supported.
		/// </summary>
		/// <returns></returns>
		public string Serialize()
		{
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// To validate configuration parameters.
		/// </summary>
		/// <returns></returns>
		public bool Validate()
		{
			// Validation always succeeds; no setting is checked, so zero or null values are
			// accepted.
			return true;
		}

		#endregion

		#region Private Member Variable

		private string _title;
		private string _iconType;
		private int _displayTime;

		#endregion

		#region Exported Public Member Variable

		/// <summary>
		///
		/// </summary>
		public int DisplayTime
		{
			get
			{
				return _displayTime;
			}
			set
			{
				_displayTime = value;
			}
		}

		/// <summary>
		///
		/// </summary>
		public string Title
		{
			get
			{
				return _title;
			}
			set
			{
				_title = value;
			}
		}
		/// <summary>
		///
		/// </summary>
		public string IconType
		{
			get
			{
				return _iconType;
			}
			set
			{
				_iconType = value;
			}
		}
	
		/// <summary>
		/// BalloonTip
		/// </summary>
		public ConfigType Type
		{
			// The type is fixed and has no setter, so callers can tell config kinds apart by
			// ConfigType.
			get
			{
				return ConfigType.BalloonTip;
			}
		}
		#endregion

	}
}
