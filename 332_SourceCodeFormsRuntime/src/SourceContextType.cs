using System;
using System.Xml.Serialization;

namespace SourceCode.Forms.Runtime
{
    /// <remarks />
    [XmlTypeAttribute(AnonymousType = true)]
    [Serializable]
    internal enum SourceContextType
    {

        /// <remarks />
        Primary,

        /// <remarks />
        Association,

        /// <remarks />
        External,
    }
}
