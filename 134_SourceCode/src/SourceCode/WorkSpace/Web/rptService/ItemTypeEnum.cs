using System;
using System.Xml.Serialization;
using System.CodeDom.Compiler;

namespace SourceCode.WorkSpace.Web.rptService
{
    /// <remarks/>
    [GeneratedCodeAttribute("System.Xml", "2.0.50727.3074")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace = "http://schemas.microsoft.com/sqlserver/2005/06/30/reporting/reportingservices")]
    public enum ItemTypeEnum
    {

        /// <remarks/>
        Unknown,

        /// <remarks/>
        Folder,

        /// <remarks/>
        Report,

        /// <remarks/>
        Resource,

        /// <remarks/>
        LinkedReport,

        /// <remarks/>
        DataSource,

        /// <remarks/>
        Model,
    }
}
