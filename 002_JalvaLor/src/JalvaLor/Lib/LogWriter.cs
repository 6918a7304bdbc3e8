using System;
using System.IO;
namespace JalvaLor.Lib
{
	/// <summary>
	/// Writes time-stamped messages and exception details to a log file.
	/// </summary>
	public static class LogWriter
	{
        /// <summary>
        /// Must be set before the first WriteLine; until then every write fails and is silently
        /// dropped.
        /// </summary>
        private static String _fileName;

        private static Int64 _truncateLogSize;

        /// <summary>
        /// True means the next WriteLine must create the directory, roll the log if needed and open
        /// a new writer.
        /// </summary>
        private static Boolean _freshStart;

        /// <summary>
        /// A single lock guards all writer state, and the dump methods also take it, so an
        /// exception dump is never interleaved with other messages.
        /// </summary>
        private static Object _lock;

        private static StreamWriter _writer;

        /// <summary>
        /// Log file full path name.
        /// </summary>
        public static String FileName
        {
            get
            {
                return _fileName;
            }
            set
            {
                _fileName = value;
            }
        }

        /// <summary>
        /// Maximum Log size in MB. Default is 10 MB.
        /// </summary>
        public static Int64 TruncateLogSize
        {
            get
            {
                return _truncateLogSize;
            }
            set
            {
                _truncateLogSize = value;
            }
        }

        /// <summary>
        /// Constructor to initialize class variables.
        /// </summary>
        static LogWriter()
        {
            _freshStart = true;
            _lock = new Object();
            // The limit is in megabytes; 0 or less turns rolling off.
            _truncateLogSize = 10;
        }

        /// <summary>
        /// This method closes the writer.
        /// </summary>
        public static void Close()
        {
            lock (_lock)
            {
                if (_writer != null)
                {
                    try
                    {
                        // The reference is kept after Close, but with _freshStart set the next
                        // write opens a new writer before using it.
                        _writer.Close();
                    }
                    catch (Exception)
                    {
                    }
                }

                _freshStart = true;
            }
        }

        /// <summary>
        /// Writes the exception to the log file.
        /// </summary>
        /// <param name="ex">Exception to be dumped.</param>
        public static void DumpException(Exception ex)
        {
            Exception exception;

            lock (_lock)
            {
                // WriteLine takes the same lock again; Monitor locks are re-entrant, so this does
                // not deadlock.
                WriteLine("-------------------- Exception Dump --------------------");

                // Dump the standard exception.
                if (ex.Message != null)
                {
                    WriteLine(ex.Message);
                }

                if (ex.Source != null)
                {
                    WriteLine(ex.Source);
                }

                if (ex.TargetSite != null)
                {
                    WriteLine(ex.TargetSite.ToString());
                }

                if (ex.StackTrace != null)
                {
                    WriteLine(ex.StackTrace);
                }

                exception = ex.InnerException;

                while (exception != null)
                {
                    WriteLine("\t-------------------- Inner Exception Dump --------------------");

                    WriteLine(exception.GetType().ToString());

                    if (exception.Message != null)
                    {
                        WriteLine(exception.Message);
                    }

                    if (exception.Source != null)
                    {
                        WriteLine(exception.Source);
                    }

                    if (exception.TargetSite != null)
                    {
                        WriteLine(exception.TargetSite.ToString());
                    }

                    if (exception.StackTrace != null)
                    {
                        WriteLine(exception.StackTrace);
                    }
                    
                    exception = exception.InnerException;
                }

                WriteLine("--------------------------------------------------------");
            }
        }

        /// <summary>
        /// Writes the standard exception to the log file.
        /// </summary>
        /// <param name="ex">Standard Exception to be dumped.</param>
        public static void DumpException(StandardException ex)
        {
            Exception exception;

            lock (_lock)
            {
                WriteLine("-------------------- Standard Exception Dump --------------------");

                // This overload adds the error code and labels the message, but otherwise mirrors
                // the general dump.
                WriteLine("Error Code : " + ex.ErrorCode);

                if (ex.Message != null)
                {
                    WriteLine("Error Description : " + ex.Message);
                }

                if (ex.Source != null)
                {
                    WriteLine(ex.Source);
                }

                if (ex.TargetSite != null)
                {
                    WriteLine(ex.TargetSite.ToString());
                }

                if (ex.StackTrace != null)
                {
                    WriteLine(ex.StackTrace);
                }

                exception = ex.InnerException;

                while (exception != null)
                {
                    WriteLine("\t-------------------- Inner Exception Dump --------------------");

                    WriteLine(exception.GetType().ToString());

                    if (exception.Message != null)
                    {
                        WriteLine(exception.Message);
                    }

                    if (exception.Source != null)
                    {
                        WriteLine(exception.Source);
                    }

                    if (exception.TargetSite != null)
                    {
                        WriteLine(exception.TargetSite.ToString());
                    }

                    if (exception.StackTrace != null)
                    {
                        WriteLine(exception.StackTrace);
                    }

                    exception = exception.InnerException;
                }

                WriteLine("--------------------------------------------------------");
            }
        }

        /// <summary>
        /// Logs the supplied message along with time stamp.
        /// </summary>
        /// <param name="Message">Message to be logged.</param>
        public static void WriteLine(String Message)
        {
            lock (_lock)
            {
                try
                {
                    // Writes after the first one go straight to the open writer. Any failure is
                    // swallowed, so logging never throws into the caller.
                    if (!_freshStart)
                    {
                        _writer.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " : " + Message);
                    }
                    else
                    {
                        // A FileName with no directory part makes this call throw, and the
                        // swallowed error leaves _freshStart set, so every later write retries and
                        // fails silently.
                        IOFunction.DirectoryCreate(Path.GetDirectoryName(_fileName));

                        //  Truncate log if its size is greater than the size specified.
                        if (_truncateLogSize > 0)
                        {
                            // Rolling is checked only when a writer is opened, so a long-running
                            // process can grow the log past the limit until Close is called.
                            TruncateFile();
                        }

                        // Opened for append so earlier entries in the same file are kept.
                        _writer = new StreamWriter(_fileName, true);
                        // Each entry is flushed at once so it survives a crash.
                        _writer.AutoFlush = true;

                        _writer.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " : " + Message);
                        // Cleared only after a successful write, so a failed open is retried on
                        // the next call.
                        _freshStart = false;
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// This method moves the log file to a backup file once it exceeds the size specified.
        /// </summary>
        private static void TruncateFile()
        {
            if (!String.IsNullOrEmpty(_fileName) && File.Exists(_fileName))
            {
                // Check if the file size is greater than the specified size and truncate it
                FileInfo fi = new FileInfo(_fileName);

                // The megabyte limit is converted to bytes. A limit of 10 rolls the file once it
                // is larger than 10485760 bytes.
                if (fi.Length > _truncateLogSize * 1024 * 1024)
                {
                    // The name is replaced in the full path, so a directory holding the same text
                    // would change too. "app.log" becomes "app.bak", and only one backup is kept.
                    string backupFileName = fi.FullName.Replace(fi.Name, Path.GetFileNameWithoutExtension(fi.Name) + ".bak");

                    //  Delete the file if exists which is already backed up.
                    IOFunction.FileDelete(backupFileName);

                    //  File size > specified size.
                    File.Move(fi.FullName, backupFileName);
                }
            }
        }
    }
}
