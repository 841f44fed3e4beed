using System;
using System.Xml.Serialization;

namespace SourceCode.Forms.Runtime
{
    /// <remarks/>
    [XmlTypeAttribute(AnonymousType = true)]
    [Serializable]
    internal enum ParameterDataType
    {

        /// <remarks/>
        Text,

        /// <remarks/>
        Boolean,

        /// <remarks/>
        DateTime,
        
        /// <remarks/>
        Number,       
    }
}
