using System;

namespace SourceCode.MessageBus
{
    [Flags]
    public enum MessageOption
    {
        None = 0,
        /// <summary>Sent as written: the bus keeps the sender instead of its own identity.</summary>
        SystemMessage = 1,
        LegacyCompatible = 2,
    }
}
