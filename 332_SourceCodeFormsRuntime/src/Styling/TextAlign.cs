using System;
using System.Xml.Serialization;

namespace SourceCode.Forms.Runtime.Styling
{
    /// <remarks />
    [XmlTypeAttribute(AnonymousType = true)]
    [Serializable]
    internal enum TextAlign
    {
        /// <remarks />
        Left = 0,
        /// <remarks />
        Center,
        /// <remarks />
        Right,
        /// <remarks />
        Justify
    }
}
