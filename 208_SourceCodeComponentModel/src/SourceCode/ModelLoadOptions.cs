using System;

namespace SourceCode
{
    [Flags]
    public enum ModelLoadOptions
    {
        /// <summary>
        /// There is no zero member; All is 7, loading model, properties and validation results.
        /// </summary>
        Model = 1,
        Properties = 2,
        ValidationResults = 4,
        All = Model | Properties | ValidationResults,
        // The management controls (part 113) load a package to deploy with its validation results.
        LoadWithValidation = 8
    }
}
