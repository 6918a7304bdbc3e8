#region References

using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

using JalvaLor.Lib.Configuration;

#endregion References

namespace JalvaLor.Lib
{
	/// <summary>
	///
	/// </summary>
	public static class ResolvePattern
	{
		#region Exported Member Methods

		/// <summary>
		///
		/// </summary>
		/// <param name="filePath"></param>
		/// <param name="config"></param>
		/// <returns></returns>
		public static string[] FTPPath(string filePath, FtpConfig config)
		{
			if (string.IsNullOrEmpty(filePath) == true)
			{
				throw new LibException("Parameter: filePath cannot be null or empty.");
			}

			if (config == null)
			{
				throw new LibException("Parameter: config cannot be null.");
			}

			config.Validate();

			List<string> fileList = new List<string>();
			string dirName = string.Empty;

			// Backslashes become forward slashes and a leading slash is added, so the directory
			// part can be joined straight after the port in the ftp URI, e.g. "in\a*.txt" becomes
			// "/in/a*.txt".
			filePath = filePath.Replace("\\", "/");

			if (filePath.StartsWith("/") == false)
			{
				filePath = "/" + filePath;
			}

			// Only a name with * or ? is listed on the server; a plain path is returned unchanged
			// without contacting the server at all.
			if (filePath.Contains("*") == true || filePath.Contains("?") == true)
			{
				//divide the path in original format directory and filename
				int idx = filePath.LastIndexOf("/") + 1;
				dirName = filePath.Substring(0, idx);
				string namePattern = filePath.Substring(idx, filePath.Length - idx);

				//form regex pattern
				namePattern = Regex.Escape(namePattern);
				// The glob is turned into an anchored regex, e.g. "Abc*.x?l" becomes
				// "^Abc\..*\.x.l$". Every other character is escaped first, so it matches only
				// itself, and the ".*" added for * is not escaped again.
				namePattern = namePattern.Replace("\\*", ".*");
				// A ? matches exactly one character of any kind.
				namePattern = namePattern.Replace("\\?", ".");
				namePattern = "^" + namePattern + "$";

				// The whole directory is listed and filtered locally by the regex, rather than
				// passing the pattern to the server.
				string uri = dirName + "*.*";

				List<string> listedNames = new List<string>();

				// Retry state: the listing is tried at most twice, the second time with the
				// passive mode flipped.
				bool isRetry = false;
				short tryCount = 0;

				bool originalIsPassive = config.IsPassive;

				do
				{
					isRetry = false;

					try
					{
						string requestPath = "ftp://" + config.Server + ":" + config.PortNumber + uri;

						//Set a FtpWebRequest
						FtpWebRequest ftpRequest = FtpConfig.GetFtpRequest(config, requestPath);

						ftpRequest.Method = "NLST";

						using (StreamReader reader = new StreamReader(ftpRequest.GetResponse().GetResponseStream()))
						{
							while (reader.EndOfStream == false)
							{
								// Names are collected before any filtering, so a failure part way
								// through leaves names from the first attempt in listedNames for the
								// retry.
								listedNames.Add(reader.ReadLine());
							}
						}

						foreach (string file in listedNames)
						{
							if (Regex.IsMatch(file, namePattern, RegexOptions.IgnoreCase) == true)
							{
								// NLST returns bare names, so the directory part is put back in
								// front to give a full server path.
								fileList.Add(dirName + file);
							}
						}
					}
					catch (WebException ex)
					{
						// Only a first 500 reply triggers the retry with the other transfer mode;
						// any other WebException, or a second 500, is passed on.
						if (ex.Message.Contains("(500)") == true && tryCount < 1)
						{
							tryCount++;

							config.IsPassive = !config.IsPassive;

							isRetry = true;
							continue;
						}

						config.IsPassive = originalIsPassive;
						throw new LibException(ex.Message, ex);
					}
				}
				while (isRetry == true && tryCount <= 1);

				// The caller's passive setting is restored because the retry changes it on the
				// shared config object.
				config.IsPassive = originalIsPassive;
			}
			else
			{
				fileList.Add(filePath);
			}

			return fileList.ToArray();
		}

		/// <summary>
		/// To normalize the HTTP file path to forward slashes.
		/// </summary>
		/// <param name="filePath"></param>
		/// <param name="config"></param>
		/// <returns>
		/// </returns>
		public static string[] HTTPPath(string filePath, HttpConfig config)
		{
			if (string.IsNullOrEmpty(filePath) == true)
			{
				throw new LibException("Parameter: filePath cannot be null or empty.");
			}

			if (config == null)
			{
				throw new LibException("Parameter: config cannot be null.");
			}

			config.Validate();

			List<string> fileList = new List<string>();

			filePath = filePath.Replace("\\", "/");

			// No pattern is resolved over HTTP; the single normalised path is returned as is.
			fileList.Add(filePath);

			return fileList.ToArray();
		}

		/// <summary>
		/// To resolve the FilePath with the pattern
		/// Pattern is as follows - Abc*.xml
		/// ? - Specifies any character
		/// * - Specifies Unknown number of character
		/// c:\\Shopr9\\Temp\\*.*
		/// </summary>
		/// <param name="filePath"></param>
		/// <returns>
		/// </returns>
		public static string[] LocalPath(string filePath)
		{
			if (string.IsNullOrEmpty(filePath) == true)
			{
				throw new LibException("Parameter: filePath cannot be null or empty.");
			}

			string[] fileList = null;

			try
			{
				// The path is resolved before it is split, so the directory and pattern come from
				// the resolved form.
				filePath = IOFunction.ResolvePath(filePath);

				string directoryName = Path.GetDirectoryName(filePath);
				string fileName = Path.GetFileName(filePath);

				// The file name part is passed as the search pattern, so * and ? are matched by
				// the file system.
				fileList = Directory.GetFiles(directoryName, fileName);
			}
			catch (ArgumentException aex)
			{
				string message = "Illegal characters are specified in the path.";
				throw new LibException(message, aex);
			}
			catch (UnauthorizedAccessException uaex)
			{
				string message = "Access is denied: Insufficient rights to perform read operation in the path.";
				throw new LibException(message, uaex);
			}
			catch (PathTooLongException ptlex)
			{
				string message = "The path specified is more than 256 characters.";
				throw new LibException(message, ptlex);
			}
			catch (DirectoryNotFoundException dnfex)
			{
				string message = "One or more of the directories in the path given is not found.";
				throw new LibException(message, dnfex);
			}
			catch (IOException iex)
			{
				string message = "The network path was not found or source path syntax is incorrect.";
				throw new LibException(message, iex);
			}

			return fileList;
		}

		/// <summary>
		/// To resolve the FilePath with the pattern
		/// Pattern is as follows - Abc*.xml
		/// ? - Specifies any character
		/// * - Specifies Unknown number of character
		/// </summary>
		/// <param name="filePath"></param>
		/// <param name="config"></param>
		/// <returns></returns>
		public static string[] OnlinePath(string filePath, OnlineConfig config)
		{
			if (string.IsNullOrEmpty(filePath) == true)
			{
				throw new LibException("Parameter: filePath cannot be null or empty.");
			}

			if (config == null)
			{
				throw new LibException("Parameter: config cannot be null.");
			}

			config.Validate();

			List<string> fileList = new List<string>();

			// Only the last path segment is kept, since the sync service is asked by name, e.g.
			// "a/b\c*.xml" becomes "c*.xml".
			if (filePath.Contains("/") || filePath.Contains("\\"))
			{
				filePath = filePath.Replace("/", "\\");
				filePath = filePath.Substring(filePath.LastIndexOf('\\') + 1);
			}

			if (filePath.Contains("*") == true || filePath.Contains("?") == true)
			{
				ShoperSync.SyncHandler handler = new ShoperSync.SyncHandler(config.ServerUri, config.UserName, config.Password, config.ProxyUri);
				string[] serverFiles = handler.GetFileNames(filePath);
				// A null list from the service gives an empty array, not an error.
				if (serverFiles != null)
				{
					fileList.AddRange(serverFiles);
				}
			}
			else
			{
				fileList.Add(filePath);
			}

			return fileList.ToArray();
		}

		/// <summary>
		/// To resolve the FilePath with the pattern
		/// Pattern is as follows - Abc*.xml
		/// ? - Specifies any character
		/// * - Specifies Unknown number of character
		/// </summary>
		/// <param name="filePath"></param>
		/// <param name="config"></param>
		/// <returns></returns>
		public static string[] SISPath(string filePath, SisConfig config)
		{
			if (string.IsNullOrEmpty(filePath) == true)
			{
				throw new LibException("Parameter: filePath cannot be null or empty.");
			}

			if (config == null)
			{
				throw new LibException("Parameter: config cannot be null.");
			}

			config.Validate();

			List<string> fileList = new List<string>();

			if (filePath.Contains("/") || filePath.Contains("\\"))
			{
				filePath = filePath.Replace("/", "\\");
				filePath = filePath.Substring(filePath.LastIndexOf('\\') + 1);
			}

			// A name without wildcards is returned as is, without asking the server whether it
			// exists.
			if (filePath.Contains("*") == true || filePath.Contains("?") == true)
			{
				string[] serverFiles = GetFileNames(config, filePath);
				if (serverFiles != null)
				{
					fileList.AddRange(serverFiles);
				}
			}
			else
			{
				fileList.Add(filePath);
			}

			return fileList.ToArray();
		}

		/// <summary>
		/// To resolve the FilePath with the pattern
		/// Pattern is as follows - Abc*.xml
		/// ? - Specifies any character
		/// * - Specifies Unknown number of character
		/// \\\\server1\\PerfTestFiles\\ExportXmlFiles\\*.*
		/// </summary>
		/// <param name="filePath"></param>
		/// <param name="config"></param>
		/// <returns>
		/// </returns>
		public static string[] UNCPath(string filePath, UncConfig config)
		{
			if (string.IsNullOrEmpty(filePath) == true)
			{
				throw new LibException("Parameter: filePath cannot be null or empty.");
			}

			if (config == null)
			{
				throw new LibException("Parameter: config cannot be null.");
			}

			string[] fileList = null;

			try
			{
				config.Validate();

				string path = null;
				bool isCredentialGiven = config.IsCredentialGiven;

				// A path that does not start with "\\server\" gets "\\server" put in front, unless
				// it holds a drive letter.
				if (!filePath.StartsWith(@"\\" + config.Server + @"\"))
				{
					if (!filePath.Contains(@":\"))
					{
						path = @"\\" + config.Server;

						if (!filePath.StartsWith(@"\"))
						{
							path += @"\";
						}
					}
					else
					{
						//Absolute path would be given - Will have driveletter and path
						//Credentials should not be given (for this listing only)
						isCredentialGiven = false;
					}

					path += filePath;
				}
				else
				{
					path = filePath;
				}

				path = IOFunction.ResolvePath(path);

				string directoryName = Path.GetDirectoryName(path);
				// The pattern is taken from the path passed in, while the directory comes from the
				// resolved path.
				string fileName = Path.GetFileName(filePath);

				Impersonation impersonation = null;
				try
				{
					// Impersonation is only started for a remote server when credentials are
					// given; the result of StartImpersonate is not checked, so a failed logon
					// lists as the current user.
					if (!LibFunction.IsLocalHost(config.Server) && isCredentialGiven)
					{
						impersonation = new Impersonation();
						impersonation.StartImpersonate(config.UserName, config.Password, config.Domain);
					}

					fileList = Directory.GetFiles(directoryName, fileName);
				}
				finally
				{
					// Disposing always reverts the impersonation, even if GetFiles throws.
					if (impersonation != null)
					{
						impersonation.Dispose();
					}
				}
			}
			catch (ArgumentException aex)
			{
				string message = "Illegal characters are specified in the path.";
				throw new LibException(message, aex);
			}
			catch (UnauthorizedAccessException uaex)
			{
				string message = "Access is denied: Insufficient rights to perform read operation in the path.";
				throw new LibException(message, uaex);
			}
			catch (PathTooLongException ptlex)
			{
				string message = "The path specified is more than 256 characters.";
				throw new LibException(message, ptlex);
			}
			catch (DirectoryNotFoundException dnfex)
			{
				string message = "One or more of the directories in the path given is not found.";
				throw new LibException(message, dnfex);
			}
			catch (IOException iex)
			{
				string message = "The network path was not found or source path syntax is incorrect.";
				throw new LibException(message, iex);
			}

			return fileList;
		}

		#endregion Exported Member Methods

		#region Internal Member Methods

		/// <summary>
		/// Sends a LISTDIRECTORY rule to the server and returns the names it reports. Returns null
		/// when the status is not SUCCESS; that status is only logged.
		/// </summary>
		private static string[] GetFileNames(SisConfig config, string fileName)
		{
			StringBuilder builder = new StringBuilder();
			string[] files = null;

			// Several patterns can be given in one string, separated by ',' or ';', and each
			// becomes its own PATTERN element.
			string[] searchStrings = fileName.Split(new char[] { ',', ';' });

			builder.Append("<RULE><LISTDIRECTORY><OPERATION>List</OPERATION><PATTERN.LIST>");
			foreach (string pattern in searchStrings)
			{
				builder.Append("<PATTERN>").Append(XmlProcessor.XmlSpecial(pattern)).Append("</PATTERN>");
			}
			builder.Append("</PATTERN.LIST></LISTDIRECTORY></RULE>");

			string uri = "http://" + config.Server + ":" + config.PortNumber;

			// The byte count must match ContentLength, so the same encoded buffer is used for
			// both.
			byte[] buffer = Encoding.Default.GetBytes(builder.ToString());
			HttpWebRequest request = (HttpWebRequest) WebRequest.Create(uri);

			//Sets HTTP protocol properties
			request.Method = "POST";
			request.ContentType = "text/xml";
			request.ContentLength = buffer.Length;
			request.KeepAlive = false;
			// A one-shot HTTP 1.0 request with no keep-alive and no 100-continue handshake; the
			// body is sent straight away.
			request.ProtocolVersion = HttpVersion.Version10;
			request.ServicePoint.Expect100Continue = false;

			try
			{
				using (Stream stream = request.GetRequestStream())
				{
					stream.Write(buffer, 0, buffer.Length);
				}

				//create stream reader and hold the response from server.
				using (StreamReader reader = new StreamReader(request.GetResponse().GetResponseStream()))
				{
					string response = reader.ReadToEnd();

					//process the response xml
					System.Xml.XmlDocument xDoc = XmlProcessor.CreateXmlDocument(response);
					// The response variable is reused: it now holds the STATUS text, and that text
					// is what gets logged on failure.
					XmlProcessor.GetNodeValue(xDoc.SelectSingleNode("//RESPONSE/STATUS"), ref response);

					if (response.Equals("SUCCESS"))
					{
						XmlProcessor.GetNodeValue(xDoc.SelectNodes("//RESPONSE/LISTDIRECTORY/FILENAME.LIST/FILENAME"), ref files);
					}
					else
					{
						LogWriter.WriteLine(response);
					}
				}
			}
			catch (Exception exc)
			{
				// Any failure, from the network or from parsing, comes out as a LibException
				// carrying the same message.
				throw new LibException(exc.Message, exc);
			}

			return files;
		}

		#endregion Internal Member Methods

	}//end of class

}//end of namespace JalvaLor.Lib
