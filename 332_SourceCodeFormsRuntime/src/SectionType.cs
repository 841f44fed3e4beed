using System;
using System.Xml.Serialization;

namespace SourceCode.Forms.Runtime
{
    /// <remarks/>
    [XmlTypeAttribute(AnonymousType = true)]
    [Serializable]
    internal enum SectionType
    {

        /// <remarks/>
        Body,

        /// <remarks/>
        Header,

        /// <remarks/>
        Footer,

        /// <remarks/>
        ToolBar,
    }
}
