using System;
using System.Xml.Serialization;

namespace SourceCode.Forms.Runtime
{
    /// <remarks />
    [XmlTypeAttribute(AnonymousType = true)]
    [Serializable]
    [Flags]
    public enum ThemeFlags
    {

        /// <remarks />
        None = 0x00,

        /// <remarks />
        IsSystem = 0x01,

        /// <remarks />
        IsInternal = 0x02,

        /// <remarks />
        IsDisabled = 0x03,
    }
}
