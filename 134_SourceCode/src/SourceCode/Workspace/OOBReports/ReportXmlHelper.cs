using System.Xml;

namespace SourceCode.Workspace.OOBReports
{
    /// <summary>
    /// Reads the report definitions (OOBReports.xml: a Reports element holding one Report element a
    /// report, named by its Id attribute).
    /// </summary>
    public static class ReportXmlHelper
    {
        /// <summary>
        /// The Report element whose Id is the given one, or null.
        /// </summary>
        public static XmlElement GetReportElement(XmlDocument reportXml, string reportID)
        {
            foreach (XmlElement report in reportXml.SelectNodes("/Reports/Report"))
            {
                if (report.GetAttribute("Id") == reportID)
                {
                    return report;
                }
            }
            return null;
        }
    }
}
