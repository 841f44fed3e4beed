using System;
using System.Xml.Serialization;

namespace SourceCode.Forms.Runtime
{
    /// <remarks/>
    [XmlTypeAttribute(AnonymousType = true)]
    [Serializable]
    internal enum FormLayout
    {

        /// <remarks/>
        Normal,

        /// <remarks/>
        TabControl,

        /// <remarks/>
        Wizard,

    }
}
