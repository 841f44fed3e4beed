using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SourceCode.Forms.Runtime
{
    /// <remarks />
    [XmlTypeAttribute(AnonymousType = true)]
    [Serializable]
    internal enum ViewType
    {

        /// <remarks />
        Capture,

        /// <remarks />
        List,

        /// <remarks />
        Content,
        
        /// <remarks />
        CaptureList,
    }
}
