using System;
using System.Xml.Serialization;

namespace SourceCode.Forms.Runtime.Styling
{
    /// <remarks />
    [XmlTypeAttribute(AnonymousType = true)]
    [Serializable]
    internal enum UnitType
    {
        /// <remarks />
        Pixel = 1,
        /// <remarks />
        Point = 2,
        /// <remarks />
        Pica = 3,
        /// <remarks />
        Inch = 4,
        /// <remarks />
        Mm = 5,
        /// <remarks />
        Cm = 6,
        /// <remarks />
        Percentage = 7,
        /// <remarks />
        Em = 8,
        /// <remarks />
        Ex = 9
    }
}
