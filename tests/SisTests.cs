/*
 * Tests SISManager, SisUploader and ResolvePattern.SISPath against a Sis process started per test
 * through SisStandIn and against the shared SQL Server, whose ShoperSecurity database holds the
 * SIS parameters in SISSysParam and job states in SISJobList. Sent rules are stored by the Sis as
 * files named by job id in its folder, so tests check results by reading that folder. ExecuteJob
 * is watched against a job row whose status the test writes itself, and the test that renames the
 * SISPort row puts it back in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using JalvaLor.Lib;
using JalvaLor.Lib.Configuration;
using JalvaLor.Lib.Uploaders;
using Xunit;

namespace Tests
{
    public class SisTests
    {
        private readonly SqlServerStandIn _server = SqlServerStandIn.Shared;

        [Fact]
        public void NewSISManagerLoadsSISSysParam()
        {
            // With true every SIS parameter is loaded; with false only server and port, leaving
            // ServiceName null and JcSleepTime 0.
            SISParams all = new SISManager(ShoperType.POS, true).SISSysParams;
            SISParams some = new SISManager(ShoperType.POS, false).SISSysParams;

            Assert.Equal(new object[] { "127.0.0.1", 9526, "ShoperSIS", 5, 9.4, "/tmp/shoper-sis/log" },
                new object[] { all.Server, all.Port, all.ServiceName, all.JcSleepTime, all.ScriptVersion, all.LogFilePath });
            Assert.Equal(new object[] { "127.0.0.1", 9526, null, 0 }, new object[] { some.Server, some.Port, some.ServiceName, some.JcSleepTime });
        }

        [Fact]
        public void PingSISServerIsTrueWhileTheSisRunsAndFalseAfter()
        {
            using (SisStandIn sis = new SisStandIn())
            {
                SISManager manager = sis.Manager();
                Assert.True(manager.PingSISServer());
                Assert.True(SISManager.PingSISServer("127.0.0.1", sis.Port));

                // Stopping the Sis inside the using block makes both the instance ping and the
                // static ping return false; the Dispose at the block's end then has nothing left
                // to do.
                sis.Dispose();

                Assert.False(manager.PingSISServer());
                Assert.False(SISManager.PingSISServer("127.0.0.1", sis.Port));
            }
        }

        [Theory]
        [InlineData(JobType.UPLOAD)]
        [InlineData(JobType.DOWNLOAD)]
        public void SendJobQueuesTheJobAndExecuteJobReturnsTrueWhileItWaits(JobType type)
        {
            // The cast to Job gives the conditional expression one type for its two branches.
            Job job = type == JobType.UPLOAD ? (Job)new UploadJob(ConfigType.Ftp) : new DownloadJob(ConfigType.Http);
            job.Name = "Nightly " + type;
            using (SisStandIn sis = new SisStandIn())
            {
                SISManager manager = sis.Manager();

                string jobId = manager.SendJob(job);

                // SendJob returns the job id and the Sis writes the rule to that id's .xml file;
                // the rule opens with the job type, UPLOAD or DOWNLOAD.
                Assert.StartsWith("<RULE><" + type + ">", File.ReadAllText(Path.Combine(sis.Folder, jobId + ".xml")));
                // With a 10 s timeout ExecuteJob is expected to return true for the job just
                // queued.
                Assert.True(manager.ExecuteJob(job, 10));
            }
        }

        [Theory]
        [InlineData("COMPLETED", true)]
        [InlineData("FAILED", false)]
        [InlineData("DELETED", false)]
        [InlineData("INPROCESS", false)] // never final: ExecuteJob runs into its timeout
        public async System.Threading.Tasks.Task ExecuteJobReturnsByTheStatusInSISJobList(string status, bool expected)
        {
            // A GUID name makes the UPDATE below match only this test's row in SISJobList.
            UploadJob job = new UploadJob(ConfigType.Ftp) { Name = Guid.NewGuid().ToString("N") };
            using (SisStandIn sis = new SisStandIn())
            {
                // ExecuteJob runs on the thread pool with a 3 s timeout so this thread can set the
                // status while it waits.
                var run = System.Threading.Tasks.Task.Run(() => sis.Manager().ExecuteJob(job, 3));
                // ExecuteJob waits 2 s after sending before it reads the status.
                for (DateTime end = DateTime.Now.AddSeconds(20); DateTime.Now < end; Thread.Sleep(20))
                {
                    // The UPDATE is retried every 20 ms for up to 20 s and stops at the first call
                    // that changes a row, that is, once the job's row exists.
                    if (SisStandIn.Sql("ShoperSecurity", "UPDATE SISJobList SET Status = @p0 WHERE JobName = @p1", status, job.Name) > 0) break;
                }

                // COMPLETED gives true; FAILED and DELETED give false, and INPROCESS leaves
                // ExecuteJob to time out with false.
                Assert.Equal(expected, await run);
            }
        }

        [Fact]
        public void CommandsReachASentJobAndAnUnknownIdGetsTheSisError()
        {
            using (SisStandIn sis = new SisStandIn())
            {
                SISManager manager = sis.Manager();
                string jobId = manager.SendJob(new UploadJob(ConfigType.Ftp) { Name = "Upload sales" });

                // ExecuteUpdateCommand replaces the stored rule, so the file then holds exactly
                // the new XML.
                Assert.True(manager.ExecuteUpdateCommand(jobId, "<UPLOAD><NAME>Upload stock</NAME></UPLOAD>"));
                Assert.Equal("<UPLOAD><NAME>Upload stock</NAME></UPLOAD>", File.ReadAllText(Path.Combine(sis.Folder, jobId + ".xml")));
                Assert.True(manager.ExecuteCommand(JobCommand.UPDATE, new List<string> { jobId }));
                // One unknown id in the list is enough for the command to fail with the Sis error
                // text wrapped in LibException.
                LibException error = Assert.Throws<LibException>(() => manager.ExecuteCommand(JobCommand.UPDATE, new List<string> { jobId, "NOSUCHJOB" }));
                Assert.Equal("Error response was received from SIS: Job 'NOSUCHJOB' does not exist.", error.Message);
            }
        }

        [Fact]
        public void ExecuteWebExtensionReturnsTheExtensionOutputOfTheCompanysWebServiceAlsoAfterAFailedOne()
        {
            using (WebServiceStandIn web = new WebServiceStandIn())
            using (SisStandIn sis = new SisStandIn())
            {
                // Points company 01's WebServiceLink row in SysParam at the URI of the
                // WebServiceStandIn started above.
                SisStandIn.Sql("Comp01", "UPDATE SysParam SET Txt = @p0 WHERE Id = 'SR1-0901-0000458'", web.Uri);

                SISManager manager = sis.Manager();
                // An unknown extension fails first, and the next call must still succeed,
                // returning the echoed input followed by a newline.
                Assert.Throws<LibException>(() => manager.ExecuteWebExtension("01", "NOSUCH", ""));
                Assert.Equal("42 apples\n", manager.ExecuteWebExtension("01", "ECHO", "42 apples"));
            }
        }

        [Fact]
        public void UploadFileStreamsTheFileToTheSis()
        {
            string file = Path.GetTempFileName();
            try
            {
                // 20000 zero bytes, compared byte for byte with the copy the Sis stores under the
                // same file name.
                File.WriteAllBytes(file, new byte[20000]);
                using (SisStandIn sis = new SisStandIn())
                {
                    SisUploader uploader = new SisUploader { Settings = new SisConfig { Server = "127.0.0.1", PortNumber = sis.Port } };
                    Assert.True(uploader.UploadFile(file));
                    Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(sis.Folder, Path.GetFileName(file))));
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void SisPathGivesTheSisFilesMatchingTheWildcard()
        {
            using (SisStandIn sis = new SisStandIn())
            {
                foreach (string name in new[] { "sales1.xml", "sales2.xml", "stock.xml" })
                {
                    File.WriteAllText(Path.Combine(sis.Folder, name), "<A/>");
                }
                SisConfig config = new SisConfig { Server = "127.0.0.1", PortNumber = sis.Port };
                // Only the file-name part of the pattern is expected to be matched and the results
                // are bare names; they are sorted so the test does not rely on their order.
                string[] files = ResolvePattern.SISPath(@"\out\sales*.xml", config);
                Array.Sort(files);
                Assert.Equal(new[] { "sales1.xml", "sales2.xml" }, files);
                // A name without a wildcard comes back as the single match.
                Assert.Equal(new[] { "stock.xml" }, ResolvePattern.SISPath("stock.xml", config));
            }
        }

        [Fact]
        public void UploadFileRaisesTheSisErrorMessage()
        {
            string file = Path.GetTempFileName();
            try
            {
                using (SisStandIn sis = new SisStandIn())
                {
                    // A folder of the same name in the SIS folder makes the SIS fail to store the file.
                    Directory.CreateDirectory(Path.Combine(sis.Folder, Path.GetFileName(file)));
                    SisUploader uploader = new SisUploader { Settings = new SisConfig { Server = "127.0.0.1", PortNumber = sis.Port } };
                    LibException error = Assert.Throws<LibException>(() => uploader.UploadFile(file));
                    // The error message is expected to name the file that could not be stored.
                    Assert.Contains(Path.GetFileName(file), error.Message);
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void WithoutTheSISPortRowNoRequestReachesTheSis()
        {
            // Renaming the SISPort row hides it from SISManager; the finally block renames it back
            // even when an assertion fails.
            SisStandIn.Sql("ShoperSecurity", "UPDATE SISSysParam SET Code = @p0 WHERE Code = @p1", "SISPort-off", "SISPort");
            try
            {
                SISManager manager = new SISManager(ShoperType.POS, true);

                // With no port row the port stays 0, so ping returns false and SendJob fails its 1
                // to 65535 range check.
                Assert.Equal(0, manager.SISSysParams.Port);
                Assert.False(manager.PingSISServer());
                Assert.Equal("Parameter: port must be with in 1-65535.", Assert.Throws<LibException>(() => manager.SendJob(new UploadJob(ConfigType.Ftp))).Message);
            }
            finally
            {
                SisStandIn.Sql("ShoperSecurity", "UPDATE SISSysParam SET Code = @p0 WHERE Code = @p1", "SISPort", "SISPort-off");
            }
        }
    }
}
