#region References

using System;
using System.Text;
using System.Net;
using System.IO;
using System.Xml;

using JalvaLor.Lib.Configuration;

#endregion References

namespace JalvaLor.Lib.Uploaders
{
	/// <summary>
	///
	/// </summary>
	public class SisUploader
	{
		#region Exposed Public Constructor

		/// <summary>
		///
		/// </summary>
		public SisUploader()
		{
		}

		#endregion

		#region Exposed Public Method

		/// <summary>
		///
		/// </summary>
		/// <param name="fileName"></param>
		/// <returns></returns>
		public bool UploadFile(string fileName)
		{
			if (string.IsNullOrEmpty(fileName) == true)
			{
				throw new LibException("Parameter: fileName cannot be null or empty.");
			}

			// A missing Settings is reported as ConfigException, not LibException.
			if (_settings == null)
			{
				throw new ConfigException("SIS settings not provided.");
			}

			ValidateSettings();

			StringBuilder builder = new StringBuilder();

			builder.Append("http://");
			builder.Append(Settings.Server);
			builder.Append(":");
			builder.Append(Settings.PortNumber);

			FileInfo info = new FileInfo(fileName);

			HttpWebRequest request = (HttpWebRequest) WebRequest.Create(builder.ToString());

			request.Method = "POST";
			request.ContentType = "application/zip";
			request.Headers.Add("UPLOAD-STREAM", "True");
			request.Headers.Add("FILENAME", info.Name);
			// The length is fixed from the file size before any byte is sent, so the streamed body
			// must total exactly that many bytes.
			request.ContentLength = info.Length;
			request.KeepAlive = false;

			// HTTP/1.0 without keep-alive or an Expect: 100-continue header sends the body at
			// once, without waiting for an interim reply.
			request.ProtocolVersion = HttpVersion.Version10;
			request.ServicePoint.Expect100Continue = false;

			try
			{
				using (Stream stream = request.GetRequestStream())
				{
					using (FileStream fileStream = info.OpenRead())
					{
						byte[] buffer = new byte[LibConstant.DEFAULTBUFFERSIZE];

						// Each Write sends only the count just read, so a last partial read, say
						// 100 bytes, writes just those 100 bytes.
						while (fileStream.Position < fileStream.Length)
						{
							int count = fileStream.Read(buffer, 0, buffer.Length);
							stream.Write(buffer, 0, count);
						}
					}
				}

				using (WebResponse response = request.GetResponse())
				{
					using (StreamReader reader = new StreamReader(response.GetResponseStream()))
					{
						string result = reader.ReadToEnd();

						// A plain substring check decides success before any XML parsing.
						if (result.Contains("<STATUS>SUCCESS</STATUS>") == true)
						{
							return true;
						}

						if (XmlProcessor.IsValidXml(result) == true)
						{
							XmlDocument doc = XmlProcessor.CreateXmlDocument(result);

							XmlProcessor.GetNodeValue(doc.SelectSingleNode("//RESPONSE/STATUS"), ref result);

							// result is reused, holding the STATUS text here and then the MESSAGE
							// text.
							if (!string.IsNullOrEmpty(result) && result.Equals("ERROR"))
							{
								XmlProcessor.GetNodeValue(doc.SelectSingleNode("//RESPONSE/MESSAGE"), ref result);
								if (!string.IsNullOrEmpty(result))
								{
									throw new LibException(result);
								}
							}
						}
					}
				}
			}
			catch (NotSupportedException nsex)
			{
				// Only these four exception types are wrapped; others, such as WebException, pass
				// through unchanged.
				throw new LibException(nsex.Message, nsex);
			}
			catch (FileNotFoundException fnfex)
			{
				throw new LibException(fnfex.Message, fnfex);
			}
			catch (DirectoryNotFoundException dnfex)
			{
				throw new LibException(dnfex.Message, dnfex);
			}
			catch (UnauthorizedAccessException uaex)
			{
				throw new LibException(uaex.Message, uaex);
			}

			return false;
		}

		#endregion

		#region Exposed Public Member Variables

		/// <summary>
		/// To gain and retain the Sis channel configurator instance
		/// </summary>
		public SisConfig Settings
		{
			get
			{
				return _settings;
			}

			set
			{
				_settings = value;
			}
		}

		#endregion

		#region Private Member Variables

		private SisConfig _settings;

		#endregion

		#region Private Methods

		private bool ValidateSettings()
		{
			_settings.Validate();

			if (_settings.BufferSize <= 0)
			{
				// A zero or negative size, such as -1, is replaced by 8; the method always returns
				// true.
				_settings.BufferSize = 8;
			}

			return true;
		}

		#endregion


	}
}
