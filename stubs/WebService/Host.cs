// A stand-in for the sync and report web service (IntegrationService) for this project's tests and
// runs: this console program hosts Service.asmx with System.Web's ApplicationHost behind an
// HttpListener on 127.0.0.1. Usage: mono bin/WebService.exe <port> <storage folder>
// It stops on a line (or end of input) on stdin, or on a request to /stop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace WebServiceStandIn
{
    /// <summary>
    /// Hosts the ASP.NET site in its own application domain and feeds it requests from an
    /// HttpListener on 127.0.0.1. Main creates the storage folder and stores its path as app-domain
    /// data before accepting connections, then hands each connection to the thread pool. Serve
    /// flattens the headers into name/value pairs and buffers the body, and Host.Process replays
    /// them through a Request worker request, blocking until EndOfRequest signals Done before
    /// returning the captured status, content type and output.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            string site = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'));
            Host host = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", site);
            host.SetStorage(Path.GetFullPath(args[1]));
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            new Thread(() => { Console.ReadLine(); listener.Close(); }) { IsBackground = true }.Start();
            Console.WriteLine("listening on http://127.0.0.1:" + args[0] + "/Service.asmx");
            while (true)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { break; }
                if (context.Request.Url.AbsolutePath == "/stop")
                {
                    context.Response.Close();
                    listener.Close();
                    break;
                }
                ThreadPool.QueueUserWorkItem(_ => Serve(host, context));
            }
        }

        private static void Serve(Host host, HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            List<string> headers = new List<string>();
            foreach (string name in request.Headers.AllKeys)
            {
                headers.Add(name);
                headers.Add(request.Headers[name]);
            }
            MemoryStream body = new MemoryStream();
            request.InputStream.CopyTo(body);
            int status;
            string contentType;
            byte[] output = host.Process(request.HttpMethod, request.Url.AbsolutePath, request.Url.Query.TrimStart('?'),
                headers.ToArray(), body.ToArray(), out status, out contentType);
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = output.Length;
            context.Response.OutputStream.Write(output, 0, output.Length);
            context.Response.Close();
        }
    }

    /// <summary>Runs one request through ASP.NET inside the site's application domain.</summary>
    public class Host : MarshalByRefObject
    {
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public void SetStorage(string storage)
        {
            Directory.CreateDirectory(storage);
            AppDomain.CurrentDomain.SetData("storage", storage);
        }

        public byte[] Process(string verb, string path, string query, string[] headers, byte[] body, out int status, out string contentType)
        {
            Request request = new Request(verb, path, query, headers, body);
            HttpRuntime.ProcessRequest(request);
            request.Done.WaitOne();
            status = request.Status;
            contentType = request.ContentType;
            return request.Output.ToArray();
        }
    }

    internal class Request : SimpleWorkerRequest
    {
        private readonly string _verb;
        private readonly string[] _headers;
        private readonly byte[] _body;
        internal readonly MemoryStream Output = new MemoryStream();
        internal readonly ManualResetEvent Done = new ManualResetEvent(false);
        internal int Status = 200;
        internal string ContentType;

        internal Request(string verb, string path, string query, string[] headers, byte[] body)
            : base(path.TrimStart('/'), query, TextWriter.Null)
        {
            _verb = verb;
            _headers = headers;
            _body = body;
        }

        public override string GetHttpVerbName() { return _verb; }
        public override string GetKnownRequestHeader(int index) { return GetUnknownRequestHeader(GetKnownRequestHeaderName(index)); }
        public override byte[] GetPreloadedEntityBody() { return _body; }
        public override bool IsEntireEntityBodyIsPreloaded() { return true; }
        public override void SendStatus(int statusCode, string statusDescription) { Status = statusCode; }
        public override void SendResponseFromMemory(byte[] data, int length) { Output.Write(data, 0, length); }
        public override void EndOfRequest() { Done.Set(); }

        public override string GetUnknownRequestHeader(string name)
        {
            for (int i = 0; i < _headers.Length; i += 2)
            {
                if (string.Equals(_headers[i], name, StringComparison.OrdinalIgnoreCase))
                    return _headers[i + 1];
            }
            return null;
        }

        public override string[][] GetUnknownRequestHeaders()
        {
            List<string[]> list = new List<string[]>();
            for (int i = 0; i < _headers.Length; i += 2)
            {
                if (GetKnownRequestHeaderIndex(_headers[i]) < 0)
                    list.Add(new[] { _headers[i], _headers[i + 1] });
            }
            return list.ToArray();
        }

        public override void SendKnownResponseHeader(int index, string value)
        {
            if (index == HeaderContentType)
                ContentType = value;
        }
    }
}
