using System;
using System.Xml.Serialization;

namespace SourceCode.Forms.Runtime
{
    /// <remarks />
    [XmlTypeAttribute(AnonymousType = true)]
    [Serializable]
    internal enum SourceParameterType
    {

        /// <remarks />
        SourceParameter,

        /// <remarks />
        FilterValue,
    }
}
