using System;
using System.Xml.Serialization;

namespace SourceCode.Forms.Runtime.Styling
{
    /// <remarks />
    [XmlTypeAttribute(AnonymousType = true)]
    [Serializable]
    internal enum TextDecoration
    {
        /// <remarks />
        None = 0,
        /// <remarks />
        Underline,
        /// <remarks />
        Overline,
        /// <remarks />
        LineThrough
    }
}
