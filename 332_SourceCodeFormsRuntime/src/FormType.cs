using System;
using System.Xml.Serialization;

namespace SourceCode.Forms.Runtime
{
    /// <remarks/>
    [XmlTypeAttribute(AnonymousType = true)]
    [Serializable]
    internal enum FormType
    {

        /// <remarks/>
        Normal,

        /// <remarks/>
        Workflow,

    }
}
