/*
 * Checks that building a DataTransfer form, without showing it, writes a start banner to both its
 * detail log and its exception log under TempDataPath.
 */
using System;
using System.IO;
using DataTransferUtility;
using Xunit;

namespace Tests
{
    [Collection("Windows Forms")]
    public class DataTransferStartTests
    {
        [Fact]
        public void CreatingTheFormWritesTheStartBannerToTheDetailLog()
        {
            using (DataTransfer form = new DataTransfer())
            {
                // The path is TempDataPath and the file name joined by plain concatenation.
                string log = form.TempDataPath + form.strDetLogFileName;
                Assert.True(File.Exists(log));
                Assert.Contains("Process Start Date/Time: ", File.ReadAllText(log));
                Assert.Contains("Process Start Date/Time: ", File.ReadAllText(form.TempDataPath + form.strExcLogFileName));
            }
        }
    }
}
