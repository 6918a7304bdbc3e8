/*
 * Tests online upload, download, listing, ping and extension calls against the web service from
 * the WebServiceStandIn class fixture, one instance shared by all tests here. The fixture supplies
 * the service Uri, a Work folder for local files and a Storage folder holding what the service
 * stores. Each test prepares files in one folder and checks the other. Config builds an
 * OnlineConfig from a SETTING XML fragment with the server URI, user and password.
 */
using System;
using System.IO;
using System.Linq;
using System.Web.Services.Protocols;
using JalvaLor.Lib;
using JalvaLor.Lib.Configuration;
using JalvaLor.Lib.Cryptography;
using JalvaLor.Lib.Downloaders;
using JalvaLor.Lib.Uploaders;
using JalvaLor.Lib.Zip;
using ShoperSync;
using Xunit;

namespace Tests
{
    public class OnlineTransferTests : IClassFixture<WebServiceStandIn>
    {
        private readonly WebServiceStandIn _service;

        public OnlineTransferTests(WebServiceStandIn service)
        {
            _service = service;
        }

        /// <summary>
        /// The default password is the one the service accepts. Passing any other gets the
        /// authentication fault.
        /// </summary>
        private OnlineConfig Config(string password = "sync-secret")
        {
            return new OnlineConfig("<SETTING><SERVERURI>" + _service.Uri + "</SERVERURI><USERNAME>syncuser</USERNAME><PASSWORD>"
                + password + "</PASSWORD></SETTING>");
        }

        private string WorkFile(string name, int length)
        {
            string path = Path.Combine(_service.Work, name);
            // The content is deterministic: byte i is i*7 truncated to a byte, so byte 40 holds
            // 280-256 = 24.
            File.WriteAllBytes(path, Enumerable.Range(0, length).Select(i => (byte)(i * 7)).ToArray());
            return path;
        }

        [Fact]
        public void PingIsTrueWhileTheServiceRunsAndFalseWithoutIt()
        {
            Assert.True(OnlineConfig.OnlinePing(Config()));
            Assert.True(new SyncHandler(_service.Uri, "syncuser", "sync-secret", null).Ping());
            // Nothing listens on loopback port 1, so the ping returns false instead of throwing.
            Assert.False(OnlineConfig.OnlinePing(new OnlineConfig("<SETTING><SERVERURI>http://127.0.0.1:1/Service.asmx</SERVERURI></SETTING>")));
        }

        [Fact]
        public void UploadStoresTheFileOnTheServer()
        {
            string file = WorkFile("upload.dat", 5000);

            Assert.True(new OnlineUploader { Settings = Config() }.UploadFile(file));

            Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(_service.Storage, "upload.dat")));
        }

        [Fact]
        public void DownloadChecksTheHashAndTheZipAndDeletesTheServerCopy()
        {
            string source = Path.Combine(_service.Work, "zipped");
            Directory.CreateDirectory(source);
            WorkFile(Path.Combine("zipped", "data.txt"), 300);
            string stored = Path.Combine(_service.Storage, "backup.zip");
            Zipper.ZipDirectory(source, stored);
            // The hash is taken from the stored file before the download, because the download
            // removes the server copy.
            string hash = HashCompute.GetMD5Hash(stored);
            string target = Directory.CreateDirectory(Path.Combine(_service.Work, "in")).FullName;

            Assert.True(new OnlineDownloader { Settings = Config() }.DownloadFile(target, "backup.zip", true, true));

            // Equal hashes show the file arrived unchanged.
            Assert.Equal(hash, HashCompute.GetMD5Hash(Path.Combine(target, "backup.zip")));
            Assert.False(File.Exists(stored));
        }

        [Fact]
        public void OnlinePathGivesTheNamesMatchingAWildcardIgnoringCase()
        {
            foreach (string name in new[] { "Sales_01.XML", "sales_02.xml", "stock_01.xml" })
                File.WriteAllText(Path.Combine(_service.Storage, name), name);

            // Only the file-name part of the pattern is matched, so the local folder is dropped.
            // SALES_*.xml matches both sales files whatever their case, but not the stock file.
            string[] names = ResolvePattern.OnlinePath(@"C:\inbox\SALES_*.xml", Config());

            // The names are sorted before comparing, so the order OnlinePath returns does not
            // matter.
            Assert.Equal(new[] { "Sales_01.XML", "sales_02.xml" }, names.OrderBy(n => n, StringComparer.Ordinal));
        }

        [Fact]
        public void ExecuteExtensionReturnsTheMappedProgramsOutputAndFaultsOnAnUnknownId()
        {
            WebExtensionHandler handler = new WebExtensionHandler(_service.Uri, "syncuser", "sync-secret");

            // The reply is the mapped program's output for the given text, trailing newline
            // included.
            Assert.Equal("42 apples\n", handler.ExecuteExtension("C01", "ECHO", "42 apples"));
            Assert.Contains("Unknown program id: NOPE", Assert.Throws<SoapException>(() => handler.ExecuteExtension("C01", "NOPE", "x")).Message);
        }

        [Fact]
        public void AWrongPasswordGetsTheServiceFault()
        {
            string file = WorkFile("refused.dat", 10);

            // The service's fault arrives as a SoapException, not wrapped in LibException.
            SoapException fault = Assert.Throws<SoapException>(() => new OnlineUploader { Settings = Config("wrong") }.UploadFile(file));

            Assert.Contains("could not be authenticated", fault.Message);
            Assert.False(File.Exists(Path.Combine(_service.Storage, "refused.dat")));
        }

        [Fact]
        public void AFileOverTheServerLimitIsRefused()
        {
            // The limit is read from the service itself, so the file is always one byte over
            // whatever it reports.
            long limit = new SyncHandler(_service.Uri, "syncuser", "sync-secret", null).GetMaxRequestLength();
            string file = WorkFile("big.dat", (int)limit + 1);

            Assert.Throws<LibException>(() => new OnlineUploader { Settings = Config() }.UploadFile(file));
            Assert.False(File.Exists(Path.Combine(_service.Storage, "big.dat")));
        }

        [Fact]
        public void AnUploadWhoseHashIsNotInHashComputesFormatIsNotStored()
        {
            string file = WorkFile("lower.dat", 10);

            // The same MD5 in lower case is refused: UploadFile returns false and nothing is
            // stored, so only HashCompute's form of the hash is accepted.
            Assert.False(new SyncHandler(_service.Uri, "syncuser", "sync-secret", null)
                .UploadFile("lower.dat", File.ReadAllBytes(file), HashCompute.GetMD5Hash(file).ToLowerInvariant()));
            Assert.False(File.Exists(Path.Combine(_service.Storage, "lower.dat")));
        }
    }
}
