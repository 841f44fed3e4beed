using System;
using System.Xml.Serialization;

namespace SourceCode.Forms.Runtime
{
    /// <remarks />
    [XmlTypeAttribute(AnonymousType = true)]
    [Serializable]
    internal enum ViewSourceType
    {

        /// <remarks />
        Object,

        /// <remarks />
        Process = 2,

        /// <remarks />
        WorklistItem = 3,
    }
}
