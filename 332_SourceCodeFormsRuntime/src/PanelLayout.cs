using System;
using System.Xml.Serialization;

namespace SourceCode.Forms.Runtime
{
    /// <remarks/>
    [XmlTypeAttribute(AnonymousType = true)]
    [Serializable]
    internal enum PanelLayout
    {

        /// <remarks/>
        Rows,

        /// <remarks/>
        Columns,
    }
}
