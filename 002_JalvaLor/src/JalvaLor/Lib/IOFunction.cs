using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Management;
using System.Text.RegularExpressions;
using JalvaLor.Lib.Cryptography;

namespace JalvaLor.Lib
{
    /// <summary>
    /// This lib provides various input output functions.
    /// </summary>
    public static class IOFunction
    {
        #region Public Functions

        /// <summary>
        /// This method properly closes the file stream used by a caller.
        /// This is mainly used to release resources by a caller once they are done using the file stream.
        /// </summary>
        /// <param name="stream">File stream object which needs to be closed.</param>
        public static void CloseFileStream(Stream stream)
        {
            // A null stream is reported as LibException rather than NullReferenceException,
            // matching the other guards in this class.
            if (stream == null)
            {
                throw new LibException("Parameter: stream cannot be null.");
            }

            stream.Close();
        }

        /// <summary>
        /// This method copies the data from the source stream to the writer stream.
        /// </summary>
        /// <param name="writer">Stream to which data needs to be written.</param>
        /// <param name="source">Stream from where data needs to be read.</param>
        public static void CopyStream(Stream writer, Stream source)
        {
            // Uses the library default buffer size, so callers that don't care about chunking
            // share one setting.
            CopyStream(writer, source, LibConstant.DEFAULTBUFFERSIZE);
        }

        /// <summary>
        /// This method copies the data from the source stream to the writer stream based on a buffer size supplied.
        /// </summary>
        /// <param name="writer">Stream to which data needs to be written.</param>
        /// <param name="source">Stream from where data needs to be read.</param>
        /// <param name="capacity">Buffer size which is used to copy data from the source to writer stream.</param>
        public static void CopyStream(Stream writer, Stream source, int capacity)
        {
            if (writer == null)
            {
                throw new LibException("Parameter: writer stream cannot be null.");
            }

            if (!writer.CanWrite)
            {
                throw new LibException("Writer stream does not support write operation.");
            }

            if (source == null)
            {
                throw new LibException("Parameter: source stream cannot be null.");
            }

            if (!source.CanRead)
            {
                throw new LibException("Source stream does not support read operation.");
            }

            // A zero-length buffer would make Read return 0 at once and copy nothing, and a
            // negative one cannot be allocated, so both are rejected up front.
            if (capacity <= 0)
            {
                throw new LibException("Parameter: capacity cannot be less than or equal to zero.");
            }

            try
            {
                // One buffer is reused across reads; only the first readLen bytes of it are valid
                // after each Read.
                byte[] readAll = new byte[capacity];

                int readLen = 0;

                // Read returning 0 is the only end condition; a short read does not by itself mean
                // the source is exhausted.
                while ((readLen = source.Read(readAll, 0, readAll.Length)) > 0)
                {
                    // Last read bytes may be lesser than the buffer size.
                    // Ex: Buffer size: 100 bytes, available bytes: 150
                    // In this case, when read is called first time 100 bytes will be read sequentially from 150 bytes.
                    // Last read will contain only 50 bytes since there are not enough bytes left in source stream.
                    // We need to preserve these 50 bytes and write it to the output, not all 100, since read may 
                    // contain stale values from previous reads.
                    // Ex: 101 to 105 is stale in the below example:
                    // Sequential read : 1 to 100, 101 to 105 -> this last read, is stale and needs to be discarded and preserve only 50 bytes.
                    // 1 to 50 + 101 to 105 instead of 1 to 50.
                    if (readLen < readAll.Length)
                    {
                        // After a short read the buffer is replaced by a smaller one, so later
                        // reads are capped at that smaller size. With capacity 100 and a short
                        // read of 50, every later read asks for at most 50 bytes.
                        byte[] readPartial = new byte[readLen];
                        Array.Copy(readAll, readPartial, readLen);
                        readAll = readPartial;
                    }

                    // Writing exactly readLen bytes is what keeps stale bytes out of the output,
                    // whatever size readAll has at this point.
                    writer.Write(readAll, 0, readLen);
                }
            }
            catch (ObjectDisposedException ex)
            {
                string errorMessage = "Methods were called after the stream was closed.";
                throw new LibException(errorMessage, ex);
            }
            catch (IOException ex)
            {
                string errorMessage = "IO error occured when copying data to the stream.";
                throw new LibException(errorMessage, ex);
            }
            finally
            {
                // The writer is always closed here, even on success, so the caller cannot keep
                // using it after the copy. The source is left open.
                if (writer != null)
                {
                    // Closing also flushes, so any buffered data reaches the target before the
                    // method returns or rethrows.
                    writer.Close();
                }
            }
        }

        /// <summary>
        /// This method creates the targeted directory.
        /// </summary>
        /// <param name="directoryPath">Path of the directory which needs to be created.</param>
        public static void DirectoryCreate(string directoryPath)
        {
            if (string.IsNullOrEmpty(directoryPath))
            {
                throw new LibException("Parameter: directoryPath cannot be null or empty.");
            }

            try
            {
                // Creating a directory that already exists is treated as success rather than an
                // error.
                if (!Directory.Exists(directoryPath))
                {
                    // CreateDirectory also creates any missing parent directories along the path.
                    Directory.CreateDirectory(directoryPath);
                }
            }
            catch (NotSupportedException ex)
            {
                string errorMessage = "The given path format is not supported.";
                throw new LibException(errorMessage, ex);
            }
            catch (ArgumentException ex)
            {
                string errorMessage = "Illegal characters are specified in the path.";
                throw new LibException(errorMessage, ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                string errorMessage = "Access is denied: Insufficient rights to create directory in the path.";
                throw new LibException(errorMessage, ex);
            }
            catch (PathTooLongException ex)
            {
                string errorMessage = "The path specified is more than 256 characters.";
                throw new LibException(errorMessage, ex);
            }
            catch (DirectoryNotFoundException ex)
            {
                string errorMessage = "One or more of the directories in the path given is not found.";
                throw new LibException(errorMessage, ex);
            }
            catch (IOException ex)
            {
                // This message is reused from the delete path; here the IOException can also mean
                // a file already has the same name as the directory.
                string errorMessage = "The directory specified by path is read-only or is not empty.";
                throw new LibException(errorMessage, ex);
            }
        }

        /// <summary>
        /// This method deletes the targeted directory.
        /// </summary>
        /// <param name="directoryName">Directory which needs to be deleted.</param>
        public static void DirectoryDelete(string directoryName)
        {
            if (string.IsNullOrEmpty(directoryName))
            {
                throw new LibException("Parameter: directoryName cannot be null or empty.");
            }

            try
            {
                // Deleting a directory that does not exist is a no-op rather than an error.
                if (Directory.Exists(directoryName))
                {
                    // The delete is recursive, so every file and subfolder below the directory is
                    // removed with it.
                    Directory.Delete(directoryName, true);
                }
            }
            catch (ArgumentException ex)
            {
                string errorMessage = "Illegal characters are specified in the path.";
                throw new LibException(errorMessage, ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                string errorMessage = "Access is denied: Insufficient rights to delete directory in the path.";
                throw new LibException(errorMessage, ex);
            }
            catch (PathTooLongException ex)
            {
                string errorMessage = "The path specified is more than 256 characters.";
                throw new LibException(errorMessage, ex);
            }
            catch (DirectoryNotFoundException ex)
            {
                string errorMessage = "One or more of the directories in the path given is not found.";
                throw new LibException(errorMessage, ex);
            }
            catch (IOException ex)
            {
                string errorMessage = "The directory specified by path is current working directory or is not empty.";
                throw new LibException(errorMessage, ex);
            }
        }

        /// <summary>
        /// This method creates the targeted file.
        /// </summary>
        /// <param name="fileName">File which needs to be created.</param>
        /// <param name="overwrite">If overwrite flag is set to true, existing file will be overwritten, else nothing will happen.</param>
        public static void FileCreate(string fileName, bool overwrite)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new LibException("Parameter: fileName cannot be null or empty.");
            }

            try
            {
                // When the file exists and overwrite is false, nothing happens and the existing
                // content is kept.
                if (!File.Exists(fileName))
                {
                    // The returned stream is disposed at once so no handle stays open on the new,
                    // empty file.
                    using (File.Create(fileName))
                    {
                    }
                }
                else
                {
                    if (overwrite)
                    {
                        // Truncate keeps the existing file and its attributes but empties it to
                        // zero bytes, rather than deleting and recreating it.
                        using (new FileStream(fileName, FileMode.Truncate))
                        {
                        }
                    }
                }
            }
            catch (NotSupportedException ex)
            {
                string errorMessage = "The given path's or filename format is not supported.";
                throw new LibException(errorMessage, ex);
            }
            catch (ArgumentException ex)
            {
                string errorMessage = "Illegal characters are specified in the filename.";
                throw new LibException(errorMessage, ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                string errorMessage = "Access is denied: Insufficient rights to perform creation operation on the path.";
                throw new LibException(errorMessage, ex);
            }
            catch (PathTooLongException ex)
            {
                string errorMessage = "The path specified is more than 256 characters.";
                throw new LibException(errorMessage, ex);
            }
            catch (DirectoryNotFoundException ex)
            {
                string errorMessage = "One or more of the directories in the path given is not found.";
                throw new LibException(errorMessage, ex);
            }
            catch (IOException ex)
            {
                string errorMessage = "An I/O error occurred while creating the file.";
                throw new LibException(errorMessage, ex);
            }
        }

        /// <summary>
        /// This method deletes the targeted file.
        /// </summary>
        /// <param name="fileName">File which needs to be deleted.</param>
        public static void FileDelete(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new LibException("Parameter: fileName cannot be null or empty.");
            }

            try
            {
                // Deleting a file that does not exist is a no-op, so callers can clean up without
                // checking first.
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
            }
            catch (NotSupportedException ex)
            {
                string errorMessage = "The given path's or filename format is not supported.";
                throw new LibException(errorMessage, ex);
            }
            catch (ArgumentException ex)
            {
                string errorMessage = "Illegal characters are specified in the filename.";
                throw new LibException(errorMessage, ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                string errorMessage = "Access is denied: Insufficient rights to perform deletion operation on the path.";
                throw new LibException(errorMessage, ex);
            }
            catch (PathTooLongException ex)
            {
                string errorMessage = "The path specified is more than 256 characters.";
                throw new LibException(errorMessage, ex);
            }
            catch (DirectoryNotFoundException ex)
            {
                string errorMessage = "One or more of the directories in the path given is not found.";
                throw new LibException(errorMessage, ex);
            }
            catch (IOException ex)
            {
                // Any remaining IOException, for example a locked file, is reported with this
                // sharing-violation message.
                string errorMessage = "Access is denied: File is being used by another process.";
                throw new LibException(errorMessage, ex);
            }
        }

        /// <summary>
        /// This method returns true if the targeted file exists in physical disk.
        /// </summary>
        /// <param name="fileName">File name which needs to be evaluated.</param>
        /// <returns> Returns true if file exists, else false.</returns>
        public static bool FileExists(string fileName)
        {
            // No argument check here: a null, empty or malformed path simply yields false and
            // never throws.
            return File.Exists(fileName);
        }

        /// <summary>
        /// This method returns file size.
        /// </summary>
        /// <param name="fileName">File name for which size needs to be found out.</param>
        /// <returns>Returns file size. If file is not present 0 is returned.</returns>
        public static long FileGetLength(string fileName)
        {
            // A missing file reports 0, so callers cannot tell a missing file from an empty one.
            long fileSize = 0;

            if (File.Exists(fileName))
            {
                // The length is read through an open stream, so a file locked by another process
                // raises LibException rather than returning 0.
                using (FileStream fileStream = GetFileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    fileSize = fileStream.Length;
                }
            }

            return fileSize;
        }

        /// <summary>
        /// This method moves the file from the source to target location.
        /// </summary>
        /// <param name="sourceFile">Source file name.</param>
        /// <param name="targetFile">Target file name.</param>
        public static void FileMove(string sourceFile, string targetFile)
        {
            if (string.IsNullOrEmpty(sourceFile))
            {
                throw new LibException("Parameter: sourceFile cannot be null or empty.");
            }

            if (string.IsNullOrEmpty(targetFile))
            {
                throw new LibException("Parameter: targetFile cannot be null or empty.");
            }

            try
            {
                // Throws if the target already exists; FileMove never overwrites.
                File.Move(sourceFile, targetFile);
            }
            catch (NotSupportedException ex)
            {
                string errorMessage = "The given path's or filename format is not supported.";
                throw new LibException(errorMessage, ex);
            }
            catch (ArgumentException ex)
            {
                string errorMessage = "Illegal characters are specified in the filename.";
                throw new LibException(errorMessage, ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                string errorMessage = "Access is denied: Insufficient rights to perform move operation in the path.";
                throw new LibException(errorMessage, ex);
            }
            catch (FileNotFoundException ex)
            {
                string errorMessage = "File is missing in the path specified.";
                throw new LibException(errorMessage, ex);
            }
            catch (PathTooLongException ex)
            {
                string errorMessage = "The path specified is more than 256 characters.";
                throw new LibException(errorMessage, ex);
            }
            catch (DirectoryNotFoundException ex)
            {
                string errorMessage = "One or more of the directories in the path given is not found.";
                throw new LibException(errorMessage, ex);
            }
            catch (IOException ex)
            {
                string errorMessage = "Access is denied: File is being used by another process.";
                throw new LibException(errorMessage, ex);
            }
        }

        /// <summary>
        /// This method will return FileStream object based on the file name and the accessibility expected.
        /// </summary>
        /// <param name="filePath">File path of the stream object you need to hold.</param>
        /// <param name="fileMode">File access mode.</param>
        /// <param name="fileAccess">Access asked for; without it, the default access of the mode.</param>
        /// <returns>FileStream object.</returns>
        public static FileStream GetFileStream(string filePath, FileMode fileMode, FileAccess? fileAccess = null)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                throw new LibException("Parameter: filePath cannot be null or empty.");
            }

            FileStream fileStream = null;

            // The stream is returned open; the caller owns it and must dispose or close it.
            try
            {
                // Without fileAccess this uses the default access for the mode; either way the
                // share is FileShare.Read, so writers in other processes are blocked while it is
                // open.
                fileStream = fileAccess == null ? new FileStream(filePath, fileMode) : new FileStream(filePath, fileMode, fileAccess.Value);
            }
            catch (NotSupportedException ex)
            {
                string errorMessage = "The given path's or filename format is not supported.";
                throw new LibException(errorMessage, ex);
            }
            catch (ArgumentException ex)
            {
                string errorMessage = "Illegal characters are specified in the filename.";
                throw new LibException(errorMessage, ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                string errorMessage = "Access is denied: Insufficient rights to perform intended operation on the file.";
                throw new LibException(errorMessage, ex);
            }
            catch (FileNotFoundException ex)
            {
                string errorMessage = "File is missing in the path specified.";
                throw new LibException(errorMessage, ex);
            }
            catch (PathTooLongException ex)
            {
                string errorMessage = "The path specified is more than 256 characters.";
                throw new LibException(errorMessage, ex);
            }
            catch (DirectoryNotFoundException ex)
            {
                string errorMessage = "One or more of the directories in the path given is not found.";
                throw new LibException(errorMessage, ex);
            }
            catch (IOException ex)
            {
                string errorMessage = "Access is denied: File is being used by another process.";
                throw new LibException(errorMessage, ex);
            }

            return fileStream;
        }

        /// <summary>
        /// This method will read all lines from the reader stream.
        /// </summary>
        /// <param name="reader">Stream to be read.</param>
        /// <returns>Returns string array containing all lines from the reader.</returns>
        public static string[] ReadAllLines(StreamReader reader)
        {
            if (reader == null)
            {
                throw new LibException("Parameter: reader stream cannot be null.");
            }

            List<string> lines = new List<string>();

            // EndOfStream is checked before each read, so an empty stream gives an empty array
            // rather than one holding a null.
            while (!reader.EndOfStream)
            {
                lines.Add(reader.ReadLine());
            }

            return lines.ToArray();
        }

        /// <summary>
        /// This method will read all lines from the reader stream.
        /// If crossOSSupport flag is false, the methods expects data to be in windows formated lines, i.e. ReadLine will be terminated when a '\r\n' character is encountered.
        /// If crossOSSupport flag is true, ReadLine will be terminated on the first occurance of '\r\n' or '\n\r' or '\r' or '\n' characters.
        /// </summary>
        /// <param name="reader">Stream to be read.</param>
        /// <param name="crossOSSupport">Flag to support reading all possitble EOL resprentations.</param>
        /// <returns>Returns string array containing all lines from the reader.</returns>
        public static string[] ReadAllLines(Stream reader, bool crossOSSupport)
        {
            string line = null;
            List<string> lines = new List<string>();

            // The loop stops on stream position, so the stream must be seekable. A stream already
            // at its end still gets one ReadLine call, which returns null and adds nothing.
            do
            {
                line = ReadLine(reader, crossOSSupport);

                if (line != null)
                {
                    // Null from ReadLine means no bytes were read, so blank lines between
                    // terminators are dropped rather than kept as empty strings.
                    lines.Add(line);
                }
            }
            while (reader.Position < reader.Length);

            return lines.ToArray();
        }

        /// <summary>
        /// This method will read all lines from the file.
        /// If crossOSSupport flag is false, the method expects data to be in windows formated lines, i.e. ReadLine will be terminated when a '\r\n' character is encountered.
        /// If crossOSSupport flag is true, ReadLine will be terminated on the first occurance of '\r\n' or '\n\r' or '\r' or '\n' characters.
        /// </summary>
        /// <param name="fileName">File to be read.</param>
        /// <param name="crossOSSupport">Flag to support reading all possitble EOL resprentations.</param>
        /// <returns>Returns string array containing all lines from the reader.</returns>
        public static string[] ReadAllLines(string fileName, bool crossOSSupport)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new LibException("Parameter: fileName cannot be null or empty.");
            }

            // GetFileStream with Open throws LibException if the file is missing rather than
            // returning an empty array. Read access is enough, so a read-only file can be read.
            using (FileStream reader = GetFileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                return ReadAllLines(reader, crossOSSupport);
            }
        }

        /// <summary>
        /// This method will read line from the data stream.
        /// If crossOSSupport flag is false, the method expects data to be in windows formated lines, i.e. ReadLine will be terminated when a '\r\n' character is encountered.
        /// If crossOSSupport flag is true, ReadLine will be terminated on the first occurance of '\r\n' or '\n\r' or '\r' or '\n' characters.
        /// </summary>
        /// <param name="reader">Stream to be read.</param>
        /// <param name="crossOSSupport">Flag to support reading all possitble EOL resprentations.</param>
        /// <returns>Returns string read from the stream.</returns>
        public static string ReadLine(Stream reader, bool crossOSSupport)
        {
            if (reader == null)
            {
                throw new LibException("Parameter: reader stream cannot be null.");
            }

            if (!reader.CanRead)
            {
                throw new LibException("Reader stream does not support read operation.");
            }

            // Reads one byte at a time and decodes as ASCII, so each byte becomes one character;
            // bytes above 127 come out as '?'.
            try
            {
                List<byte> readData = new List<byte>();
                int readByte = -1;

                do
                {
                    readByte = reader.ReadByte();

                    if (crossOSSupport)
                    {
                        if (readByte == '\r')
                        {
                            // A lone '\r' is itself a terminator in this mode; the next byte is
                            // only read ahead to see whether it belongs to a "\r\n" pair.
                            int nextReadByte = reader.ReadByte();

                            if (nextReadByte == '\n' || nextReadByte == -1)
                            {
                                break;
                            }

                            // The look-ahead byte starts the next line, so the position is stepped
                            // back one byte; this needs a seekable stream.
                            reader.Position -= 1;

                            break;
                        }

                        if (readByte == '\n')
                        {
                            // "\n\r" is treated as one terminator, the same as "\r\n". For
                            // "a\n\r\nb" the reads give "a", then an empty read that returns null,
                            // then "b".
                            int nextReadByte = reader.ReadByte();

                            if (nextReadByte == '\r' || nextReadByte == -1)
                            {
                                break;
                            }

                            reader.Position -= 1;

                            break;
                        }
                    }
                    else
                    {
                        // In this mode only "\r\n" ends a line; a bare '\n' stays in the text, and
                        // a bare '\r' is kept as data after the step back.
                        if (readByte == '\r')
                        {
                            int nextReadByte = reader.ReadByte();

                            if (nextReadByte == '\n')
                            {
                                break;
                            }

                            // At end of stream there is nothing to step back over, so the position
                            // is left as is and the loop ends on the next read.
                            if (nextReadByte != -1)
                            {
                                reader.Position -= 1;
                            }
                        }
                    }

                    // -1 marks end of stream and must not be stored; Convert.ToByte would throw on
                    // it.
                    if (readByte != -1)
                    {
                        readData.Add(Convert.ToByte(readByte));
                    }
                }
                while (readByte != -1);

                // An empty line and end of stream both return null, so callers cannot tell them
                // apart.
                if (readData.Count > 0)
                {
                    ASCIIEncoding encoding = new ASCIIEncoding();
                    return encoding.GetString(readData.ToArray());
                }
            }
            catch (ObjectDisposedException ex)
            {
                string errorMessage = "Methods were called after the stream was closed.";
                throw new LibException(errorMessage, ex);
            }

            return null;
        }

        /// <summary>
        /// This method will remove duplicate lines from a given file.
        /// </summary>
        /// <param name="filePath">File path from where content needs to be loaded.</param>
        /// <param name="removeEmptyLines">If true, this flag will remove empty lines from the content.</param>
        /// <returns>Returns true if duplicate lines were present and has been removed else false.</returns>
        public static bool RemoveDuplicateLines(string filePath, bool removeEmptyLines)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                throw new LibException("Parameter: filePath cannot be null or empty.");
            }

            bool containsDuplicate = false;

            // GetTempFileName creates an empty file on disk, so the finally block must remove it
            // on every path.
            string tempFile = Path.GetTempFileName();

            List<string> lineHashes = new List<string>();

            try
            {
                // StreamReader detects the encoding and handles all common line endings here,
                // unlike the byte-based ReadLine above.
                using (StreamReader reader = new StreamReader(GetFileStream(filePath, FileMode.Open)))
                {
                    using (StreamWriter writer = new StreamWriter(GetFileStream(tempFile, FileMode.Create)))
                    {
                        while (!reader.EndOfStream)
                        {
                            string line = reader.ReadLine();

                            // Empty lines skip the duplicate check. With removeEmptyLines false
                            // every empty line is kept, even repeated ones.
                            if (string.IsNullOrEmpty(line))
                            {
                                if (!removeEmptyLines)
                                {
                                    writer.WriteLine(line);
                                }
                                else
                                {
                                    // Dropping an empty line also sets the flag, so the file is
                                    // rewritten and true is returned even when no text line
                                    // repeats.
                                    containsDuplicate = true;
                                }
                            }
                            else
                            {
                                // Lines are compared by MD5 hash, so two different lines with the
                                // same hash would be treated as duplicates. The list lookup is
                                // linear, so a file with n distinct lines costs about n*n/2
                                // comparisons.
                                string hashedValue = HashCompute.GetMD5HashValue(line);

                                // The first occurrence is kept and later copies dropped, so the
                                // original order of lines is preserved.
                                if (!lineHashes.Contains(hashedValue))
                                {
                                    lineHashes.Add(hashedValue);
                                    writer.WriteLine(line);
                                }
                                else
                                {
                                    containsDuplicate = true;
                                }
                            }
                        }
                    }
                }

                // Both streams are closed by now; the file is rewritten only when something was
                // dropped, so an unchanged file keeps its timestamp.
                if (containsDuplicate)
                {
                    // The original is deleted before the move because FileMove does not overwrite
                    // an existing target.
                    IOFunction.FileDelete(filePath);
                    IOFunction.FileMove(tempFile, filePath);
                }
            }
            finally
            {
                // After a successful move the temp path no longer exists, and FileDelete treats
                // that as a no-op.
                IOFunction.FileDelete(tempFile);
            }

            return containsDuplicate;
        }

        /// <summary>
        /// Resolve correct full path to the directory. Handles network path.
        /// </summary>
        /// <param name="path">Path to be resolved.</param>
        /// <returns>Returns resoved path.</returns>
        public static string ResolvePath(string path)
        {
            bool isNetworkPath = false;

            if (string.IsNullOrEmpty(path))
            {
                return path;
            }

            // The leading "\\" is noted before the slashes are collapsed below, because collapsing
            // would reduce it to one backslash.
            if (path.StartsWith(@"\\"))
            {
                isNetworkPath = true;
            }

            // A trailing separator is added so GetDirectoryName returns the whole path, not its
            // parent. "C:\a\b" becomes "C:\a\b\", which resolves to "C:\a\b".
            path = path.EndsWith(@"\") ? path : path + @"\";
            path = path.Replace(@"\", "/");
            string pattern = @"/+";
            // Every run of slashes becomes one backslash, so "C:\\a//b" and "C:/a/b" both resolve
            // to "C:\a\b".
            path = Regex.Replace(path, pattern, @"\");
            string resolvedPath = Path.GetDirectoryName(path);

            // GetDirectoryName returns null for a root such as "C:\", and the path is then kept as
            // it is.
            if (resolvedPath == null)
            {
                resolvedPath = path;
            }

            if (isNetworkPath)
            {
                // The collapse left one leading backslash, and adding one more restores the
                // "\\server\share" form.
                resolvedPath = @"\" + resolvedPath;
            }

            return resolvedPath;
        }

        /// <summary>
        /// This method will resolve a network share path to the local path of the share on its host.
        /// </summary>
        /// <param name="networkPath">Network path which s to be resolved.</param>
        /// <returns>Returns resolved network path.</returns>
        public static string ResolveNetworkPath(string networkPath)
        {
            if (string.IsNullOrEmpty(networkPath))
            {
                throw new LibException("Parameter: networkPath cannot be null or empty.");
            }

            // A path with a single leading backslash also passes this check; Replace then removes
            // only doubled backslashes.
            if (networkPath.StartsWith(@"\"))
            {
                // Every "\\" pair is removed, not only the leading one, so pathNodes[0] is the
                // host and pathNodes[1] the share name.
                string hostPath = networkPath.Replace(@"\\", "");
                string[] pathNodes = hostPath.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);

                // A bare "\\host" with no share name cannot be mapped and is returned unchanged.
                if (pathNodes.Length > 1)
                {
                    try
                    {
                        // WMI is queried on the remote host, so this needs the rights and network
                        // access to reach that host.
                        ManagementScope managementScope = new ManagementScope(@"\\" + pathNodes[0] + @"\root\cimv2");
                        // Single quotes in the share name are escaped so they do not end the WQL
                        // string literal.
                        SelectQuery selectQuery = new SelectQuery("Select * From Win32_Share Where Name = '" + pathNodes[1].Replace("'", "\\'") + "'");

                        using (ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher(managementScope, selectQuery))
                        {
                            string sharedFolderPath = string.Empty;

                            // If no share matches, sharedFolderPath stays empty.
                            foreach (ManagementObject managementObject in managementObjectSearcher.Get())
                            {
                                sharedFolderPath = managementObject["path"].ToString();
                            }

                            // A share that is not found leaves the path unchanged.
                            if (string.IsNullOrEmpty(sharedFolderPath))
                            {
                                return networkPath;
                            }

                            if (pathNodes.Length > 2)
                            {
                                for (int i = 2; i < pathNodes.Length; i++)
                                {
                                    // The remaining folders are appended to the local share root.
                                    // "\\srv\data\a\b" with share path "D:\Data" gives
                                    // "D:\Data\a\b".
                                    sharedFolderPath = sharedFolderPath.EndsWith("\\") ? sharedFolderPath + pathNodes[i] : sharedFolderPath + "\\" + pathNodes[i];
                                }
                            }

                            // Any failure in the query leaves networkPath unchanged, so callers
                            // always get the original path back on error.
                            networkPath = sharedFolderPath;
                        }
                    }
                    catch
                    {
                    }
                }
            }

            return networkPath;
        }

        /// <summary>
        /// This method will write the data to the writer stream.
        /// </summary>
        /// <param name="writer">Stream in which data needs to be written.</param>
        /// <param name="data">String data which needs to be written to the stream.</param>
        public static void Write(Stream writer, string data)
        {
            if (data == null)
            {
                throw new LibException("Parameter: data cannot be null.");
            }

            // Strings are written as ASCII, so any character above 127 is stored as '?'.
            ASCIIEncoding encoding = new ASCIIEncoding();
            byte[] buffer = encoding.GetBytes(data);

            WriteToStream(writer, buffer, 0, buffer.Length);
        }

        /// <summary>
        /// This method will write all lines to the stream.
        /// </summary>
        /// <param name="writer">Stream in which data needs to be written.</param>
        /// <param name="data">String data which needs to be written to the stream.</param>
        public static void WriteAllLines(Stream writer, string[] data)
        {
            if (data == null)
            {
                throw new LibException("Parameter: data cannot be null.");
            }

            foreach (string line in data)
            {
                WriteLine(writer, line);
            }
        }

        /// <summary>
        /// This method will create a file and write the specified data to the file.
        /// </summary>
        /// <param name="fileName">File name which needs to be created.</param>
        /// <param name="overwrite">Flag to overwrite the file if it exists.</param>
        /// <param name="data">Data which needs to be written to the file.</param>
        public static void WriteAllLines(string fileName, bool overwrite, string[] data)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new LibException("Parameter: fileName cannot be null or empty.");
            }

            // FileCreate with overwrite false keeps an existing file, and the lines are then
            // appended after its content.
            FileCreate(fileName, overwrite);

            using (FileStream writer = GetFileStream(fileName, FileMode.Append))
            {
                WriteAllLines(writer, data);
            }
        }

        /// <summary>
        /// This method will write the data appended with a new line to the writer stream.
        /// </summary>
        /// <param name="writer">Stream in which data needs to be written.</param>
        /// <param name="data">String data which needs to be written to the stream.</param>
        public static void WriteLine(Stream writer, string data)
        {
            if (data == null)
            {
                throw new LibException("Parameter: data cannot be null.");
            }

            // Lines end with "\r\n" on every platform, the terminator ReadLine expects when
            // crossOSSupport is false.
            data = data + "\r\n";

            Write(writer, data);
        }

        /// <summary>
        /// This method writes the data to a file.
        /// </summary>
        /// <param name="data">String text which needs to be written to a file.</param>
        /// <param name="filePath">File which data needs to be written.</param>
        public static void WriteToFile(string data, string filePath)
        {
            if (data == null)
            {
                throw new LibException("Parameter: data cannot be null.");
            }

            if (string.IsNullOrEmpty(filePath))
            {
                throw new LibException("Parameter: filePath cannot be null or empty.");
            }

            try
            {
                // WriteAllText always replaces any existing content and writes UTF-8, unlike
                // Write, which writes ASCII.
                File.WriteAllText(filePath, data);
            }
            catch (NotSupportedException ex)
            {
                string errorMessage = "The given path's or filename format is not supported.";
                throw new LibException(errorMessage, ex);
            }
            catch (ArgumentException ex)
            {
                string errorMessage = "Illegal characters are specified in the filename.";
                throw new LibException(errorMessage, ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                string errorMessage = "Access is denied: Insufficient rights to perform intended operation on the file.";
                throw new LibException(errorMessage, ex);
            }
            catch (FileNotFoundException ex)
            {
                string errorMessage = "File is missing in the path specified.";
                throw new LibException(errorMessage, ex);
            }
            catch (PathTooLongException ex)
            {
                string errorMessage = "The path specified is more than 256 characters.";
                throw new LibException(errorMessage, ex);
            }
            catch (DirectoryNotFoundException ex)
            {
                string errorMessage = "One or more of the directories in the path given is not found.";
                throw new LibException(errorMessage, ex);
            }
            catch (IOException ex)
            {
                string errorMessage = "Access is denied: File is being used by another process.";
                throw new LibException(errorMessage, ex);
            }
        }

        /// <summary>
        /// This method will write source stream data to the file which file path is mentioned in the filePath parameter.
        /// </summary>
        /// <param name="source">Stream whose data needs to be written to file.</param>
        /// <param name="filePath">File path where the stream data needs to be written.</param>
        /// <param name="overWrite">Flag indicating if the file needs to be overwritten or appended.</param>
        public static void WriteToFile(Stream source, string filePath, bool overWrite)
        {
            if (source == null)
            {
                throw new LibException("Parameter: source stream cannot be null.");
            }

            if (!source.CanRead)
            {
                throw new LibException("Source stream does not support read operation.");
            }

            if (string.IsNullOrEmpty(filePath))
            {
                throw new LibException("Parameter: filePath cannot be null or empty.");
            }

            FileStream fileStream = null;

            // Create truncates an existing file; Append keeps its content and writes after it.
            if (overWrite)
            {
                fileStream = GetFileStream(filePath, FileMode.Create);
            }
            else
            {
                fileStream = GetFileStream(filePath, FileMode.Append);
            }

            try
            {
                // The source is rewound so the whole stream is written no matter where the caller
                // left it; this needs a seekable source.
                source.Seek(0, SeekOrigin.Begin);
                CopyStream(fileStream, source);
            }
            finally
            {
                // CopyStream has already closed fileStream; closing it again here is harmless and
                // still covers the case where Seek throws first.
                if (fileStream != null)
                {
                    fileStream.Close();
                }
            }
        }

        /// <summary>
        /// This method will write the data to the writer stream.
        /// </summary>
        /// <param name="writer">Stream in which data needs to be written.</param>
        /// <param name="buffer">Byte array which needs to be written to the stream.</param>
        /// <param name="startIndex">Starting position in the buffer from where data needs to be written to stream.</param>
        /// <param name="count">Length til which buffer data needs to be written to the stream.</param>
        public static void WriteToStream(Stream writer, byte[] buffer, int startIndex, int count)
        {
            if (writer == null)
            {
                throw new LibException("Parameter: writer stream cannot be null.");
            }

            if (!writer.CanWrite)
            {
                throw new LibException("Writer stream does not support write operation.");
            }

            if (buffer == null)
            {
                throw new LibException("Parameter: buffer cannot be null.");
            }

            if (startIndex < 0)
            {
                throw new LibException("Parameter: startIndex cannot be less than zero.");
            }

            if (startIndex > buffer.Length)
            {
                throw new LibException("Parameter: startIndex cannot be greater than the buffer size.");
            }

            if (count < 0)
            {
                throw new LibException("Parameter: count cannot be less than zero.");
            }

            // count is checked against the whole buffer, not against buffer.Length minus
            // startIndex, so an overrun can still reach Stream.Write, which throws
            // ArgumentException.
            if (count > buffer.Length)
            {
                throw new LibException("Parameter: count cannot be greater than buffer size.");
            }

            try
            {
                writer.Write(buffer, startIndex, count);
            }
            catch (ObjectDisposedException ex)
            {
                string errorMessage = "Methods were called after the stream was closed.";
                throw new LibException(errorMessage, ex);
            }
            catch (IOException ex)
            {
                string errorMessage = "IO error occured when copying data to the stream.";
                throw new LibException(errorMessage, ex);
            }
        }

        #endregion
    }
}
