using System;

namespace SourceCode.Framework
{
    /// <summary>
    /// A bit field flagging types of ValidationStatus
    /// </summary>
    [Flags]
    public enum ValidationStatus
    {
        /// <summary>
        /// This item is just an item
        /// </summary>
        None = 0x0000,

        /// <summary>
        /// This item has resolved object dependencies
        /// </summary>
        Resolved = 0x0001,

        /// <summary>
        /// This item has unresolved, but resolvable, object dependencies
        /// </summary>
        Missing = 0x0002,

        /// <summary>
        /// This item has changed since its creation
        /// </summary>
        Changed = 0x0004,

        /// <summary>
        /// This item can be automatically resolved
        /// </summary>
        Auto = 0x0008,

        /// <summary>
        /// This item can be created
        /// </summary>
        New = 0x0010,

        /// <summary>
        /// This item has errors.
        /// </summary>
        Error = 0x0020,

        /// <summary>
        /// This item has warnings.
        /// </summary>
        Warning = 0x0040,

        /// <summary>
        /// This item's configuration is invalid.
        /// </summary>
        Invalid = 0x0080,

        // Flags the forms utilities' rule helper (part 359) tests on a rule part's validation.
        RequiresUpdate = 0x0100,

        Unresolvable = 0x0200
    }
}
