using System;
using System.Xml.Serialization;

namespace SourceCode.Forms.Runtime.Styling
{
    /// <remarks />
    [XmlTypeAttribute(AnonymousType = true)]
    [Serializable]
    internal enum FontWeight
    {
        /// <remarks />
        Lighter = 0,
        /// <remarks />
        Normal,
        /// <remarks />
        Bold,
        /// <remarks />
        Bolder
    }
}
