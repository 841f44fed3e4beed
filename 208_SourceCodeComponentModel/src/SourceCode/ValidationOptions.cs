using System;

namespace SourceCode
{
    [Flags]
    public enum ValidationOptions
    {
        /// <summary>
        /// None is zero; Validate | Compare | TreatWarningsAsError is 7.
        /// </summary>
        None,
        Validate = 1,
        Compare = 2,
        TreatWarningsAsError = 4,
        /// <summary>
        /// Also validates the items the item refers to.
        /// </summary>
        RecurseReferences = 8,
        CompareOnly = Compare,
        DoNotCompare = Validate
    }
}
