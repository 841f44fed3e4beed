using System;
using System.Xml.Serialization;

namespace SourceCode.Forms.Runtime
{
    /// <remarks/>
    [XmlTypeAttribute(AnonymousType = true)]
    [Serializable]
    [Flags]
    public enum FormFlags
    {

        /// <remarks/>
        None = 0x00,

        /// <remarks/>
        IsSystem = 0x01,
        /// <remarks/>
        IsInternal = 0x02,
        /// <remarks/>
        IsAnonymous = 0x04,
        /// <remarks/>
        IsApplication = 0x08,
        /// <remarks/>
        IsOffline = 0x10,
        /// <remarks/>
        IsGenerated = 0x40,
        /// <remarks/>
        IsUserModified = 0x80,
    }
}
