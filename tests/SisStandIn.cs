/*
 * Starts Sis.exe under mono as a child process, giving it a free port and a new folder, and waits
 * until its first output line contains listening, disposing and throwing otherwise. Manager
 * returns a SISManager pointed at that process's port, and Sql runs parameterized statements on
 * the shared SQL Server. Dispose asks the process to quit over standard input, kills it after five
 * seconds and deletes the folder; a second call finds the process ended and the folder gone and
 * does nothing more.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using JalvaLor.Lib;

namespace Tests
{
    /// <summary>Runs the SIS stand-in (stubs/Sis) on a free port with its own folder under /tmp.</summary>
    public sealed class SisStandIn : IDisposable
    {
        public readonly int Port;
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "sis-" + Guid.NewGuid().ToString("N"));
        private readonly Process _process;

        public SisStandIn()
        {
            Port = SqlServerStandIn.FreePort();
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sis.exe");
            _process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + Port + " \"" + Folder + "\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            });
            // ReadLine blocks until the child writes its first line; null means its standard
            // output closed without one.
            string line = _process.StandardOutput.ReadLine();
            if (line == null || !line.Contains("listening"))
            {
                Dispose();
                throw new InvalidOperationException("The SIS stand-in did not start: " + line);
            }
        }

        /// <summary>A SISManager as the program makes it, pointed at this stand-in.</summary>
        public SISManager Manager()
        {
            SqlServerStandIn server = SqlServerStandIn.Shared;
            SISManager manager = new SISManager(ShoperType.POS, true);
            // Only the port is replaced; the server address still comes from the parameters
            // SISManager loaded.
            manager.SISSysParams.Port = Port;
            return manager;
        }

        /// <summary>Runs one statement on the SQL Server stand-in, values bound as @p0, @p1 ...</summary>
        public static int Sql(string database, string statement, params object[] values)
        {
            using (SqlConnection connection = new SqlConnection(SqlServerStandIn.Shared.ConnectionString(database)))
            using (SqlCommand command = new SqlCommand(statement, connection))
            {
                // Each value becomes @p0, @p1 and so on by position, typed by AddWithValue from
                // its .NET type.
                for (int i = 0; i < values.Length; i++) command.Parameters.AddWithValue("@p" + i, values[i]);
                connection.Open();
                return command.ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            if (!_process.HasExited)
            {
                _process.StandardInput.WriteLine("quit");
                // After quit the process gets five seconds to end before it is killed.
                if (!_process.WaitForExit(5000)) _process.Kill();
            }
            if (Directory.Exists(Folder)) Directory.Delete(Folder, true);
        }
    }
}
