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
        ExceptionInsteadOfTruncateValue = 2,
        /// <summary>
        /// The options the SCIM provider's instructions carry: create or update whatever is stored
        /// under the key, replace it whole, clear it before the sync, count it in the batch size.
        /// </summary>
        Upsert = 4,
        Replace = 8,
        ClearBeforeSync = 16,
        IncrementBatchSize = 32
    }
}
