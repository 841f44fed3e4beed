using System;
using System.Xml.Serialization;

namespace SourceCode.Forms.Runtime
{
    /// <remarks/>
    [XmlTypeAttribute(AnonymousType = true)]
    [Serializable]
    internal enum SettingType
    {

        /// <remarks/>
        User,

        /// <remarks/>
        Global,
        /// <remarks />
        Form = 3,
        /// <remarks />
        View,
    }
}
