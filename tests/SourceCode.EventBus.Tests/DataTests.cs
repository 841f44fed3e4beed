/*
 * Tests Utils.Data.GetXml on a table whose byte-array column comes before a text column. Each row
 * becomes an item element under data. Text columns become lower-case attributes and byte columns
 * become child elements holding Base64.
 */
using System.Data;
using System.Xml;
using Xunit;

namespace SourceCode.EventBus.Tests
{
    public class DataTests
    {
        [Fact]
        public void ATableWithAByteColumnBeforeATextColumnIsWrittenWhole()
        {
            DataTable table = new DataTable();
            table.Columns.Add("Photo", typeof(byte[]));
            table.Columns.Add("Name", typeof(string));
            table.Rows.Add(new byte[] { 1, 2, 3 }, "Ann");

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(Utils.Data.GetXml(table));

            XmlElement item = (XmlElement)doc.SelectSingleNode("data/item");
            Assert.Equal("Ann", item.GetAttribute("name"));
            // The bytes 1, 2, 3 in Base64 are AQID.
            Assert.Equal("AQID", item.SelectSingleNode("photo").InnerText);
        }
    }
}
