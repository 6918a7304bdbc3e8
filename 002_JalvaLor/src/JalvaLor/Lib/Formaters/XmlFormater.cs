/*
 * Converts data to XML in two ways. FlatExportXml writes every record of an open SqlDataReader
 * into a StringXmlDocument as a root node holding one ROW node per record and a closing ROWCOUNT,
 * formatting numbers with the invariant culture. TransformXml applies an XSLT file to an XML
 * stream, writes the result to a temporary file in the working directory, reads that file back
 * into a StringAdapter and deletes it. Each load, resolve or transform error it catches is
 * rethrown as a LibException whose message names the likely cause.
 */
using System;
using System.Text;
using System.IO;
using System.Data;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Globalization;

using System.Data.SqlClient;
namespace JalvaLor.Lib.Formaters
{
    public class XmlFormater
    {

        #region Flat Shoper Object XML: ExportXml

        /// <summary>
        /// Function: Export Shoper Object XML Document
        /// </summary>
        public void FlatExportXml(StringXmlDocument xmlDocument, SqlDataReader reader, string rootName)
        {
            // When the reader has no rows nothing is written, not even the root node; otherwise
            // the reader is read to its end.
            if (reader == null)
            {
                throw new LibException("Parameter : reader cannot be null.");
            }

            if (xmlDocument == null)
            {
                xmlDocument = new StringXmlDocument();
            }

            // A null or empty root name falls back to "TABLE".
            if (string.IsNullOrEmpty(rootName))
            {
                rootName = "TABLE";
            }

            int count = 0;
            if (reader.HasRows)
            {
                xmlDocument.OpenNode(rootName);

                // Row i of the schema table describes field i of the reader, so ColumnName and
                // DataType are looked up by the same ordinal that GetValue uses.
                DataTable schemaTable = reader.GetSchemaTable();
                while (reader.Read())
                {
                    xmlDocument.OpenNode("ROW");
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        // Spaces are removed here and the name is upper-cased when the node is
                        // written, e.g. column "Order Date" becomes node ORDERDATE.
                        string nodeName = schemaTable.Rows[i]["ColumnName"].ToString().Replace(" ", "");
                        string nodeValue = string.Empty;
                        // DBNull and empty strings both give empty text, so they skip the type
                        // formatting and are written as empty nodes.
                        if (!string.IsNullOrEmpty(reader.GetValue(i).ToString()))
                        {
                            switch (schemaTable.Rows[i]["DataType"].ToString())
                            {
                                case "System.Int32":
                                case "System.Int64":
                                case "System.Byte":
                                case "System.Int16":
                                case "System.UInt16":
                                case "System.UInt32":
                                case "System.UInt64":
                                    // Integer columns go through decimal so every width, including
                                    // UInt64, fits; "F0" with the invariant culture gives plain
                                    // digits with no group separators, e.g. 1234567 stays
                                    // "1234567".
                                    decimal integerValue = decimal.Parse(reader.GetValue(i).ToString());
                                    nodeValue = integerValue.ToString("F0", CultureInfo.InvariantCulture);
                                    break;
                                case "System.Double":
                                case "System.Decimal":
                                case "System.Single":
                                    // Floating and decimal columns are written via double with two
                                    // fixed decimals, e.g. 3.14159 becomes "3.14" and 5 becomes
                                    // "5.00"; a Decimal with more significant digits than a double
                                    // holds loses them.
                                    double numericValue = double.Parse(reader.GetValue(i).ToString());
                                    nodeValue = numericValue.ToString("F", CultureInfo.InvariantCulture);
                                    break;
                                case "System.DateTime":
                                    DateTime dateValue = DateTime.Parse(reader.GetValue(i).ToString());
                                    // Dates are written in the current culture's default date-time
                                    // format, so this text depends on the machine's culture
                                    // settings.
                                    nodeValue = dateValue.ToString();
                                    break;
                                default:
                                    // Only columns that are neither numeric nor dates pass through
                                    // XmlProcessor.XmlSpecial before becoming node content.
                                    nodeValue = XmlProcessor.XmlSpecial(reader.GetValue(i).ToString());
                                    break;
                            }
                        }
                        else
                        {
                            nodeValue = reader.GetValue(i).ToString();
                        }
                        xmlDocument.CreateSingleNode(nodeName.ToUpper(), nodeValue);
                    }
                    xmlDocument.CloseNode();
                    count++;
                }

                // ROWCOUNT sits inside the root after the last ROW; three records give three ROW
                // nodes and ROWCOUNT 3.
                xmlDocument.CreateSingleNode("ROWCOUNT", count);

                xmlDocument.CloseNode();
            }
        }

        #endregion

        /// <summary>
        /// Function: Convert xmlDocument to target xml based on xslt considering referencing and Uri.
        /// </summary>
        public StringAdapter TransformXml(Stream inputStream, string xsltFile)
        {
            if (inputStream == null)
            {
                throw new LibException("Parameter: inputStream cannot be null.");
            }

            if (string.IsNullOrEmpty(xsltFile))
            {
                throw new LibException("Parameter: xsltFile cannot be null or empty.");
            }

            XmlWriter writer = null;
            XmlReader reader = null;

            // The temporary file is "./Temp" followed by a new GUID, relative to the current
            // working directory, and the finally block deletes it whether the transform succeeds
            // or fails.
            string outputXmlPath = "./Temp" + LibFunction.CreateGUID();
            StringAdapter xmlString = new StringAdapter();

            try
            {
                try
                {

                    // Create the compiled transform.
                    XslCompiledTransform xsltRule = new XslCompiledTransform();
                    xsltRule.Load(xsltFile);

                    // Create the target Stream.
                    XmlWriterSettings writerSettings = new XmlWriterSettings();
                    writerSettings.Indent = true;
                    // Transform output is written indented and ASCII-encoded.
                    writerSettings.Encoding = Encoding.ASCII;
                    writer = XmlWriter.Create(outputXmlPath, writerSettings);

                    // The input stream is rewound to position 0 before reading, so it must support
                    // seeking; a caller's earlier reads do not shift where the transform starts.
                    inputStream.Seek(0, SeekOrigin.Begin);
                    reader = XmlReader.Create(inputStream);
                    // Execute the transform and output the results to the file.
                    xsltRule.Transform(reader, writer);

                    // Closing the writer flushes the transformed output to disk and releases the
                    // file before it is opened for reading below.
                    writer.Close();

                    #region Read xml to memory

                    FileStream fileStream = new FileStream(outputXmlPath, FileMode.Open);
                    Byte[] buffer = new Byte[LibConstant.DEFAULTBUFFERSIZE];
                    int cBytes = 0;
                    while ((cBytes = fileStream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        // After a short read the buffer is replaced by an array holding only the
                        // bytes read, so Append never receives stale bytes from an earlier read;
                        // any later reads then use that smaller buffer.
                        if (cBytes < buffer.Length)
                        {
                            byte[] temp = new byte[cBytes];
                            Array.Copy(buffer, temp, cBytes);
                            buffer = temp;
                        }
                        xmlString.Append(buffer);
                    }
                    fileStream.Close();

                    #endregion

                    // The finally block still runs after this return, closing the reader and
                    // deleting the temporary file once its contents are in memory.
                    return xmlString;
                }
                catch (XmlException ex)
                {
                    string message = "There was a parsing error on loading the style sheet - " + xsltFile
                        + " or File already exists.";
                    throw new LibException(message, ex);
                }
                catch (System.Net.WebException ex)
                {
                    string message = "The stylesheetUri value present in " + xsltFile
                        + " style sheet cannot be resolved.";
                    throw new LibException(message, ex);
                }
                catch (DirectoryNotFoundException ex)
                {
                    string message = "The stylesheetUri value includes a filename or directory that cannot be found.";
                    throw new LibException(message, ex);
                }
                catch (FileNotFoundException ex)
                {
                    string message = "The style sheet cannot be found - " + xsltFile
                        + " or some reference in style sheet cannot be found.";
                    throw new LibException(message, ex);
                }
                catch (UriFormatException ex)
                {
                    string message = "The style sheetUri contains invalid URI.";
                    throw new LibException(message, ex);
                }
                catch (XsltException ex)
                {
                    string message = "The style sheet " + xsltFile
                        + " contains an error or there was an error executing the XSLT transform.";
                    throw new LibException(message, ex);
                }
                catch (System.Security.SecurityException ex)
                {
                    string message = "The XmlReader does not have sufficient permissions to access the location of the XML data.";
                    throw new LibException(message, ex);
                }

            }
            finally
            {
                // The writer is still open here when an exception was thrown before the explicit
                // close above.
                if (writer != null)
                {
                    writer.Close();
                }

                if (reader != null)
                {
                    reader.Close();
                }
                File.Delete(outputXmlPath);
            }

        }

    } // class

} // namespace
