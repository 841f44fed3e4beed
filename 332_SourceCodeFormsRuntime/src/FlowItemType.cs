using System;
using System.Xml.Serialization;

namespace SourceCode.Forms.Runtime
{
    /// <remarks/>
    [XmlTypeAttribute(AnonymousType = true)]
    [Serializable]
    internal enum FlowItemType
    {

        /// <remarks/>
        Break,

        /// <remarks/>
        Space,

        /// <remarks/>
        Control,
    }
}
