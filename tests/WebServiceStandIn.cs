using System;
using System.Diagnostics;
using System.IO;

namespace Tests
{
    /// <summary>
    /// Runs the web-service stand-in (stubs/WebService) on a free port of 127.0.0.1 with a storage
    /// folder under a fresh temp folder, and stops it again (a line on its stdin).
    /// </summary>
    public sealed class WebServiceStandIn : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "webservice-" + Guid.NewGuid().ToString("N"));
        public readonly string Uri;
        private readonly Process _process;

        public WebServiceStandIn()
        {
            Directory.CreateDirectory(Work);
            int port = SqlServerStandIn.FreePort();
            string exe = Path.Combine(SqlServerStandIn.RepoRoot, "stubs", "WebService", "bin", "WebService.exe");
            _process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + port + " \"" + Storage + "\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            });
            Uri = _process.StandardOutput.ReadLine().Replace("listening on ", "");
        }

        public string Storage
        {
            get { return Path.Combine(Root, "storage"); }
        }

        /// <summary>A folder for the client side's files.</summary>
        public string Work
        {
            get { return Path.Combine(Root, "work"); }
        }

        public void Dispose()
        {
            _process.StandardInput.WriteLine();
            if (!_process.WaitForExit(10000))
                _process.Kill();
            Directory.Delete(Root, true);
        }
    }
}
