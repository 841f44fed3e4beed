/*
 * Byte-backed lifecycle states for an identity, with None as the zero default.
 */
using System;

namespace SourceCode.Identity.Sync.Enums
{
    public enum IdentityStatus : Byte
    {
        None = 0,
        Enabled = 1,
        Disabled = 2,
        Deleted = 3
    }
}
