/*
 * Tests the library's utility classes: MenuParams launch-line parsing, ShoperParams settings,
 * IOFunction file helpers, LogWriter rollover, LibFunction helpers, DateConversion and Reflector.
 * MenuParams and ShoperParams are exercised in a separate process. Program writes a one-line Main
 * and compiles it with mcs against the library assembly. Run then starts it with MONO_PATH set to
 * the library's folder and returns its standard output. Each test instance gets its own temp
 * folder, created in the constructor and deleted with its contents in Dispose, so per-test
 * instances never share files.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using JalvaLor.Lib;
using JalvaLor.Lib.Cryptography;
using Xunit;

namespace Tests
{
    public class LibraryUtilityTests : IDisposable
    {
        /// <summary>
        /// A GUID in N format (32 hex digits, no dashes) makes the folder name unique per instance.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "util-" + Guid.NewGuid().ToString("N"));

        public LibraryUtilityTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        /// <summary>Compiles a small caller of the library with mcs, as a program of its own.</summary>
        string Program(string name, string main)
        {
            string src = Path.Combine(_dir, name + ".cs"), exe = Path.Combine(_dir, name + ".exe");
            // The caller's text is pasted as the body of Main in class P, so it must be C#
            // statements, and JalvaLor.Lib types can be used unqualified.
            File.WriteAllText(src, "using JalvaLor.Lib; class P { static void Main() { " + main + " } }");
            // Run checks the exit code of mcs, so a compile error fails the test here instead of
            // when the program is started.
            Run("mcs", "-r:" + typeof(MenuParams).Assembly.Location + " -out:" + exe + " " + src);
            return exe;
        }

        static string Run(string file, string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            // The exe is written to the temp folder, not beside the library, so the runtime needs
            // this path to load the library assembly.
            info.EnvironmentVariables["MONO_PATH"] = Path.GetDirectoryName(typeof(MenuParams).Assembly.Location);
            using (Process process = Process.Start(info))
            {
                // Output is read to the end before waiting, so a child that fills the pipe cannot
                // block while the parent waits for it to exit.
                string output = process.StandardOutput.ReadToEnd();
                // The test fails if the child runs past 30 seconds or exits nonzero. Output is
                // returned only on success.
                Assert.True(process.WaitForExit(30000));
                Assert.Equal(0, process.ExitCode);
                return output;
            }
        }

        /// <summary>Starts a program that builds MenuParams from its own launch line.</summary>
        string Launch(string line)
        {
            // The fields are joined with '|', so an empty field shows as two adjacent bars. The
            // launch line is passed as the program's arguments after the exe path, and CommandLine
            // echoes it back with a leading space.
            return Run("mono", Program("Launcher", "var m = new MenuParams(); System.Console.Write(string.Join(\"|\", m.UserID, m.SessionId, "
                + "m.UserPassword, m.CompanyCode, m.CompanyName, m.PgmOption, m.ShoperType, m.Schema, m.ApplicationDbName, m.SecurityDbName, "
                + "m.ApplicationDbConnectionString, m.SecurityDbConnectionString, m.CommandLine));") + " " + line);
        }

        [Fact]
        public void ProgramStartedWithTheLaunchLineGetsUserCompanyDatabasesAndConnectionStrings()
        {
            // The user field carries the session id after ';'. Each '#' splits a paired value into
            // its application and security halves, and the server, user and password pairs line up
            // in the same order in the two connection strings.
            string line = "ADMIN;S1,upw,C01,Acme,APP#SEC,/d#/d,pw1#pw2,5,SQLOLEDB#SQLOLEDB,VSPSQL2K#VSPSQL2K,srv1#srv2,sa#sb,/share,/in,/out,^PRD:1^,~SCHEMA:dbo~";
            // The SQL Server provider fields give ShoperType SQLServer, the ~SCHEMA:...~ token
            // gives Schema dbo, and each connection string ends with Application Name=ShoperLib.
            Assert.Equal("ADMIN|S1|upw|C01|Acme|5|SQLServer|dbo|APP|SEC"
                + "|Data Source=srv1;Initial Catalog=APP;User ID=sa;Password=pw1;Application Name=ShoperLib"
                + "|Data Source=srv2;Initial Catalog=SEC;User ID=sb;Password=pw2;Application Name=ShoperLib| " + line,
                Launch(line));
        }

        /// <summary>
        /// With the Jet provider, the database path is folder and name joined by a backslash, and
        /// the schema stays empty. The defaults appear as PgmOption -1 and ShoperType None, with
        /// every other field empty.
        /// </summary>
        [Theory]
        [InlineData("ADMIN,upw,C01,Acme,APP,/d,pw1,5,Microsoft.Jet.OLEDB.4.0,MDB,srv1,sa,/share,/in,/out,^PRD:2^",
            "ADMIN||upw|C01|Acme|5|Access||/d\\APP||Provider=Microsoft.Jet.OLEDB.4.0;Data Source=/d\\APP;Jet OLEDB:Database Password=pw1;||")]
        [InlineData("ADMIN,upw,C01,Acme,APP,/d,pw1,5,SQLOLEDB,VSPSQL2K,srv1,sa,/share,/in,/out,^WINDOWSAUTH:YYYYY^",
            "ADMIN||upw|C01|Acme|5|None||APP||Data Source=srv1;Initial Catalog=APP;Integrated Security=True;Application Name=ShoperLib||")]
        [InlineData("ADMIN,upw,C01", "|||||-1|None||||||")]
        [InlineData("", "|||||-1|None||||||")]
        public void LaunchLineFieldsFollowTheirRules(string line, string expected)
        {
            // Access databases get a path and an OLE DB string, WINDOWSAUTH gives integrated
            // security, and fewer than 15 fields or none leave the defaults.
            Assert.Equal(expected + (line == "" ? "" : " " + line), Launch(line));
        }

        /// <summary>
        /// A launch line too long for the command line comes in a reference file named after the
        /// program (TR + its 3rd to 8th characters); one marked as a test holds it as plain text.
        /// </summary>
        [Fact]
        public void AReferenceFileMarkedAsATestGivesItsLaunchLine()
        {
            // The compiled program is named Launcher, and its 3rd to 8th characters are uncher,
            // hence TRuncher.TMP in the common application data folder.
            string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Tally", "Shoper9", "TRuncher.TMP");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // Everything after the leading test marker is the launch line itself, here one asking
            // for Windows authentication.
            File.WriteAllText(file, " /VATESTINGADMIN,upw,C01,Acme,APP,/d,pw1,5,SQLOLEDB,VSPSQL2K,srv1,sa,/share,/in,/out,^WINDOWSAUTH:YYYYY^");
            try
            {
                // Only the prefix is compared, which leaves the trailing CommandLine field out of
                // the check.
                Assert.StartsWith("ADMIN||upw|C01|Acme|5|None||APP||Data Source=srv1;Initial Catalog=APP;Integrated Security=True;Application Name=ShoperLib||",
                    Launch("%^%REFERENCEFILE"));
            }
            finally
            {
                // The path is fixed and shared, so it is removed in finally, and a failing
                // assertion cannot leave it behind for another run.
                File.Delete(file);
            }
        }

        /// <summary>
        /// The settings file sits at a fixed place under /usr/share that other tests use, so the
        /// caller runs in a mount namespace of its own (root) where /usr/share is overlaid by an
        /// empty tmpfs layer: the file it writes never reaches the real folder. The same file, of a
        /// Combo setup (3), is the POS settings file too.
        /// </summary>
        [Fact]
        public void SettingsUpdatedByShoperParamsReadBackInANewShoperParams()
        {
            // Keys are upper case and lines end in CRLF. The password is stored encrypted with
            // ShoperType3Algorithm and expected back decrypted. The app path mixes a doubled slash
            // and backslashes, which ShoperAppPath must normalize.
            File.WriteAllText(Path.Combine(_dir, "ShoperHOSystem.DAT"), "SERVERID=srv1\r\nUSER-INF2=sa\r\nPASSWORD="
                + ShoperType3Algorithm.Encrypt("Secr3t") + "\r\nSHOPERAPPPATH=/opt//shoper\\app\\\r\nSETUPTYPE=3\r\nOLD-SERVERID=srv0\r\n");
            // The first Update changes SERVERID although the key is given in lower case. The
            // second writes VASEC-DB, which is absent from the file, and it then reads back as
            // SecurityDBName. A second ShoperParams rereads the file. The last value shows
            // OLD-SERVERID survived, so updating SERVERID did not match the longer key ending in
            // it.
            string exe = Program("Settings", "ShoperParams s = new ShoperParams(ShoperType.HO); System.Console.Write(s.Update(\"serverid\", \"srv2\", false) + \"|\" "
                + "+ s.Update(\"VASEC-DB\", \"SecDb\", true)); s = new ShoperParams(ShoperType.HO); System.Console.Write(string.Join(\"|\", \"\", "
                + "s.SQLServerName, s.SQLUserName, s.SQLPassword, s.SecurityDBName, s.ShoperAppPath, s.SetupType, ShoperParams.IsPosInstalled, System.IO.File.ReadAllText("
                + "System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + \"/Tally/Shoper9/ShoperHOSystem.DAT\").Contains(\"OLD-SERVERID=srv0\")));");
            string layer = Path.Combine(_dir, "layer"), settings = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Tally", "Shoper9");
            Directory.CreateDirectory(layer);
            // Inside the new mount namespace, a tmpfs holds the overlay's upper and work folders,
            // and the overlay covers /usr/share. The settings folder is created and the file
            // copied in as both the HO and POS settings file. exec then replaces the shell with
            // mono, so the program's output and exit code are what Run checks. The copied POS file
            // makes IsPosInstalled True. The path /opt//shoper\app\ becomes /opt/shoper/app.
            Assert.Equal("True|True|srv2|sa|Secr3t|SecDb|/opt/shoper/app|3|True|True", Run("unshare", "-m sh -c 'mount -t tmpfs none " + layer
                + " && mkdir " + layer + "/u " + layer + "/w && mount -t overlay overlay -o lowerdir=/usr/share,upperdir=" + layer + "/u,workdir=" + layer + "/w /usr/share"
                + " && mkdir -p " + settings + " && cp " + _dir + "/ShoperHOSystem.DAT " + settings + " && cp " + _dir + "/ShoperHOSystem.DAT " + settings
                + "/ShoperPOSSystem.DAT && exec mono " + exe + "'"));
        }

        [Fact]
        public void FilesAndFoldersAreCreatedWrittenReadMovedAndDeleted()
        {
            string root = Path.Combine(_dir, "io"), dir = Path.Combine(root, "a", "b"), file = Path.Combine(dir, "x.txt"), moved = Path.Combine(root, "y.txt");
            IOFunction.DirectoryCreate(dir);
            // With true the file is written fresh; the later call with false appends, as the
            // three-line read shows.
            IOFunction.WriteAllLines(file, true, new[] { "one", "two" });
            Assert.Equal(new[] { "one", "two" }, IOFunction.ReadAllLines(file, false));
            // Each line is followed by a two-byte CRLF, so 3+2+3+2 = 10 bytes. Appending "3"
            // brings it to 10+1+2 = 13.
            Assert.Equal(10, IOFunction.FileGetLength(file));
            IOFunction.WriteAllLines(file, false, new[] { "3" });
            Assert.Equal(new[] { "one", "two", "3" }, IOFunction.ReadAllLines(file, false));
            // An immutable file is read-only even for root.
            Run("chattr", "+i " + file);
            try
            {
                // Reading and measuring still work on the immutable file, so both open it for
                // reading only.
                Assert.Equal(new[] { "one", "two", "3" }, IOFunction.ReadAllLines(file, false));
                Assert.Equal(13, IOFunction.FileGetLength(file));
            }
            finally
            {
                // The flag is cleared in finally, or Dispose could not delete the temp folder.
                Run("chattr", "-i " + file);
            }

            IOFunction.FileMove(file, moved);
            Assert.Equal(new[] { false, true }, new[] { IOFunction.FileExists(file), IOFunction.FileExists(moved) });
            IOFunction.FileDelete(moved);
            // Deleting a also removes b and its contents, so DirectoryDelete is recursive.
            IOFunction.DirectoryDelete(Path.Combine(root, "a"));
            Assert.Empty(Directory.GetFileSystemEntries(root));
            IOFunction.DirectoryDelete(root);
            Assert.False(Directory.Exists(root));
        }

        /// <summary>
        /// Without crossOS, only CRLF ends a line, so a lone LF stays inside a line and the
        /// trailing CRLF adds no empty last line. With crossOS, CR, LF and CRLF all end lines, and
        /// no empty lines appear in the result.
        /// </summary>
        [Theory]
        [InlineData("a\r\nb\nc\r\n", false, new[] { "a", "b\nc" })]
        [InlineData("a\r\nb\nc\rd\n\re\r\n\r\nf", true, new[] { "a", "b", "c", "d", "e", "f" })]
        public void LinesSplitOnCrLfOnlyUnlessCrossOsReadingIsAsked(string text, bool crossOS, string[] expected)
        {
            string file = Path.Combine(_dir, "lines.txt");
            File.WriteAllText(file, text);
            Assert.Equal(expected, IOFunction.ReadAllLines(file, crossOS));
        }

        /// <summary>
        /// Later copies of a line are removed and the first is kept in place, and the return value
        /// tells whether the file changed. In the first case the second a and b go, but both empty
        /// lines stay, because empty lines are exempt from duplicate removal unless removeEmpty is
        /// set. LF endings are kept.
        /// </summary>
        [Theory]
        [InlineData("a\nb\na\n\n\nb\nc\n", false, true, "a\nb\n\n\nc\n")]
        [InlineData("a\nb\na\n\n\nb\nc\n", true, true, "a\nb\nc\n")]
        [InlineData("a\nb\n", false, false, "a\nb\n")]
        public void RemoveDuplicateLinesKeepsTheFirstOfEachLine(string text, bool removeEmpty, bool changed, string expected)
        {
            string file = Path.Combine(_dir, "dup.txt");
            File.WriteAllText(file, text);
            Assert.Equal(changed, IOFunction.RemoveDuplicateLines(file, removeEmpty));
            Assert.Equal(expected, File.ReadAllText(file));
        }

        [Theory]
        [InlineData("/srv//a\\b\\", "/srv/a/b")]
        [InlineData("", "")]
        public void ResolvePathCollapsesSeparatorsUnderMonoIomap(string path, string expected)
        {
            // The test run must set MONO_IOMAP to all. Otherwise this assertion fails rather than
            // the test silently checking another mode.
            Assert.Equal("all", Environment.GetEnvironmentVariable("MONO_IOMAP"));
            Assert.Equal(expected, IOFunction.ResolvePath(path));
        }

        [Fact]
        public void FileErrorsComeBackAsLibException()
        {
            string file = Path.Combine(_dir, "f.txt"), other = Path.Combine(_dir, "g.txt");
            File.WriteAllText(file, "keep");
            File.WriteAllText(other, "");
            // With false, an existing file is left as it is. With true, as called later, it is
            // emptied to 0 bytes.
            IOFunction.FileCreate(file, false);
            Assert.Equal("keep", File.ReadAllText(file));
            // Moving onto an existing file fails instead of overwriting it.
            Assert.Throws<LibException>(() => IOFunction.FileMove(file, other));
            Assert.Throws<LibException>(() => IOFunction.ReadAllLines(Path.Combine(_dir, "none"), false));
            Assert.Throws<LibException>(() => IOFunction.DirectoryCreate(""));
            Assert.Throws<LibException>(() => IOFunction.ResolveNetworkPath(null));
            // A path that starts with two backslashes comes back unchanged.
            Assert.Equal("\\\\host\\share\\x", IOFunction.ResolveNetworkPath("\\\\host\\share\\x"));
            IOFunction.FileCreate(file, true);
            Assert.Equal(0, IOFunction.FileGetLength(file));
        }

        [Fact]
        public void LogLinesGoToTheNamedFileAndRollOverToBakPastTheLimit()
        {
            string dir = Path.Combine(_dir, "log"), log = Path.Combine(dir, "app.log"), bak = Path.Combine(dir, "app.bak");
            // LogWriter keeps static state, so the current file name and size limit are saved and
            // restored in finally. Close is called first to release any log file already open.
            string name = LogWriter.FileName;
            long size = LogWriter.TruncateLogSize;
            LogWriter.Close();
            try
            {
                LogWriter.FileName = log;
                LogWriter.TruncateLogSize = 1;
                LogWriter.WriteLine("first");
                LogWriter.Close();
                // The 1 MiB appended to the closed log pushes it over the limit of 1. The next
                // WriteLine then moves the old content to app.bak and starts app.log afresh.
                File.AppendAllText(log, new string('x', 1024 * 1024));
                LogWriter.WriteLine("second");
                LogWriter.Close();

                Assert.Contains(" : first", File.ReadAllText(bak));
                // Lines have the form prefix " : " text and end with LF alone.
                Assert.Contains(" : second\n", File.ReadAllText(log));
                Assert.DoesNotContain("first", File.ReadAllText(log));
            }
            finally
            {
                LogWriter.Close();
                LogWriter.FileName = name;
                LogWriter.TruncateLogSize = size;
            }
        }

        [Fact]
        public void LibraryFunctionsGiveIdsTempTablesLiteralsMailChecksAndPortStatus()
        {
            // A thousand calls give a thousand distinct ids.
            Assert.Equal(1000, Enumerable.Range(0, 1000).Select(i => LibFunction.CreateUniqueId()).Distinct().Count());
            // Global temp tables get "##" and local ones "#", followed by the prefix and 12
            // lowercase hex digits.
            Assert.Matches("^##Tmp[0-9a-f]{12}$", LibFunction.CreateTempTableName("Tmp", true));
            Assert.Matches("^#Tmp[0-9a-f]{12}$", LibFunction.CreateTempTableName("Tmp", false));
            // A single quote inside the text becomes a double quote, and the whole value is
            // wrapped in single quotes.
            Assert.Equal("'O\"Brien'", LibFunction.GetSqlTypeValue("O'Brien"));
            string wrong = null;
            Assert.True(LibFunction.ValidateMailIds("a@b.com;c@d.org", ref wrong));
            // An empty address throws instead of returning false.
            Assert.Throws<LibException>(() => LibFunction.IsValidMailId(""));
            Assert.Equal(PortStatus.InvalidPort, LibFunction.GetPortStatus(0));

            // Port 0 lets the OS pick a free port, which is then read back from LocalEndpoint.
            TcpListener listener = new TcpListener(IPAddress.Any, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            try
            {
                Assert.Equal(PortStatus.InUse, LibFunction.GetPortStatus(port));
            }
            finally
            {
                listener.Stop();
            }
            // Once the listener has stopped, the same port reports Available.
            Assert.Equal(PortStatus.Available, LibFunction.GetPortStatus(port));
        }

        /// <summary>
        /// Null gives an empty string without quotes, and a doubled single quote collapses into one
        /// double quote. Dates are rewritten as day-month-year with any time kept, and times and
        /// numbers are quoted as they are.
        /// </summary>
        [Theory]
        [InlineData(null, "")]
        [InlineData("O''Brien", "'O\"Brien'")]
        [InlineData("2024-01-15", "'15-01-2024'")]
        [InlineData("2024-01-15 13:45:10", "'15-01-2024 13:45:10'")]
        [InlineData("13:45:10", "'13:45:10'")]
        [InlineData("1.5", "'1.5'")]
        public void SqlLiteralsQuoteTextAndNumbersAndKeepTheDateAndTime(object value, string expected)
        {
            Assert.Equal(expected, LibFunction.GetSqlTypeValue(value));
        }

        [Theory]
        [InlineData("a@b.com,,ab.com;c@d.org", false, "ab.com")]
        [InlineData(";;", true, null)]
        public void MailListsStopAtTheFirstBadAddress(string list, bool valid, string firstBad)
        {
            string wrong = null;
            Assert.Equal(valid, LibFunction.ValidateMailIds(list, ref wrong));
            Assert.Equal(firstBad, wrong);
        }

        [Fact]
        public void DateShiftsGiveTheRightDatesAcrossAYearEnd()
        {
            // The input is a reference date, an entry and a mode joined by '#'. The reply is XML
            // with the resulting date in Data and its validity in IsValid. In both cases the
            // result lands in the year before the reference.
            DateConversion dates = new DateConversion();
            Assert.Equal("<RESPONSE><Data>20-Dec-2023</Data><IsValid>True</IsValid></RESPONSE>", dates.TDLCollection("20-Jan-2024#15-1#3", null));
            Assert.Equal("<RESPONSE><Data>31-Dec-2023</Data><IsValid>True</IsValid></RESPONSE>", dates.TDLCollection("31-Dec-2023#10-12-2023#4", null));
        }

        /// <summary>
        /// In mode 2 the reference's day is kept and clamped to the month's length, so 31 becomes
        /// 29 in a leap February. A blank entry gives the reference date. Mode 0 accepts a month
        /// name or a compact date. A date after the reference, a pre-1900 value or one with too
        /// many parts is echoed back with IsValid False.
        /// </summary>
        [Theory]
        [InlineData("15-Mar-2024#5-2#1", "01-Feb-2024", true)]
        [InlineData("15-Mar-2024#5-2#2", "15-Feb-2024", true)]
        [InlineData("31-Mar-2024#5-2#2", "29-Feb-2024", true)]
        [InlineData("31-Mar-2024#5-3#3", "29-Feb-2024", true)]
        [InlineData("15-Mar-2024#feb#0", "15-Feb-2024", true)]
        [InlineData("15-Mar-2024#12jan2024#0", "12-Jan-2024", true)]
        [InlineData("15-Mar-2024# #1", "15-Mar-2024", true)]
        [InlineData("15-Mar-2024#20-3-2024#0", "20-3-2024", false)]
        [InlineData("15-Mar-2024#1800#0", "1800", false)]
        [InlineData("15-Mar-2024#1-2-3-4#0", "1-2-3-4", false)]
        public void DatesFillFromTheReferenceAndLaterOrPre1900DatesAreInvalid(string input, string date, bool valid)
        {
            Assert.Equal("<RESPONSE><Data>" + date + "</Data><IsValid>" + valid + "</IsValid></RESPONSE>", new DateConversion().TDLCollection(input, null));
        }

        [Fact]
        public void MethodCallCallsAStaticOrInstanceMethodOfAnAssemblyByName()
        {
            string dll = typeof(LibFunction).Assembly.Location;
            // GetSqlValidString turns the single quote into a double quote without adding outer
            // quotes, unlike GetSqlTypeValue.
            Assert.Equal("O\"Brien", Reflector.MethodCall(dll, "JalvaLor.Lib.LibFunction", "GetSqlValidString", new object[] { "O'Brien" }));
            // Month 3 gives its full English name.
            Assert.Equal("March", Reflector.MethodCall(dll, "JalvaLor.Lib.DateConversion", "GetMonthName", new object[] { "3" }));
        }

        /// <summary>
        /// Each case fails differently: a missing assembly, class or method, an empty method name,
        /// or a known method called with null arguments. All of them come back wrapped as
        /// LibException.
        /// </summary>
        [Theory]
        [InlineData("/nonexistent/none.dll", "JalvaLor.Lib.LibFunction", "CreateGUID")]
        [InlineData(null, "JalvaLor.Lib.NoSuchClass", "CreateGUID")]
        [InlineData(null, "JalvaLor.Lib.LibFunction", "NoSuchMethod")]
        [InlineData(null, "JalvaLor.Lib.DateConversion", "GetDate")]
        [InlineData(null, "JalvaLor.Lib.DateConversion", "GetMonthName")]
        [InlineData(null, "JalvaLor.Lib.LibFunction", "")]
        public void MethodCallFailuresComeBackAsLibException(string dll, string className, string method)
        {
            Assert.Throws<LibException>(() => Reflector.MethodCall(dll ?? typeof(LibFunction).Assembly.Location, className, method, null));
        }
    }
}
