using System;
using System.Xml.Serialization;

namespace SourceCode.Forms.Runtime.Styling
{
    /// <remarks />
    [XmlTypeAttribute(AnonymousType = true)]
    [Serializable]
    internal enum BorderStyle
    {
        /// <remarks />
        None = 0,
        /// <remarks />
        Dotted,
        /// <remarks />
        Dashed,
        /// <remarks />
        Solid,
        /// <remarks />
        Double,
        /// <remarks />
        Groove,
        /// <remarks />
        Ridge,
        /// <remarks />
        Inset,
        /// <remarks />
        WindowInset,
        /// <remarks />
        Outset
    }
}
