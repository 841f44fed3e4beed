using System;
using System.Xml.Serialization;

namespace SourceCode.Forms.Runtime.Styling
{
    /// <remarks />
    [XmlTypeAttribute(AnonymousType = true)]
    [Serializable]
    internal enum FontStyle
    {
        /// <remarks />
        Normal = 0,
        /// <remarks />
        Italic
    }
}
