/*
 * Runs one real local server per test and gives back its port. FTP, SMTP and SMS run as child
 * processes. Start launches each one, then polls with TCP connects until it accepts. HTTP is
 * served in this process by an HttpListener loop on a background thread. Every server takes its
 * port from SqlServerStandIn.FreePort at construction. Dispose closes the listener and kills the
 * process if it is still running.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Tests
{
    /// <summary>
    /// One real local server for the file-transfer tests, on 127.0.0.1 and a free port; Dispose stops it.
    /// FTP is Debian's vsftpd (anonymous, may delete), SMTP is Debian's aiosmtpd (Mailbox handler into a
    /// maildir), SMS is stubs/SmsGateway, HTTP is an HttpListener serving a folder (Basic auth if a user is given).
    /// </summary>
    public sealed class LocalServer : IDisposable
    {
        /// <summary>
        /// The port is picked at construction, before any server starts, so each factory can write
        /// it into the server's configuration or arguments.
        /// </summary>
        public readonly int Port = SqlServerStandIn.FreePort();
        Process _process;
        HttpListener _listener;

        public static LocalServer Ftp(string root, string workDir)
        {
            var s = new LocalServer();
            string conf = Path.Combine(workDir, "vsftpd.conf");
            // background=NO keeps the server in the foreground, so the started process is the
            // server itself and Dispose can kill it.
            File.WriteAllText(conf, "listen=YES\nbackground=NO\nrun_as_launching_user=YES\nseccomp_sandbox=NO\n" +
                "listen_address=127.0.0.1\nlisten_port=" + s.Port + "\nanonymous_enable=YES\nno_anon_password=YES\n" +
                "local_enable=NO\nwrite_enable=YES\nanon_other_write_enable=YES\nanon_root=" + root + "\n");
            return s.Start("vsftpd", conf);
        }

        public static LocalServer Smtp(string maildir)
        {
            // The Mailbox handler delivers into a maildir, which needs its tmp, new and cur
            // folders to exist.
            foreach (string sub in new[] { "tmp", "new", "cur" }) { Directory.CreateDirectory(Path.Combine(maildir, sub)); }
            var s = new LocalServer();
            return s.Start("/usr/bin/python3", "-m aiosmtpd -n -l 127.0.0.1:" + s.Port + " -c aiosmtpd.handlers.Mailbox " + maildir);
        }

        public static LocalServer Sms(string folder)
        {
            var s = new LocalServer();
            return s.Start("python3", Path.Combine(SqlServerStandIn.RepoRoot, "stubs/SmsGateway/sms_gateway.py") + " " + folder + " " + s.Port);
        }

        public static LocalServer Http(string root, string user, string password)
        {
            var s = new LocalServer { _listener = new HttpListener() };
            s._listener.Prefixes.Add("http://127.0.0.1:" + s.Port + "/");
            if (user != null) { s._listener.AuthenticationSchemes = AuthenticationSchemes.Basic; }
            s._listener.Start();
            // The thread is a background thread, so it never keeps the test process alive. It ends
            // when GetContext throws after Dispose closes the listener.
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext c;
                    try { c = s._listener.GetContext(); } catch (Exception) { return; }
                    var id = c.User == null ? null : (HttpListenerBasicIdentity)c.User.Identity;
                    // The unescaped URL path, without its leading slash, is taken relative to
                    // root.
                    string file = Path.Combine(root, Uri.UnescapeDataString(c.Request.Url.AbsolutePath).TrimStart('/'));
                    // When a user is set, a missing or wrong Basic identity gets 401 before any
                    // file lookup.
                    if (user != null && (id == null || id.Name != user || id.Password != password)) { c.Response.StatusCode = 401; }
                    else if (!File.Exists(file)) { c.Response.StatusCode = 404; }
                    else { byte[] data = File.ReadAllBytes(file); c.Response.OutputStream.Write(data, 0, data.Length); }
                    // Closing sends the status or body and frees the connection for the next
                    // request.
                    c.Response.Close();
                }
            }) { IsBackground = true }.Start();
            return s;
        }

        LocalServer Start(string file, string args)
        {
            var info = new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true };
            _process = Process.Start(info);
            // Output and error are read asynchronously and discarded, so the child never blocks on
            // a full pipe.
            _process.ErrorDataReceived += (o, e) => { };
            _process.OutputDataReceived += (o, e) => { };
            _process.BeginErrorReadLine();
            _process.BeginOutputReadLine();
            // Polls every 100 ms, up to 100 times (about 10 seconds), while the process is alive.
            // When the retries run out, the process has exited or another error occurs, the
            // exception reaches the last catch, which disposes the server and rethrows.
            for (int i = 0; ; i++)
            {
                try { using (new TcpClient("127.0.0.1", Port)) { return this; } }
                catch (SocketException) when (i < 100 && !_process.HasExited) { Thread.Sleep(100); }
                catch (Exception) { Dispose(); throw; }
            }
        }

        public void Dispose()
        {
            if (_listener != null) { _listener.Close(); }
            if (_process != null && !_process.HasExited) { _process.Kill(); _process.WaitForExit(); }
        }
    }
}
