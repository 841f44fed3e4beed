using System;

namespace SourceCode.Forms.Utilities
{
    /// <summary>
    /// Options used when a view is generated.
    /// </summary>
    [Flags]
    public enum ViewCreationOption
    {
        /// <summary>
        /// Each option is one bit, e.g. UseAllProperties | CreateToolbar = 34. The next option
        /// takes 128.
        /// </summary>
        None = 0,
        FormDisplayControls = 1,
        UseAllProperties = 2,
        UseAllInstanceMethods = 4,
        LabelsToLeftOfControls = 8,
        AddColonSuffixToLabels = 16,
        CreateToolbar = 32,
        IsEditable = 64
    }
}
