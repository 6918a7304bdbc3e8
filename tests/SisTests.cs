using System;
using System.IO;
using JalvaLor.Lib;
using JalvaLor.Lib.Configuration;
using JalvaLor.Lib.Uploaders;
using Xunit;

namespace Tests
{
    public class SisTests
    {
        [Fact]
        public void PingSISServerIsTrueWhileTheSisRunsAndFalseAfter()
        {
            SisStandIn sis = new SisStandIn();
            try
            {
                Assert.True(SISManager.PingSISServer("127.0.0.1", sis.Port));
            }
            finally
            {
                sis.Dispose();
            }
            Assert.False(SISManager.PingSISServer("127.0.0.1", sis.Port));
        }

        [Fact]
        public void UploadFileStreamsTheFileToTheSis()
        {
            string file = Path.GetTempFileName();
            try
            {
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
                    Assert.Contains(Path.GetFileName(file), error.Message);
                }
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
