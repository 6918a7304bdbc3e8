// A stand-in for the SIS integration server, for this project's tests and runs: it is NOT
// the integration server. An HTTP listener on 127.0.0.1 answering the requests that SISManager and
// SisUploader send:
// - an empty POST: the banner text that SISManager.PingSISServer looks for;
// - an upload stream (headers UPLOAD-STREAM: True and FILENAME): the body is saved in its folder;
// - <RULE><UPLOAD> or <RULE><DOWNLOAD>: the job gets a new id, its XML is kept in the folder as
//   <id>.xml and it is queued as WAIT in SISJobList of the security database that the ShoperParams
//   settings name (the one SISManager reads). Nothing works the queue off: a test or a user moves
//   a job on by changing its Status;
// - <RULE><COMMAND> for jobs it keeps: UPDATE replaces the kept XML with the command's DATA;
// - <RULE><LISTDIRECTORY>: the names of the files in its folder that match each PATTERN;
// - <RULE><WEBEXTENSION>: calls the web service at SERVICEURI through ShoperSync.WebExtensionHandler
//   (with its built-in credentials) and returns the result.
// Errors are answered as <RESPONSE><STATUS>ERROR</STATUS><ERROR><DESCRIPTION>..</DESCRIPTION></ERROR>
// <MESSAGE>..</MESSAGE></RESPONSE>, the two places its callers read.
//
//   MONO_IOMAP=all mono Sis.exe [port=9526] [folder=./sis-data] [POS|HO]
//
// Stops on a "quit" line on stdin, or at EOF when stdin is a pipe.
using System;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using JalvaLor.Lib;
using Mono.Unix.Native;
using ShoperSync;

namespace SisStandIn
{
    static class Program
    {
        static string folder;
        static ShoperType shoperType = ShoperType.POS;

        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 9526;
            folder = Directory.CreateDirectory(args.Length > 1 ? args[1] : "sis-data").FullName;
            if (args.Length > 2) shoperType = (ShoperType)Enum.Parse(typeof(ShoperType), args[2], true);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("SIS stand-in listening on 127.0.0.1:" + port + ", folder " + folder);
            new Thread(Stdin) { IsBackground = true }.Start();
            while (true) Answer(listener.GetContext());
        }

        static void Stdin()
        {
            bool pipe = Syscall.fstat(0, out Stat st) == 0 && (st.st_mode & FilePermissions.S_IFMT) == FilePermissions.S_IFIFO;
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit") { }
            if (line == null && !pipe) return; // /dev/null or a terminal: keep serving
            Console.WriteLine("SIS stand-in stopping");
            Environment.Exit(0);
        }

        static void Answer(HttpListenerContext context)
        {
            string reply;
            try
            {
                MemoryStream body = new MemoryStream();
                context.Request.InputStream.CopyTo(body);
                if (context.Request.Headers["UPLOAD-STREAM"] == "True")
                {
                    File.WriteAllBytes(Path.Combine(folder, Path.GetFileName(context.Request.Headers["FILENAME"])), body.ToArray());
                    reply = Success("");
                }
                else if (body.Length == 0)
                {
                    reply = "Shoper Integration Server (SIS) stand-in is running.";
                }
                else
                {
                    reply = Rule(Encoding.UTF8.GetString(body.ToArray()));
                }
            }
            catch (Exception ex)
            {
                string message = Escape(ex.Message);
                reply = "<RESPONSE><STATUS>ERROR</STATUS><ERROR><DESCRIPTION>" + message + "</DESCRIPTION></ERROR><MESSAGE>" + message + "</MESSAGE></RESPONSE>";
            }
            byte[] bytes = Encoding.UTF8.GetBytes(reply);
            context.Response.ContentType = "text/xml";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        static string Rule(string xml)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(xml);
            XmlNode rule = document.SelectSingleNode("/RULE/*");
            switch (rule == null ? null : rule.Name)
            {
                case "UPLOAD":
                case "DOWNLOAD":
                    string jobId = Guid.NewGuid().ToString("N").ToUpper();
                    using (SqlConnection connection = new SqlConnection(new SQLConnection(shoperType).Connection.ConnectionString))
                    using (SqlCommand command = new SqlCommand("INSERT INTO SISJobList (JobId, JobName, Status) VALUES (@JobId, @JobName, 'WAIT')", connection))
                    {
                        command.Parameters.AddWithValue("@JobId", jobId);
                        command.Parameters.AddWithValue("@JobName", (object)Text(rule, "NAME") ?? DBNull.Value);
                        connection.Open();
                        command.ExecuteNonQuery();
                    }
                    File.WriteAllText(JobFile(jobId), xml);
                    return Success("<" + rule.Name + "><JOBID>" + jobId + "</JOBID></" + rule.Name + ">");

                case "COMMAND":
                    if (Text(rule, "NAME") != "UPDATE") throw new Exception("Unknown command: " + Text(rule, "NAME"));
                    XmlNodeList ids = rule.SelectNodes("QUERY/ELEMENT[IDENTIFIER='JOBID']/VALUE");
                    foreach (XmlNode id in ids)
                    {
                        if (!File.Exists(JobFile(id.InnerText))) throw new Exception("Job '" + id.InnerText + "' does not exist.");
                    }
                    string data = Text(rule, "DATA");
                    if (data != null)
                    {
                        foreach (XmlNode id in ids) File.WriteAllText(JobFile(id.InnerText), data);
                    }
                    return Success("");

                case "LISTDIRECTORY":
                    StringBuilder names = new StringBuilder();
                    foreach (XmlNode pattern in rule.SelectNodes("PATTERN.LIST/PATTERN"))
                    {
                        foreach (string file in Directory.GetFiles(folder, pattern.InnerText)) names.Append("<FILENAME>" + Escape(Path.GetFileName(file)) + "</FILENAME>");
                    }
                    return Success("<LISTDIRECTORY><FILENAME.LIST>" + names + "</FILENAME.LIST></LISTDIRECTORY>");

                case "WEBEXTENSION":
                    string result = new WebExtensionHandler(Text(rule, "SETTING/SERVICEURI"), null, null).ExecuteExtension(
                        Text(rule, "REQUESTDATA/COMPANYCODE"), Text(rule, "REQUESTDATA/PROGRAMID"), Text(rule, "REQUESTDATA/PARAMETER"));
                    return Success("<WEBEXTENSION>" + Escape(result) + "</WEBEXTENSION>");
            }
            throw new Exception("Unknown request: " + (rule == null ? document.DocumentElement.Name : rule.Name));
        }

        static string Text(XmlNode node, string path)
        {
            XmlNode found = node.SelectSingleNode(path);
            return found == null ? null : found.InnerText;
        }

        static string JobFile(string jobId)
        {
            return Path.Combine(folder, Path.GetFileName(jobId) + ".xml");
        }

        static string Escape(string text)
        {
            return text == null ? null : text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
        }

        static string Success(string content)
        {
            return "<RESPONSE><STATUS>SUCCESS</STATUS>" + content + "</RESPONSE>";
        }
    }
}
