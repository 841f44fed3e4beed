using System;

namespace SourceCode.Sync.Identity.Enums
{
    /// <summary>
    /// Flags may be combined; None (0) requests neither option.
    /// </summary>
    [Flags]
    public enum IdentityInstructionOptions
    {
        None = 0, 
        ReplaceOriginalValueIfDefault = 1,
        ExceptionInsteadOfTruncateValue = 2
    }
}
