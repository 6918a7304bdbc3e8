/*
 * Starts one stub SQL Server process under mono per test run and points the installed settings
 * files at it. Shared creates the instance lazily under a lock and then rewrites the example
 * settings with its address. The constructor finds the most recently built stub executable and
 * starts it with a port, a new temp data folder and the seed script. It then blocks until the
 * process prints a line containing "listening". Stop, hooked to process exit, asks the stub to
 * quit, kills it if needed and deletes its data folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in (stubs/SqlServer) once per test run on a free port with a fresh,
    /// seeded data folder, and installs the example settings files pointing at it, so that
    /// ShoperParams and SQLConnection(ShoperType) reach it. The stand-in stops when the test
    /// process ends and closes its input.
    /// </summary>
    public sealed class SqlServerStandIn
    {
        /// <summary>
        /// These credentials go into every string built by ConnectionString.
        /// </summary>
        public const string User = "sa";
        public const string Password = "Stand1n!Pass";
        /// <summary>
        /// InstallSettings writes the rewritten settings copies into this fixed folder outside the
        /// repository, creating it if missing.
        /// </summary>
        public const string SettingsFolder = "/usr/share/Tally/Shoper9";

        /// <summary>
        /// Sync serialises the first Shared access, so parallel tests start only one process.
        /// </summary>
        private static readonly object Sync = new object();
        private static SqlServerStandIn _shared;

        private readonly Process _process;

        public int Port { get; private set; }
        public string DataFolder { get; private set; }
        public string Server { get { return "127.0.0.1," + Port; } }

        /// <summary>The running stand-in, started and its settings installed on first use.</summary>
        public static SqlServerStandIn Shared
        {
            get
            {
                lock (Sync)
                {
                    if (_shared == null)
                    {
                        _shared = new SqlServerStandIn();
                        // Installing inside the lock means no caller gets the instance before its
                        // settings files exist, and Port is already fixed when they are rewritten.
                        _shared.InstallSettings();
                    }
                    return _shared;
                }
            }
        }

        public static string RepoRoot
        {
            get
            {
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                // Walks up from the test binaries until a folder holds DataTransfer.sln.
                while (!File.Exists(Path.Combine(dir, "DataTransfer.sln")))
                {
                    // BaseDirectory ends in a slash, and GetDirectoryName of "/a/b/" gives "/a/b",
                    // so trimming it first is what makes each step reach the parent.
                    dir = Path.GetDirectoryName(dir.TrimEnd('/'));
                }
                return dir;
            }
        }

        public static int FreePort()
        {
            // Port 0 makes the system choose a free port; stopping the listener releases it for
            // the stub to bind.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public string ConnectionString(string database)
        {
            return "server=" + Server + ";uid=" + User + ";pwd=" + Password + ";database=" + database;
        }

        /// <summary>Starts a further stand-in with a fresh, seeded data folder, on the given port or a free one.</summary>
        public SqlServerStandIn(int port = 0)
        {
            string stub = Path.Combine(RepoRoot, "stubs", "SqlServer");
            // If several builds exist, for example Debug and Release, the one written last is
            // used; First throws when none is found.
            string exe = Directory.GetFiles(Path.Combine(stub, "bin"), "SqlServer.exe", SearchOption.AllDirectories)
                .OrderByDescending(File.GetLastWriteTimeUtc).First();
            // A port of 0 means any free port.
            Port = port == 0 ? FreePort() : port;
            DataFolder = Path.Combine(Path.GetTempPath(), "sqlstandin-" + Guid.NewGuid().ToString("N"));
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\" " + Port + " \"" + DataFolder + "\" \"" + Path.Combine(stub, "seed.sql") + "\"");
            info.UseShellExecute = false;
            // Stdin is redirected so Stop can send "quit", and stdout so the loop below can wait
            // for readiness.
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            _process = Process.Start(info);
            string line;
            // Lines before the ready line are discarded; null means stdout closed before any line
            // contained "listening".
            while ((line = _process.StandardOutput.ReadLine()) != null && !line.Contains("listening"))
            {
            }
            if (line == null)
            {
                throw new InvalidOperationException("The SQL Server stand-in did not start.");
            }
            // The stub is stopped when the test process ends.
            AppDomain.CurrentDomain.ProcessExit += delegate { Stop(); };
        }

        private void InstallSettings()
        {
            Directory.CreateDirectory(SettingsFolder);
            foreach (string source in Directory.GetFiles(Path.Combine(RepoRoot, "stubs", "SqlServer", "settings"), "*.DAT"))
            {
                string target = Path.Combine(SettingsFolder, Path.GetFileName(source));
                // Only the example address is replaced, so the other settings stay as in the
                // example files.
                File.WriteAllText(target, File.ReadAllText(source).Replace("127.0.0.1,14330", Server));
            }
        }

        public void Stop()
        {
            try
            {
                _process.StandardInput.WriteLine("quit");
                _process.StandardInput.Close();
                // Waits up to 5 seconds for a clean exit before killing, so the data folder is no
                // longer in use when it is deleted.
                if (!_process.WaitForExit(5000))
                {
                    _process.Kill();
                }
                Directory.Delete(DataFolder, true);
            }
            catch
            {
            }
        }
    }
}
