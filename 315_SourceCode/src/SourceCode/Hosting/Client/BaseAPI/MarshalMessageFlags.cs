/*
 * Flags for marshaled messages: None is zero, and EnableETW sets one high bit.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace SourceCode.Hosting.Client.BaseAPI
{
    [Flags]
    [SuppressMessage("Microsoft.Naming", "CA1717:OnlyFlagsEnumsShouldHavePluralNames", Justification = "Ok.")]
    internal enum MarshalMessageFlags : uint
    {
        None = 0,
        EnableETW = 0x40000000
    }
}
