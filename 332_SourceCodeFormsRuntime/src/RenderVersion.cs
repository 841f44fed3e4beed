using System;
using System.Xml.Serialization;

namespace SourceCode.Forms.Runtime
{
    /// <remarks/>
    [XmlTypeAttribute(AnonymousType = true)]
    [Serializable]
    public enum RenderVersion
    {

        /// <remarks/>
        V0,

        /// <remarks/>
        V1,

        /// <remarks/>
        V2,
        /// <remarks/>
        V3,
    }
}
