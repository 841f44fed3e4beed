using System;
using System.Xml.Serialization;

namespace SourceCode.Forms.Runtime
{
    /// <remarks/>
    [XmlTypeAttribute(AnonymousType = true)]
    [Serializable]
    internal enum FieldType
    {

        /// <remarks/>
        ObjectProperty,
        /// <remarks/>
        WorkflowProcessProperty = 2,

        /// <remarks/>
        WorkflowProcessDataField,

        /// <remarks/>
        WorkflowProcessXmlField,

        /// <remarks/>
        WorkflowActivityProperty,
        /// <remarks/>
        WorkflowActivityDataField,

        /// <remarks/>
        WorkflowActivityXmlField,

        /// <remarks/>
        WorkflowEventProperty
    }
}
