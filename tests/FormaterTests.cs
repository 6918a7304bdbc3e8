/*
 * Checks the library's formatters on one small table: an XmlProcessor round trip, CsvFormater
 * output, and XSLT transforms through XmlFormater. Items builds the shared input. Its first row
 * holds characters that XML must escape and its second a DBNull name, so each format is seen
 * handling escaping and nulls.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using JalvaLor.Lib;
using JalvaLor.Lib.Formaters;
using Xunit;

namespace Tests
{
    public class FormaterTests
    {
        /// <summary>
        /// Built anew on each call, so a test can change its copy without affecting another test.
        /// </summary>
        static DataTable Items()
        {
            DataTable table = new DataTable();
            table.Columns.Add("ID", typeof(int));
            table.Columns.Add("NAME", typeof(string));
            table.Rows.Add(1, "Tea & <Milk>");
            table.Rows.Add(2, DBNull.Value);
            return table;
        }

        [Fact]
        public void DataTableGoesToXmlAndBack()
        {
            string xml = XmlProcessor.ConvertDataTableToXML(Items(), "ITEMS", "ITEM");
            Assert.Equal("<ITEMS><ITEM><ID>1</ID><NAME>Tea &amp; &lt;Milk&gt;</NAME></ITEM><ITEM><ID>2</ID><NAME></NAME></ITEM></ITEMS>", xml);
            // Reading back gives strings, not ints, and the DBNull becomes an empty string, so
            // types and nulls are not preserved by the round trip.
            DataTable back = XmlProcessor.ConvertXMLToDataTable(xml, "ITEMS", "ITEM");
            Assert.Equal(new object[] { "1", "Tea & <Milk>", "2", "" },
                new[] { back.Rows[0][0], back.Rows[0][1], back.Rows[1][0], back.Rows[1][1] });
            // Called without root or row names, a table with no columns or rows gives an empty
            // string rather than an empty root element.
            Assert.Equal("", XmlProcessor.ConvertDataTableToXML(new DataTable()));
        }

        [Fact]
        public void XmlRowsMayLackOrAddElementsAndATableMayHaveNoRows()
        {
            // Columns are the union of elements seen in any row. A row lacking an element gets
            // DBNull for it, unlike the empty string an empty element gives.
            DataTable table = XmlProcessor.ConvertXMLToDataTable("<ITEMS><ITEM><ID>1</ID></ITEM><ITEM><ID>2</ID><NAME>Tea</NAME></ITEM></ITEMS>", "ITEMS", "ITEM");
            Assert.Equal(new object[] { "1", DBNull.Value, "2", "Tea" }, new[] { table.Rows[0]["ID"], table.Rows[0]["NAME"], table.Rows[1]["ID"], table.Rows[1]["NAME"] });
            Assert.Equal(0, XmlProcessor.ConvertXMLToDataTable("<ITEMS></ITEMS>", "ITEMS", "ITEM").Rows.Count);
        }

        [Fact]
        public void DataTableGoesToCsv()
        {
            StringBuilder csv = new StringBuilder();
            CsvFormater.ProcessData(csv, Items(), ";", null);
            // The header comes from column names, every line including the last ends with
            // Environment.NewLine, and DBNull gives an empty field after the separator.
            Assert.Equal("ID;NAME" + Environment.NewLine + "1;Tea & <Milk>" + Environment.NewLine + "2;" + Environment.NewLine, csv.ToString());
        }

        [Theory]
        [InlineData("<ITEMS><ITEM/><ITEM/></ITEMS>", true, null)]
        [InlineData("<ITEMS><ITEM>", true, "parsing error")]
        [InlineData("<ITEMS/>", false, "style sheet cannot be found")]
        public void XsltTransformLeavesNoTempFile(string xml, bool xsltExists, string error)
        {
            // A fresh unique path on each run. In the missing-stylesheet case it is never created,
            // and File.Delete on a missing file does nothing.
            string xslt = Path.Combine(Path.GetTempPath(), "cfg-xslt-" + Guid.NewGuid().ToString("N") + ".xslt");
            if (xsltExists)
            {
                File.WriteAllText(xslt, "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'>"
                    + "<xsl:template match='/'><OUT><xsl:value-of select='count(//ITEM)'/></OUT></xsl:template></xsl:stylesheet>");
            }
            // Counts Temp* files in the working directory before the call, so the later assertion
            // shows the transform left none behind, whether it succeeded or threw.
            int tempFiles = Directory.GetFiles(".", "Temp*").Length;
            try
            {
                using (MemoryStream input = new MemoryStream(Encoding.UTF8.GetBytes(xml)))
                {
                    if (error == null)
                    {
                        // The stylesheet counts ITEM elements, so two empty items give 2.
                        Assert.Contains("<OUT>2</OUT>", new XmlFormater().TransformXml(input, xslt).ToString());
                    }
                    else
                    {
                        // Unterminated XML and a missing stylesheet both surface as LibException
                        // whose message holds the expected phrase.
                        Assert.Contains(error, Assert.Throws<LibException>(() => new XmlFormater().TransformXml(input, xslt)).Message);
                    }
                }
                Assert.Equal(tempFiles, Directory.GetFiles(".", "Temp*").Length);
            }
            finally
            {
                File.Delete(xslt);
            }
        }
    }
}
