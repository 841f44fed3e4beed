/*
 * Byte-backed kinds of identity; the values are explicit and skip 2, 4 and 5.
 */
using System;

namespace SourceCode.Identity.Sync.Enums
{
    public enum IdentityType : Byte
    {
        Unknown = 0,
        User = 1,
        Group = 3,
        Fsp = 6
    }
}
