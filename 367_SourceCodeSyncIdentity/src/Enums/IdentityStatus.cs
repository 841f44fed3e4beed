using System;

namespace SourceCode.Sync.Identity.Enums
{
    /// <summary>
    /// Enum for Identity Status
    /// </summary>
    public enum IdentityStatus : byte
    {
        /// <summary>
        /// The first member is 0, so an unset status reads as None.
        /// </summary>
        None,
        Enabled,
        Disabled,
        Deleted
    }
}
