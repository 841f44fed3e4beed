using System;
using System.Xml.Serialization;

namespace SourceCode.WorkSpace.Web.rptService
{
    /// <summary>
    /// A named property of a report server item.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = ReportingService2005.Namespace)]
    public class Property
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }
}
