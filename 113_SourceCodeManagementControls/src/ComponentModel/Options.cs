using System;

namespace SourceCode.Management.Controls.ComponentModel
{
    /// <summary>
    /// Defines options to apply to model view data.
    /// </summary>
    [Flags()]
    public enum Options
    {
        /// <summary>
        /// Zero means no option is set. Test other flags with a bitwise AND, never with equality
        /// against None.
        /// </summary>
        None = 0x00,
        ComplexTypes = 0x01,
        DeployableItems = 0x02,
        IncludeCategories = 0x04,
        /// <summary>
        /// ~0 sets every bit, so All also matches any flag added later.
        /// </summary>
        All = ~0
    }
}
