using System;

namespace SourceCode.Forms.Runtime.Filters
{
    /// <remarks />
    public enum ExpressionType
    {
        /// <remarks />
        Unknown = 0x00,

        /// <remarks />
        Boolean = 0x01,
        /// <remarks />
        Text = 0x02,
        /// <remarks />
        Number = 0x04,
        /// <remarks />
        DateTime = 0x08,
        /// <remarks />
        Guid = 0x10,
        /// <remarks />
        Xml = 0x20,
        /// <remarks />
        Date = 0x40,
        /// <remarks />
        Time = 0x80,
        /// <remarks />
        File = 0x100,

        /// <remarks />
        Any = -63,
    }
}
