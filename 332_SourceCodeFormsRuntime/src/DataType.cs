using System;
using System.Xml.Serialization;

namespace SourceCode.Forms.Runtime
{
    /// <remarks/>
    [XmlTypeAttribute(AnonymousType = true)]
    [Serializable]
    internal enum DataType
    {

        /// <remarks/>
        Text,

        /// <remarks/>
        Memo,

        /// <remarks/>
        Number,

        /// <remarks/>
        Decimal,

        /// <remarks/>
        AutoNumber,

        /// <remarks/>
        YesNo,

        /// <remarks/>
        DateTime,

        /// <remarks/>
        Image,

        /// <remarks/>
        File,

        /// <remarks/>
        Hyperlink,

        /// <remarks/>
        MultiValue,

        /// <remarks/>
        Xml,

        /// <remarks/>
        Guid,

        /// <remarks/>
        AutoGuid,

        /// <remarks/>
        Date,

        /// <remarks/>
        Time

    }
}
