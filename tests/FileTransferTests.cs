/*
 * Exercises the downloaders, uploaders, ResolvePattern and Zipper against servers that LocalServer
 * starts on the loopback address, each rooted in a folder of a per-instance temporary directory.
 * xUnit builds a new instance for every test, so each test gets a fresh _dir, and Dispose removes
 * it. Put and PutZip lay out source files, P maps relative paths into _dir, and Unc renders the
 * same place as a UNC path for the UNC classes. The tests cover successful transfers, wildcard
 * resolution, missing settings, missing files, refused credentials and corrupt archives.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using Ionic.Zip;
using JalvaLor.Lib;
using JalvaLor.Lib.Configuration;
using JalvaLor.Lib.Downloaders;
using JalvaLor.Lib.Uploaders;
using JalvaLor.Lib.Zip;
using Xunit;

namespace Tests
{
    /// <summary>Downloaders, uploaders, ResolvePattern and Zipper against real local servers (see LocalServers.cs).</summary>
    public class FileTransferTests : IDisposable
    {
        // Under /tmp so that the UNC path \\tmp\<name>\... maps onto it with MONO_IOMAP=all.
        readonly string _dir = Directory.CreateDirectory("/tmp/xfer-" + Guid.NewGuid().ToString("N")).FullName;

        /// <summary>
        /// Deletes the folder recursively after each test, whatever the test left there.
        /// </summary>
        public void Dispose() { Directory.Delete(_dir, true); }

        /// <summary>
        /// Relative paths use '/' and are joined under _dir.
        /// </summary>
        string P(string relative) { return Path.Combine(_dir, relative); }

        string Unc(string relative) { return @"\\tmp\" + Path.GetFileName(_dir) + @"\" + relative.Replace('/', '\\'); }

        /// <summary>
        /// Writes text to the file, creating its folders, and returns the full path.
        /// </summary>
        string Put(string relative, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(P(relative)));
            File.WriteAllText(P(relative), text);
            return P(relative);
        }

        /// <summary>
        /// Writes a valid zip holding one entry, inner.txt.
        /// </summary>
        void PutZip(string relative)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(P(relative)));
            using (var zip = new ZipFile()) { zip.AddEntry("inner.txt", "zipped"); zip.Save(P(relative)); }
        }

        /// <summary>
        /// Loopback FTP settings with the given user, anonymous by default, and a fixed password.
        /// </summary>
        static FtpConfig FtpConf(LocalServer ftp, string user = "anonymous")
        {
            return new FtpConfig { Server = "127.0.0.1", PortNumber = ftp.Port, UserName = user, Password = "guest" };
        }

        static HttpConfig HttpConf(LocalServer http, string user, string password)
        {
            return new HttpConfig { Server = "127.0.0.1", PortNumber = http.Port, UserName = user, Password = password };
        }

        [Fact]
        public void FtpDownloadsPlainAndVerifiedZipDeletesTheSourceAndGetsTheSize()
        {
            Put("ftp/in/a.txt", "hello ftp");
            PutZip("ftp/in/b.zip");
            using (var ftp = LocalServer.Ftp(P("ftp"), _dir))
            {
                var downloader = new FtpDownloader { Settings = FtpConf(ftp) };
                // 9 is the byte count of "hello ftp".
                Assert.Equal(9, downloader.GetFileSize("in/a.txt"));
                Assert.True(downloader.DownloadFile(P("dl"), "in/a.txt"));
                // As the checks below show, with the two trailing true arguments the zip is
                // verified and removed from the server, while a.txt, fetched without them, stays.
                Assert.True(downloader.DownloadFile(P("dl"), "in/b.zip", true, true));
            }
            Assert.Equal("hello ftp", File.ReadAllText(P("dl/a.txt")));
            Assert.True(Zipper.VerifyZip(P("dl/b.zip")));
            Assert.False(File.Exists(P("ftp/in/b.zip")));
            Assert.True(File.Exists(P("ftp/in/a.txt")));
        }

        [Theory]
        [InlineData(null, null)]
        [InlineData("shop", "s3cret")]
        public void HttpDownloadsWithAndWithoutCredentials(string user, string password)
        {
            // With a null user and password, both the server and the downloader go without
            // authentication.
            Put("web/files/r.csv", "1,2,3");
            using (var http = LocalServer.Http(P("web"), user, password))
            {
                Assert.True(new HttpDownloader { Settings = HttpConf(http, user, password) }.DownloadFile(P("dl"), "files/r.csv"));
            }
            Assert.Equal("1,2,3", File.ReadAllText(P("dl/r.csv")));
        }

        [Fact]
        public void UncDownloadsFromAMappedSharePath()
        {
            Put("share/out/u.txt", "unc data");
            // Server "tmp" is the host part of the paths that Unc builds.
            var downloader = new UncDownloader { Settings = new UncConfig { Server = "tmp" } };
            Assert.True(downloader.DownloadFile(P("dl"), Unc("share/out/u.txt")));
            Assert.Equal("unc data", File.ReadAllText(P("dl/u.txt")));
        }

        [Fact]
        public void SmtpMailWithAttachmentsAndToCcBccListsArrives()
        {
            string[] files = { Put("mail/a.txt", "first"), Put("mail/b.csv", "second") };
            using (var smtp = LocalServer.Smtp(P("maildir")))
            {
                // Two To addresses separated by ';', one Cc and one Bcc, with an HTML body.
                var config = new SmtpConfig
                {
                    Server = "127.0.0.1", PortNumber = smtp.Port, FromAddress = "shop@example.com",
                    ToAddress = "ho@example.com;it@example.com", CcAddress = "cc@example.com", BccAddress = "audit@example.com",
                    Subject = "Daily files", Message = "<b>Files attached</b>", IsBodyHtml = true
                };
                Assert.True(new SmtpUploader { Settings = config }.SendMail(files));
            }
            string mail = File.ReadAllText(Directory.GetFiles(P("maildir/new")).Single());
            // The X-RcptTo line that the server wrote into the stored mail lists the envelope
            // recipients.
            string rcpt = mail.Split('\n').Single(l => l.StartsWith("X-RcptTo:"));
            foreach (string to in new[] { "ho@", "it@", "cc@", "audit@" }) { Assert.Contains(to, rcpt); }
            // Outside that line the Bcc address must not appear anywhere in the stored mail.
            Assert.DoesNotContain("audit@", mail.Replace(rcpt, ""));
            Assert.Contains("Subject: Daily files", mail);
            // IsBodyHtml shows up as a text/html content type.
            Assert.Contains("content-type: text/html", mail);
            Assert.Contains("filename=a.txt", mail);
            Assert.Contains("filename=b.csv", mail);
            // The attachment files are closed once the mail is sent: no descriptor of this process
            // points at them.
            ProcessStartInfo fds = new ProcessStartInfo("ls", "-l /proc/" + Process.GetCurrentProcess().Id + "/fd") { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process ls = Process.Start(fds))
            {
                Assert.DoesNotContain(P("mail/"), ls.StandardOutput.ReadToEnd());
            }
        }

        [Fact]
        public void SmsGatewayRecordsThePostedMessageAndAnswersItsId()
        {
            using (var sms = LocalServer.Sms(P("sms")))
            {
                // The uri elements name the provider address and the parameter tags for the number
                // and the text.
                var config = new SmsConfig
                {
                    MobileNumber = "9876543210", Message = "Sales 1200 & returns 3",
                    UriElementsDic = new Dictionary<string, string>
                    {
                        { "Provider Uri", "127.0.0.1:" + sms.Port + "/send" }, { "Recipient Tag", "to" },
                        { "Message Tag", "text" }, { "user", "shop" }
                    }
                };
                // PostMessage returns the id the gateway answered, and the gateway stores each
                // post as <id>.txt.
                string id = new SmsUploader { Settings = config }.PostMessage();
                // The stored record shows the number under "to" and the text, '&' included, under
                // "text" and in the body.
                Assert.Equal("to: 9876543210\ntext: Sales 1200 & returns 3\nbody: Sales 1200 & returns 3\n", File.ReadAllText(P("sms/" + id + ".txt")));
            }
        }

        [Fact]
        public void WildcardsResolveToTheMatchingFiles()
        {
            Put("ftp/in/r1.txt", "1");
            Put("ftp/in/r2.txt", "2");
            Put("ftp/in/x.dat", "3");
            Put("ftp/in/a+b(1).txt", "4");
            string[] local = { P("ftp/in/r1.txt"), P("ftp/in/r2.txt") };
            FtpConfig stopped;
            using (var ftp = LocalServer.Ftp(P("ftp"), _dir))
            {
                // Backslashes in the pattern are read as folder separators, and matches come back
                // rooted at '/'.
                Assert.Equal(new[] { "/in/r1.txt", "/in/r2.txt" }, ResolvePattern.FTPPath(@"in\r*.txt", FtpConf(ftp)).OrderBy(f => f));
                // '+' and the parentheses are matched literally and '?' stands for one character;
                // stopped keeps these settings for use after the server closes.
                Assert.Equal(new[] { "/in/a+b(1).txt" }, ResolvePattern.FTPPath(@"in\a+b(?).txt", stopped = FtpConf(ftp)));
            }
            // A listing that fails is an error, not an empty match.
            Assert.Throws<LibException>(() => ResolvePattern.FTPPath(@"in\r*.txt", stopped));
            // A local '?' pattern matches r1.txt and r2.txt, but not x.dat or a+b(1).txt.
            Assert.Equal(local, ResolvePattern.LocalPath(P("ftp/in/r?.txt")).OrderBy(f => f));
            Assert.Equal(local, ResolvePattern.UNCPath(Unc("ftp/in/r*.txt"), new UncConfig { Server = "tmp" }).OrderBy(f => f));
            // HTTP has no listing: the pattern comes back as one normalised path, as the method documents.
            Assert.Equal(new[] { "in/r*.txt" }, ResolvePattern.HTTPPath(@"in\r*.txt", new HttpConfig { Server = "127.0.0.1" }));
        }

        [Fact]
        public void ZipDirectoryOnALinuxPathVerifiesAndUnzips()
        {
            Put("zip/src/a.txt", "A");
            Put("zip/src/sub/b.txt", "B");
            // With a trailing slash on the source folder, "out" becomes out.zip in the folder
            // above it, zip/out.zip.
            Zipper.ZipDirectory(P("zip/src") + "/", "out");
            Assert.True(Zipper.VerifyZip(P("zip/out.zip")));
            // Unzip recreates the sub folder along with the top-level file.
            Assert.True(Zipper.Unzip(P("zip/out.zip"), P("unzipped")));
            Assert.Equal("A", File.ReadAllText(P("unzipped/a.txt")));
            Assert.Equal("B", File.ReadAllText(P("unzipped/sub/b.txt")));
        }

        [Fact]
        public void MissingSettingsAreConfigErrors()
        {
            // No Settings at all, an empty FtpConfig and an SMTP config without any recipient each
            // raise ConfigException.
            Assert.Throws<ConfigException>(() => new FtpDownloader().DownloadFile(P("dl"), "a.txt"));
            Assert.Throws<ConfigException>(() => new HttpDownloader().DownloadFile(P("dl"), "a.txt"));
            Assert.Throws<ConfigException>(() => new UncDownloader().DownloadFile(P("dl"), "a.txt"));
            Assert.Throws<ConfigException>(() => new SmtpUploader().SendMail(null));
            Assert.Throws<ConfigException>(() => new FtpDownloader { Settings = new FtpConfig() }.DownloadFile(P("dl"), "a.txt"));
            var noRecipient = new SmtpConfig { Server = "127.0.0.1", FromAddress = "shop@example.com" };
            Assert.Throws<ConfigException>(() => new SmtpUploader { Settings = noRecipient }.SendMail(null));
        }

        [Fact]
        public void UnknownFilesFail()
        {
            // Both servers are rooted at _dir, where neither file exists.
            using (var ftp = LocalServer.Ftp(_dir, _dir))
            using (var http = LocalServer.Http(_dir, null, null))
            {
                Assert.Throws<WebException>(() => new FtpDownloader { Settings = FtpConf(ftp) }.DownloadFile(P("dl"), "none.txt"));
                var e = Assert.Throws<WebException>(() => new HttpDownloader { Settings = HttpConf(http, null, null) }.DownloadFile(P("dl"), "none.txt"));
                // The HTTP failure carries the 404 response.
                Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)e.Response).StatusCode);
            }
            // UNC and local lookups of a missing file or folder raise LibException instead.
            Assert.Throws<LibException>(() => new UncDownloader { Settings = new UncConfig { Server = "tmp" } }.DownloadFile(P("dl"), Unc("none.txt")));
            Assert.Throws<LibException>(() => ResolvePattern.LocalPath(P("nodir/*.txt")));
        }

        [Fact]
        public void BadCredentialsAreRefused()
        {
            Put("web/r.csv", "1");
            using (var ftp = LocalServer.Ftp(P("web"), _dir))
            using (var http = LocalServer.Http(P("web"), "shop", "s3cret"))
            {
                // The user "intruder" is refused with NotLoggedIn, and the HTTP server, set up for
                // shop/s3cret, answers a wrong password with 401.
                var e = Assert.Throws<WebException>(() => new FtpDownloader { Settings = FtpConf(ftp, "intruder") }.DownloadFile(P("dl"), "r.csv"));
                Assert.Equal(FtpStatusCode.NotLoggedIn, ((FtpWebResponse)e.Response).StatusCode);
                e = Assert.Throws<WebException>(() => new HttpDownloader { Settings = HttpConf(http, "shop", "wrong") }.DownloadFile(P("dl"), "r.csv"));
                Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)e.Response).StatusCode);
            }
        }

        [Fact]
        public void CorruptZipIsRejectedAndItsSourceKept()
        {
            // The file starts with "PK" but is no zip archive.
            Put("ftp/bad.zip", "PK this is not a zip archive");
            using (var ftp = LocalServer.Ftp(P("ftp"), _dir))
            {
                // Verification fails after the download, so the server's copy is not deleted.
                var e = Assert.Throws<LibException>(() => new FtpDownloader { Settings = FtpConf(ftp) }.DownloadFile(P("dl"), "bad.zip", true, true));
                Assert.Equal("The archive file downloaded was corrupted.", e.Message);
            }
            Assert.True(File.Exists(P("ftp/bad.zip")));
            // The downloaded file stays in dl, still failing verification.
            Assert.False(Zipper.VerifyZip(P("dl/bad.zip")));
            // Unzip reports the corruption with its own message.
            Assert.Equal("The zip file is corrupted.", Assert.Throws<LibException>(() => Zipper.Unzip(P("dl/bad.zip"), P("x"))).Message);
        }
    }
}
