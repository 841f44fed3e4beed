using System;
using System.Xml.Serialization;

namespace SourceCode.Forms.Runtime.Styling
{
    /// <remarks />
    [XmlTypeAttribute(AnonymousType = true)]
    [Serializable]
    internal enum VerticalAlign
    {
        /// <remarks />
        Top = 0,
        /// <remarks />
        Middle = 1,
        /// <remarks />
        Bottom = 2
    }
}
