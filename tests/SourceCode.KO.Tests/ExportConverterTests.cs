using System.Xml;
using Xunit;

namespace SourceCode.KO.Tests
{
    /// <summary>
    /// An export package in the older layout is converted to the layered one before it is read.
    /// </summary>
    public class ExportConverterTests
    {
        [Fact]
        public void AnOldExportWithAnEmptyReferencesAndNoImportsConvertsItsActivityToTheGenericType()
        {
            var converted = new XmlDocument();
            converted.LoadXml(K2ExportConverter.Convert(
                "<K2Export><Proc Name='Orders'><References/><Activity Name='Approve' Type='3'/></Proc></K2Export>"));
            var activity = (XmlElement)converted.SelectSingleNode("/K2Export/Proc/Activity");
            Assert.Equal("Approve", activity.GetAttribute("Name"));
            Assert.Equal("1", activity.GetAttribute("Type"));
        }
    }
}
