using System;
using System.Xml.Serialization;

namespace SourceCode.WorkSpace.Web.rptService
{
    /// <summary>
    /// A warning the report server gives about a published item.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = ReportingService2005.Namespace)]
    public class Warning
    {
        public string Code { get; set; }

        public string Severity { get; set; }

        public string ObjectName { get; set; }

        public string ObjectType { get; set; }

        public string Message { get; set; }
    }
}
