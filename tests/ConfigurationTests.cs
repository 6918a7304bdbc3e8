/*
 * Checks the settings classes that ConfigFactory hands out, the upload and download job rules, and
 * the profiles that CommunicationConfig reads from a database. Each setting XML is fed to
 * DeSerialize and then expected to come back unchanged from Serialize and to pass Validate, or to
 * fail Validate with a ConfigException whose ParamName names the missing or bad field. The job
 * tests parse one RULE document per job kind, check every property against fixed values through
 * AssertJobFields, and then serialize, reparse and serialize again. The profile tests expect rows
 * named HeadOffice, StoreMail, Gateway and OldBackup to exist behind the connection that Profiles
 * builds.
 */
using System;
using System.Collections.Generic;
using JalvaLor.Lib;
using JalvaLor.Lib.Configuration;
using Xunit;

namespace Tests
{
    public class ConfigurationTests
    {
        /// <summary>
        /// Format string whose {0} takes the channel type name, so the upload and download tests
        /// share one set of common job fields. Lower-case values such as "normal" and "inprocess"
        /// are expected to become JobPriority.NORMAL and JobStatus.INPROCESS. The numbers read back
        /// in the order 5, 3, 60, 2, 9, 7, 1 that AssertJobFields checks.
        /// </summary>
        const string JobFields = "<JOBID>J7</JOBID><PARENT>J1</PARENT><NAME>Nightly</NAME><OWNER>ops</OWNER>"
            + "<TYPE>{0}</TYPE><PRIORITY>normal</PRIORITY><STATUS>inprocess</STATUS><PROGRESS>half</PROGRESS>"
            + "<REMARKS>ok</REMARKS><COMPANYCODE>C01</COMPANYCODE><CONFIGPROFILE>Main</CONFIGPROFILE>"
            + "<RETRYINTERVAL>5</RETRYINTERVAL><MAXRETRY>3</MAXRETRY><TIMETOLIVE>60</TIMETOLIVE>"
            + "<CREATIONTIME>2024-05-06 07:08:09</CREATIONTIME><LASTUPDATETIME>2024-05-07 10:11:12</LASTUPDATETIME>"
            + "<RETRYCOUNT>2</RETRYCOUNT><TASKCOUNTER>9</TASKCOUNTER><SUCCESSCOUNT>7</SUCCESSCOUNT><FAILCOUNT>1</FAILCOUNT>";
        /// <summary>
        /// The escaped ampersand in the password and the True/False spelling matter: the round-trip
        /// test compares Serialize output with this exact string, so the escaping, element order
        /// and bool casing must all come back as written here.
        /// </summary>
        const string FtpSetting = "<SETTING><SERVER>ftp.example</SERVER><PORT>2121</PORT><USERNAME>u</USERNAME>"
            + "<PASSWORD>p&amp;w</PASSWORD><DESTINATIONDIR>in/box</DESTINATIONDIR><ISPASSIVE>False</ISPASSIVE>"
            + "<ISBINARY>False</ISBINARY><ISSECUREMODE>True</ISSECUREMODE><BUFFERSIZE>8</BUFFERSIZE></SETTING>";
        const string SmtpSetting = "<SETTING><SERVER>mail.example</SERVER><PORT>587</PORT><USERNAME>u</USERNAME>"
            + "<PASSWORD>p</PASSWORD><FROMADDRESS>a@x.example</FROMADDRESS><TOADDRESS>b@x.example,c@x.example</TOADDRESS>"
            + "<CCADDRESS>d@x.example</CCADDRESS><BCCADDRESS>e@x.example</BCCADDRESS><SUBJECT>Q1 &lt;draft&gt;</SUBJECT>"
            + "<MESSAGE>see &amp; reply</MESSAGE><ISBODYHTML>True</ISBODYHTML><ISSECUREMODE>True</ISSECUREMODE></SETTING>";

        /// <summary>
        /// The type names are mixed in case ("smtp", "online", "Ftp"), so the factory is expected
        /// to match names regardless of case. Equal strings after a round trip also require
        /// Serialize to re-escape text such as "p&amp;w" and "/tmp/out &amp; in".
        /// </summary>
        [Theory]
        [InlineData("Ftp", FtpSetting)]
        [InlineData("smtp", SmtpSetting)]
        [InlineData("Http", "<SETTING><SERVER>web.example</SERVER><PORT>8080</PORT><USERNAME>u</USERNAME><PASSWORD>p&amp;w</PASSWORD><PROXYURI>http://proxy:3128</PROXYURI><ISSECUREMODE>True</ISSECUREMODE></SETTING>")]
        [InlineData("online", "<SETTING><SERVERURI>https://sync.example/svc</SERVERURI><USERNAME>u</USERNAME><PASSWORD>p</PASSWORD><PROXYURI>http://proxy:3128</PROXYURI><ISSECUREMODE>True</ISSECUREMODE></SETTING>")]
        [InlineData("DirectCopy", "<SETTING><DESTINATIONPATH>/tmp/out &amp; in</DESTINATIONPATH></SETTING>")]
        public void SettingXmlLandsInTheConfigAndSerializesBack(string type, string xml)
        {
            IConfig config = ConfigFactory.GetConfiguration(type);
            Assert.True(config.DeSerialize(xml));
            Assert.Equal(xml, config.Serialize());
            Assert.True(config.Validate());
        }

        [Fact]
        public void SmsSettingXmlLandsInItsProperties()
        {
            SmsConfig config = (SmsConfig)ConfigFactory.GetConfiguration(ConfigType.Sms);
            // Inside CDATA, XML leaves "&amp;" as literal text, so the expected Message "hi & bye"
            // means SmsConfig decodes that entity itself. The URI's raw "&" passes through
            // untouched.
            config.DeSerialize("<SETTING><URI><![CDATA[http://gw/sms?a=1&b=2]]></URI><PROXYURI>http://p:1</PROXYURI><MESSAGE><![CDATA[hi &amp; bye]]></MESSAGE></SETTING>");
            Assert.Equal("http://gw/sms?a=1&b=2", config.Uri);
            Assert.Equal("http://p:1", config.ProxyUri);
            Assert.Equal("hi & bye", config.Message);
        }

        /// <summary>
        /// Assert.Throws matches the exact type, so these config types must throw a plain
        /// Exception, not a subclass, from both DeSerialize and Serialize.
        /// </summary>
        [Theory]
        [InlineData("Database")]
        [InlineData("File")]
        [InlineData("Unc")]
        [InlineData("Sis")]
        [InlineData("MessageBox")]
        [InlineData("BalloonTip")]
        public void TypesWithoutXmlSupportStayNotImplemented(string type)
        {
            IConfig config = ConfigFactory.GetConfiguration(type);
            Assert.Contains("not implemented", Assert.Throws<Exception>(() => config.DeSerialize("<SETTING/>")).Message);
            Assert.Contains("not implemented", Assert.Throws<Exception>(() => config.Serialize()).Message);
        }

        [Fact]
        public void UnknownTypeNameGivesNoConfig()
        {
            // An unknown non-empty name gives null, while an empty name throws ConfigException
            // instead.
            Assert.Null(ConfigFactory.GetConfiguration("Fax"));
            Assert.Throws<ConfigException>(() => ConfigFactory.GetConfiguration(""));
        }

        [Theory]
        [InlineData("Ftp", "<SETTING><PORT>21</PORT></SETTING>", "Server Name")]
        [InlineData("Ftp", "<SETTING><SERVER>h</SERVER><PORT>70000</PORT></SETTING>", "Port Number")]
        [InlineData("Http", "<SETTING><PORT>80</PORT></SETTING>", "Server Name")]
        [InlineData("Http", "<SETTING><SERVER>h</SERVER><PORT>65536</PORT></SETTING>", "Port Number")]
        [InlineData("Smtp", "<SETTING><FROMADDRESS>a@x.example</FROMADDRESS><TOADDRESS>b@x.example</TOADDRESS></SETTING>", "Server Name")]
        [InlineData("Smtp", "<SETTING><SERVER>h</SERVER><PORT>99999</PORT></SETTING>", "Port Number")]
        [InlineData("Smtp", "<SETTING><SERVER>h</SERVER><TOADDRESS>b@x.example</TOADDRESS></SETTING>", "From Address")]
        [InlineData("Smtp", "<SETTING><SERVER>h</SERVER><FROMADDRESS>a@x.example</FROMADDRESS></SETTING>", "To Address")]
        [InlineData("Smtp", "<SETTING><SERVER>h</SERVER><FROMADDRESS>a@x.example</FROMADDRESS><TOADDRESS>b@x.example;nobody</TOADDRESS></SETTING>", "Mail Address")]
        [InlineData("Online", "<SETTING><USERNAME>u</USERNAME><PASSWORD>p</PASSWORD></SETTING>", "Server URI")]
        [InlineData("Online", "<SETTING><SERVERURI>s</SERVERURI><PASSWORD>p</PASSWORD></SETTING>", "User Name")]
        [InlineData("Online", "<SETTING><SERVERURI>s</SERVERURI><USERNAME>u</USERNAME></SETTING>", "Password")]
        [InlineData("DirectCopy", "<SETTING><DESTINATIONPATH></DESTINATIONPATH></SETTING>", "Destination Path")]
        public void ValidateRefusesWhatTheChannelLacks(string type, string xml, string field)
        {
            IConfig config = ConfigFactory.GetConfiguration(type);
            // The DeSerialize result is ignored, because the missing fields are the point of each
            // case.
            config.DeSerialize(xml);
            Assert.Equal(field, Assert.Throws<ConfigException>(() => config.Validate()).ParamName);
        }

        /// <summary>
        /// The FtpConfig constructor parses at once, and a bad number, a bad bool or an unclosed
        /// element must all surface as LibException with the given message text.
        /// </summary>
        [Theory]
        [InlineData("<SETTING><SERVER>h</SERVER><PORT>twenty</PORT></SETTING>", "Invalid int value")]
        [InlineData("<SETTING><SERVER>h</SERVER><ISPASSIVE>yes</ISPASSIVE></SETTING>", "Invalid bool value")]
        [InlineData("<SETTING><SERVER>h</SERVER>", "invalid xml format")]
        public void MalformedSettingIsRefused(string xml, string message)
        {
            Assert.Contains(message, Assert.Throws<LibException>(() => new FtpConfig(xml)).Message);
        }

        [Fact]
        public void SmsValidateBuildsTheSameUriOnEveryCall()
        {
            SmsConfig config = new SmsConfig();
            config.UriElementsDic = new Dictionary<string, string> { { "Provider Uri", "gw/sms" }, { "Proxy Uri", "http://proxy:8080" },
                { "Recipient Tag", "to" }, { "Message Tag", "text" }, { "user", "x" } };
            config.MobileNumber = "9876";
            config.Message = "hi";
            for (int i = 0; i < 2; i++)
            {
                Assert.True(config.Validate());
                Assert.Equal("http://gw/sms?to=9876&text=hi&user=x", config.Uri);
                Assert.Equal("http://proxy:8080", config.ProxyUri);
            }
            // A provider and proxy that already have https are expected to be kept as given, and
            // dropping "user" removes that pair from the query.
            config.UriElementsDic = new Dictionary<string, string> { { "Provider Uri", "https://gw/sms" }, { "Proxy Uri", "https://proxy:8443" },
                { "Recipient Tag", "to" }, { "Message Tag", "text" } };
            Assert.True(config.Validate());
            Assert.Equal(new[] { "https://gw/sms?to=9876&text=hi", "https://proxy:8443" }, new[] { config.Uri, config.ProxyUri });
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void UploadJobReadsEveryElementAndSerializesBack(bool inlineSetting)
        {
            // With inlineSetting, the SMTP SETTING element sits inside UPLOAD, and the job then
            // carries that setting instead of being profile based.
            string xml = "<RULE><UPLOAD><TOADDRESS>b@x.example</TOADDRESS><CCADDRESS>c@x.example</CCADDRESS>"
                + "<BCCADDRESS>d@x.example</BCCADDRESS><SUBJECT>Q1 &amp; Q2</SUBJECT><MESSAGE>&lt;b&gt;hi</MESSAGE>"
                + "<MOBILENUMBER>9876</MOBILENUMBER><UPLOADPATH>out/q1</UPLOADPATH>"
                + string.Format(JobFields, "Smtp") + (inlineSetting ? SmtpSetting : "") + "</UPLOAD></RULE>";
            UploadJob job = new UploadJob(xml);
            AssertJobFields(job, ConfigType.Smtp, inlineSetting ? SmtpSetting : null);
            Assert.Equal(new[] { "b@x.example", "c@x.example", "d@x.example", "Q1 & Q2", "<b>hi", "9876", "out/q1" },
                new[] { job.ToAddress, job.CcAddress, job.BccAddress, job.Subject, job.Message, job.MobileNumber, job.UploadPath });
            string serialized = job.Serialize();
            // The second serialize is compared with the first, not with the input, so only a
            // stable serialized form is required, not the original element order.
            Assert.Equal(serialized, new UploadJob(serialized).Serialize());
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void DownloadJobReadsEveryElementAndSerializesBack(bool inlineSetting)
        {
            // The type is given as lower-case "ftp", and SOURCEDELETE as lower-case "true", so
            // both are expected to parse without regard to case.
            string xml = "<RULE><DOWNLOAD><SCHEDULEINTERVAL>15</SCHEDULEINTERVAL><SOURCEDELETE>true</SOURCEDELETE>"
                + "<DOWNLOADPATH>in/new</DOWNLOADPATH><UNZIPPATH>in/unzip</UNZIPPATH><BACKUPPATH>in/old</BACKUPPATH>"
                + string.Format(JobFields, "ftp") + (inlineSetting ? FtpSetting : "") + "</DOWNLOAD></RULE>";
            DownloadJob job = new DownloadJob(xml);
            AssertJobFields(job, ConfigType.Ftp, inlineSetting ? FtpSetting : null);
            Assert.Equal(15, job.ScheduleInterval);
            Assert.True(job.SourceDelete);
            Assert.Equal(new[] { "in/new", "in/unzip", "in/old" }, new[] { job.DownloadPath, job.UnzipPath, job.BackupPath });
            string serialized = job.Serialize();
            Assert.Equal(serialized, new DownloadJob(serialized).Serialize());
        }

        /// <summary>
        /// IsProfileBased must be true exactly when no inline SETTING was given. Job.Setting is
        /// null in that case, and otherwise serializes back to the setting string byte for byte.
        /// </summary>
        static void AssertJobFields(Job job, ConfigType type, string setting)
        {
            Assert.Equal(new[] { "J7", "J1", "Nightly", "ops", "half", "ok", "C01", "Main" },
                new[] { job.ID, job.ParentId, job.Name, job.Owner, job.Progress, job.Remarks, job.CompanyCode, job.ConfigProfile });
            Assert.Equal(type, job.Type);
            Assert.Equal(JobPriority.NORMAL, job.Priority);
            Assert.Equal(JobStatus.INPROCESS, job.Status);
            Assert.Equal(new[] { 5, 3, 60, 2, 9, 7, 1 },
                new[] { job.RetryInterval, job.MaxRetry, job.TimeToLive, job.RetryCount, job.TaskCounter, job.TaskSuccessCount, job.TaskFailCount });
            Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9), job.CreationTime);
            Assert.Equal(new DateTime(2024, 5, 7, 10, 11, 12), job.LastUpdateTime);
            Assert.Equal(setting == null, job.IsProfileBased);
            Assert.Equal(setting, job.Setting == null ? null : job.Setting.Serialize());
        }

        /// <summary>
        /// Only MAXRETRY is given, so the rest are defaults: RetryInterval comes out as 1 and every
        /// other counter as 0.
        /// </summary>
        [Fact]
        public void MissingNumbersKeepTheirDefaults()
        {
            UploadJob job = new UploadJob("<RULE><UPLOAD><TYPE>Ftp</TYPE><MAXRETRY>3</MAXRETRY></UPLOAD></RULE>");
            Assert.Equal(new[] { 1, 3, 0, 0, 0, 0, 0 },
                new[] { job.RetryInterval, job.MaxRetry, job.TimeToLive, job.RetryCount, job.TaskCounter, job.TaskSuccessCount, job.TaskFailCount });
        }

        /// <summary>
        /// A non-numeric MAXRETRY must throw LibException, while an unknown STATUS and a missing
        /// TYPE must throw ArgumentException.
        /// </summary>
        [Theory]
        [InlineData("<TYPE>Ftp</TYPE><MAXRETRY>three</MAXRETRY>", typeof(LibException))]
        [InlineData("<TYPE>Ftp</TYPE><STATUS>LOST</STATUS>", typeof(ArgumentException))]
        [InlineData("<NAME>no type</NAME>", typeof(ArgumentException))]
        public void MalformedJobIsRefused(string fields, Type error)
        {
            Assert.Throws(error, () => new DownloadJob("<RULE><DOWNLOAD>" + fields + "</DOWNLOAD></RULE>"));
        }

        static CommunicationConfig Profiles()
        {
            // Each call builds a new CommunicationConfig over a new SQLConnection, so no test sees
            // state left by another.
            return new CommunicationConfig(new SQLConnection(SqlServerStandIn.Shared.ConnectionString("ShoperSecurity")), "01");
        }

        [Fact]
        public void NamedActiveProfilesGiveFtpSmtpAndSmsConfigs()
        {
            CommunicationConfig profiles = Profiles();
            Assert.Equal(new[] { "HeadOffice" }, profiles.GetProfileList(ConfigType.Ftp));
            Assert.True(profiles.IsSmtpConfigured && profiles.IsSmsConfigured);
            FtpConfig ftp = (FtpConfig)profiles.GetConfigSettings(ConfigType.Ftp, "HeadOffice");
            Assert.Equal(new object[] { "127.0.0.1", 2121, "shoper", "ftp!pass", "upload/pos01", false, true, false },
                new object[] { ftp.Server, ftp.PortNumber, ftp.UserName, ftp.Password, ftp.DestinationDirectory, ftp.IsPassive, ftp.IsBinary, ftp.IsSecureMode });
            // A null profile name is expected to give the FTP profile as well; HeadOffice is the
            // only active FTP profile listed, so it is the one returned.
            Assert.Equal("127.0.0.1", ((FtpConfig)profiles.GetConfigSettings(ConfigType.Ftp, null)).Server);
            SmtpConfig smtp = (SmtpConfig)profiles.GetConfigSettings(ConfigType.Smtp, "StoreMail");
            Assert.Equal(new object[] { "127.0.0.1", 2525, "store", "mail!pass", "store01@shop.example", true, false },
                new object[] { smtp.Server, smtp.PortNumber, smtp.UserName, smtp.Password, smtp.FromAddress, smtp.IsBodyHtml, smtp.IsSecureMode });
            SmsConfig sms = (SmsConfig)profiles.GetConfigSettings(ConfigType.Sms, "Gateway");
            sms.MobileNumber = "9876";
            sms.Message = "hi";
            // The SMS profile's stored URI parts pass through the same Validate query building as
            // in SmsValidateBuildsTheSameUriOnEveryCall, with user=shoper added from the profile.
            sms.Validate();
            Assert.Equal("http://127.0.0.1:8090/sms?to=9876&text=hi&user=shoper", sms.Uri);
        }

        [Theory]
        [InlineData("OldBackup")]
        [InlineData("Nowhere")]
        public void InactiveOrUnknownProfileIsNotFound(string profile)
        {
            // An inactive profile (OldBackup) and an unknown name must fail the same way, with a
            // LibException that says "not found".
            Assert.Contains("not found", Assert.Throws<LibException>(() => Profiles().GetConfigSettings(ConfigType.Ftp, profile)).Message);
        }
    }
}
